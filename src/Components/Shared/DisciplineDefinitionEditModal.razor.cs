/*
 * A pop-up form that edits a working copy of a catalog discipline definition and saves it through
 * DisciplineCatalogService. The parent supplies the available groups, calls Open with an existing
 * or blank definition, and subscribes to OnFormSubmit. OnFormSubmit fires only after a successful
 * save. Open copies the fields into a private instance, so edits do not reach the caller's object;
 * the EditForm binds the name, the group select and the three rule checkboxes to that copy. On a
 * valid submit the component checks that a group is chosen and then asks the service to save. If
 * either step fails, it sets an error that is shown above the fields, and the modal stays open.
 */
namespace CompetitionManager.Components.Shared;

using System.Linq.Expressions;
using CompetitionManager.Data;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;

public class DisciplineDefinitionEditModal : ComponentBase
{
    [Inject] private IStringLocalizer<SharedResource> L { get; set; } = null!;
    [Inject] private DisciplineCatalogService CatalogService { get; set; } = null!;

    /// <summary>
    /// The getter is public so the parent can see whether the dialog is shown. Only Open, a
    /// successful save or Close change the value.
    /// </summary>
    public bool IsOpen { get; private set; }

    [Parameter]
    public List<DisciplineGroup> Groups { get; set; } = [];

    [Parameter]
    public EventCallback OnFormSubmit { get; set; }

    /// <summary>
    /// The working copy that Open replaces. An Id of 0 marks a new definition, which picks the
    /// "Add" title and hides the code hint.
    /// </summary>
    private DisciplineDefinition _definition = new();
    /// <summary>
    /// The message from the last failed submit. When it is null, no alert is rendered, and Open
    /// resets it to null.
    /// </summary>
    private string? error;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        string title = _definition.Id == 0
            ? L["Add discipline to the catalog"]
            : L["Edit catalog discipline"];

        builder.OpenComponent<Modal>(0);
        builder.AddComponentParameter(1, "IsOpen", IsOpen);
        builder.AddComponentParameter(2, "Title", title);
        builder.AddComponentParameter(3, "OnClose", EventCallback.Factory.Create(this, Close));
        builder.AddAttribute(4, "ChildContent", (RenderFragment)RenderForm);
        builder.CloseComponent();
    }

    private void RenderForm(RenderTreeBuilder builder)
    {
        builder.OpenComponent<EditForm>(0);
        builder.AddComponentParameter(1, "Model", _definition);
        builder.AddComponentParameter(2, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, HandleValidSubmit));
        // The EditContext argument is ignored. The content reads _definition directly, which is
        // the same object passed as Model.
        builder.AddAttribute(3, "ChildContent", (RenderFragment<EditContext>)(_ => RenderFormContent));
        builder.CloseComponent();
    }

    private void RenderFormContent(RenderTreeBuilder builder)
    {
        builder.OpenComponent<DataAnnotationsValidator>(0);
        builder.CloseComponent();

        builder.OpenElement(1, "div");
        builder.AddAttribute(2, "class", "bt-modal-body");
        builder.OpenComponent<ValidationSummary>(3);
        builder.CloseComponent();

        if (error != null)
        {
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "alert alert-danger");
            builder.AddAttribute(6, "role", "alert");
            builder.AddAttribute(7, "data-testid", "definition-error");
            builder.OpenComponent<Icon>(8);
            builder.AddComponentParameter(9, "Name", "alert");
            builder.CloseComponent();
            builder.AddContent(10, " ");
            builder.OpenElement(11, "span");
            builder.AddContent(12, error);
            builder.CloseElement();
            builder.CloseElement();
        }

        // Each region gives a helper its own sequence-number scope. This lets RenderNameField and
        // RenderGroupField start again at 0 without clashing with the numbers used in this method.
        builder.OpenRegion(13);
        RenderNameField(builder);
        builder.CloseRegion();

        builder.OpenRegion(14);
        RenderGroupField(builder);
        builder.CloseRegion();

        builder.OpenElement(15, "fieldset");
        builder.AddAttribute(16, "class", "bt-fieldset");
        builder.OpenElement(17, "legend");
        builder.AddContent(18, L["Default scoring rules"]);
        builder.CloseElement();
        builder.OpenElement(19, "div");
        builder.AddAttribute(20, "class", "d-grid gap-2");

        // The three RenderCheckbox calls reuse the same sequence numbers 0 to 9. The separate
        // regions keep them distinct, so the diff matches each checkbox to itself across renders.
        builder.OpenRegion(21);
        RenderCheckbox(builder, "definition-categories", _definition.IsDividedByGender,
            value => _definition.IsDividedByGender = value,
            () => _definition.IsDividedByGender,
            L["Men and women separately"]);
        builder.CloseRegion();

        builder.OpenRegion(22);
        RenderCheckbox(builder, "definition-positions", _definition.HasPositionsInsteadPoints,
            value => _definition.HasPositionsInsteadPoints = value,
            () => _definition.HasPositionsInsteadPoints,
            L["Has Positions Instead of Points"]);
        builder.CloseRegion();

        builder.OpenRegion(23);
        RenderCheckbox(builder, "definition-decimal", _definition.HasDecimalPoints,
            value => _definition.HasDecimalPoints = value,
            () => _definition.HasDecimalPoints,
            L["Has Decimal Points"]);
        builder.CloseRegion();

        builder.CloseElement();
        builder.OpenElement(24, "span");
        builder.AddAttribute(25, "class", "bt-field-hint");
        builder.AddContent(26, L["Used for new disciplines of competitions; existing ones keep their rules."]);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(27, "div");
        builder.AddAttribute(28, "class", "bt-modal-footer");
        builder.OpenElement(29, "button");
        builder.AddAttribute(30, "type", "button");
        builder.AddAttribute(31, "class", "btn btn-secondary");
        builder.AddAttribute(32, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Close));
        builder.AddContent(33, L["Cancel"]);
        builder.CloseElement();
        builder.OpenElement(34, "button");
        builder.AddAttribute(35, "type", "submit");
        builder.AddAttribute(36, "class", "btn btn-primary");
        builder.OpenComponent<Icon>(37);
        builder.AddComponentParameter(38, "Name", "check");
        builder.CloseComponent();
        builder.AddContent(39, " ");
        builder.AddContent(40, L["Save changes"]);
        builder.CloseElement();
        builder.CloseElement();
    }

    private void RenderNameField(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "bt-field");
        builder.OpenElement(2, "label");
        builder.AddAttribute(3, "for", "definition-name");
        builder.AddContent(4, L["Name"]);
        builder.CloseElement();

        builder.OpenComponent<InputText>(5);
        builder.AddComponentParameter(6, "id", "definition-name");
        builder.AddComponentParameter(7, "Value", _definition.Name);
        builder.AddComponentParameter(8, "ValueChanged",
            EventCallback.Factory.Create<string>(this, value => _definition.Name = value));
        builder.AddComponentParameter(9, "ValueExpression",
            (Expression<Func<string>>)(() => _definition.Name));
        builder.CloseComponent();

        // The code hint appears only for saved definitions; for a new definition (Id 0) it is left
        // out.
        if (_definition.Id != 0)
        {
            builder.OpenElement(10, "span");
            builder.AddAttribute(11, "class", "bt-field-hint");
            builder.AddContent(12, L["Code"]);
            builder.AddContent(13, ": ");
            builder.AddContent(14, _definition.Code);
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    private void RenderGroupField(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "bt-field");
        builder.OpenElement(2, "label");
        builder.AddAttribute(3, "for", "definition-group");
        builder.AddContent(4, L["Discipline group"]);
        builder.CloseElement();

        builder.OpenComponent<InputSelect<int>>(5);
        builder.AddComponentParameter(6, "id", "definition-group");
        builder.AddComponentParameter(7, "Value", _definition.DisciplineGroupId);
        builder.AddComponentParameter(8, "ValueChanged",
            EventCallback.Factory.Create<int>(this, value => _definition.DisciplineGroupId = value));
        builder.AddComponentParameter(9, "ValueExpression",
            (Expression<Func<int>>)(() => _definition.DisciplineGroupId));
        // The options come straight from Groups and there is no blank option. If Groups is empty,
        // the select has no options and DisciplineGroupId stays 0, which HandleValidSubmit
        // rejects.
        builder.AddComponentParameter(10, "ChildContent", (RenderFragment)(options =>
        {
            foreach (var group in Groups)
            {
                options.OpenElement(0, "option");
                options.AddAttribute(1, "value", group.Id);
                options.AddContent(2, group.Name);
                options.CloseElement();
            }
        }));
        builder.CloseComponent();

        builder.CloseElement();
    }

    /// <summary>
    /// value is the current state, setValue writes a change back to _definition, and
    /// valueExpression tells the form's validation which field the input belongs to.
    /// </summary>
    private void RenderCheckbox(
        RenderTreeBuilder builder,
        string id,
        bool value,
        Action<bool> setValue,
        Expression<Func<bool>> valueExpression,
        string label)
    {
        builder.OpenElement(0, "label");
        builder.AddAttribute(1, "class", "bt-check");
        builder.AddAttribute(2, "for", id);
        builder.OpenComponent<InputCheckbox>(3);
        builder.AddComponentParameter(4, "id", id);
        builder.AddComponentParameter(5, "Value", value);
        builder.AddComponentParameter(6, "ValueChanged", EventCallback.Factory.Create<bool>(this, setValue));
        builder.AddComponentParameter(7, "ValueExpression", valueExpression);
        builder.CloseComponent();
        builder.OpenElement(8, "span");
        builder.AddContent(9, label);
        builder.CloseElement();
        builder.CloseElement();
    }

    public void Open(DisciplineDefinition definition)
    {
        // When the definition has no group (0), the first entry in Groups is used. For example, a
        // blank definition opened with groups of Id 4 and 7 starts with group 4, and with no
        // groups it stays 0. Groups must therefore be set before Open is called.
        _definition = new DisciplineDefinition
        {
            Id = definition.Id,
            Code = definition.Code,
            Name = definition.Name,
            DisciplineGroupId = definition.DisciplineGroupId != 0
                ? definition.DisciplineGroupId
                : Groups.FirstOrDefault()?.Id ?? 0,
            HasPositionsInsteadPoints = definition.HasPositionsInsteadPoints,
            HasDecimalPoints = definition.HasDecimalPoints,
            IsDividedByGender = definition.IsDividedByGender
        };
        error = null;
        IsOpen = true;
        // Open is called by the parent rather than by an event on this component, so the re-render
        // has to be requested here.
        StateHasChanged();
    }

    private async Task HandleValidSubmit()
    {
        // Data annotation validation has already passed at this point. A group id of 0 means no
        // group could be chosen, as happens when Groups is empty.
        if (_definition.DisciplineGroupId == 0)
        {
            error = L["Add a group first."];
            return;
        }

        // A false result from SaveDefinitionAsync is reported as a duplicate name. The modal stays
        // open with the entered values so the user can change the name.
        if (!await CatalogService.SaveDefinitionAsync(_definition))
        {
            error = L["A discipline with this name is already in the catalog."];
            return;
        }

        // The modal is closed only after a successful save, and the parent is notified after that.
        IsOpen = false;
        await OnFormSubmit.InvokeAsync();
    }

    /// <summary>
    /// Both Cancel and the modal's own close hide the form without saving. The edits stay only in
    /// the working copy, which the next Open replaces.
    /// </summary>
    private void Close() => IsOpen = false;
}
