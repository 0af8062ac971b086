/*
 * Edits one discipline group in a modal form, working on a copy so the caller's object stays
 * untouched until a save succeeds. A parent holds a reference and calls Open, which copies Id,
 * Name and SortOrder into _group and shows the dialog, and the form binds to that copy. On a valid
 * submit the copy goes to the catalog service. A false result keeps the dialog open with a
 * duplicate-name message, while success closes it and then raises OnFormSubmit for the parent.
 */
using System.Linq.Expressions;
using CompetitionManager.Data;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;

namespace CompetitionManager.Components.Shared;

/// <summary>
/// Create / edit a discipline group / category.
/// </summary>
public class DisciplineGroupEditModal : ComponentBase
{
    [Inject] private IStringLocalizer<SharedResource> L { get; set; } = default!;
    [Inject] private DisciplineCatalogService CatalogService { get; set; } = default!;

    /// <summary>
    /// Working copy bound to the form. Each Open replaces it, so edits from an abandoned session
    /// never carry over, and Cancel needs no rollback because the passed group never sees the typed
    /// values.
    /// </summary>
    private DisciplineGroup _group = new();
    /// <summary>
    /// Localized save failure shown above the fields. Null hides the alert, and only Open resets
    /// it.
    /// </summary>
    private string? error;

    public bool IsOpen { get; private set; }
    [Parameter] public EventCallback OnFormSubmit { get; set; }

    public void Open(DisciplineGroup group)
    {
        _group = new DisciplineGroup
        {
            Id = group.Id,
            Name = group.Name,
            SortOrder = group.SortOrder,
        };
        error = null;
        IsOpen = true;
        // Open is called from outside this component's own event handling, so without this call
        // the dialog would not render as open.
        StateHasChanged();
    }

    /// <summary>
    /// Runs only after DataAnnotationsValidator finds no errors. Example: when SaveGroupAsync
    /// returns false, error is set, IsOpen stays true and OnFormSubmit is not raised, so the user
    /// can change the name and submit again.
    /// </summary>
    private async Task HandleValidSubmit()
    {
        if (!await CatalogService.SaveGroupAsync(_group))
        {
            error = L["A group with this name already exists."];
            return;
        }

        // IsOpen is cleared before the callback so the parent already sees the dialog closed when
        // it reacts.
        IsOpen = false;
        await OnFormSubmit.InvokeAsync();
    }

    /// <summary>
    /// Needs no StateHasChanged: the callbacks wrapping it are created with this as receiver, so
    /// Blazor re-renders the component after it runs.
    /// </summary>
    private void Close() => IsOpen = false;

    /// <summary>
    /// Sequence numbers are fixed per source position so the renderer can diff frames. The optional
    /// error block keeps its own numbers, 14 to 21, whether or not it is emitted.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Modal>(0);
        builder.AddAttribute(1, "IsOpen", IsOpen);
        // A copy with Id 0 is titled Add group, and any other Id is titled Edit group.
        builder.AddAttribute(2, "Title", _group.Id == 0 ? L["Add group"].Value : L["Edit group"].Value);
        builder.AddAttribute(3, "Size", "sm");
        builder.AddAttribute(4, "OnClose", EventCallback.Factory.Create(this, Close));
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(modal =>
        {
            modal.OpenComponent<EditForm>(6);
            modal.AddAttribute(7, "Model", _group);
            modal.AddAttribute(8, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, HandleValidSubmit));
            modal.AddAttribute(9, "ChildContent", (RenderFragment<EditContext>)(context => form =>
            {
                form.OpenComponent<DataAnnotationsValidator>(10);
                form.CloseComponent();

                form.OpenElement(11, "div");
                form.AddAttribute(12, "class", "bt-modal-body");
                form.OpenComponent<ValidationSummary>(13);
                form.CloseComponent();

                if (error != null)
                {
                    form.OpenElement(14, "div");
                    form.AddAttribute(15, "class", "alert alert-danger");
                    form.AddAttribute(16, "role", "alert");
                    form.OpenComponent<Icon>(17);
                    form.AddAttribute(18, "Name", "alert");
                    form.CloseComponent();
                    form.AddContent(19, " ");
                    form.OpenElement(20, "span");
                    form.AddContent(21, error);
                    form.CloseElement();
                    form.CloseElement();
                }

                form.OpenElement(22, "div");
                form.AddAttribute(23, "class", "bt-field");
                form.OpenElement(24, "label");
                form.AddAttribute(25, "for", "group-name");
                form.AddContent(26, L["Name"].Value);
                form.CloseElement();
                form.OpenComponent<InputText>(27);
                form.AddAttribute(28, "id", "group-name");
                form.AddAttribute(29, "Value", _group.Name);
                form.AddAttribute(30, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { _group.Name = value; }));
                // InputText needs ValueExpression to build the field identifier that validation
                // messages attach to. The Value and ValueChanged pair alone is not enough.
                form.AddAttribute(31, "ValueExpression", (Expression<Func<string>>)(() => _group.Name));
                form.CloseComponent();
                form.CloseElement();

                form.OpenElement(32, "div");
                form.AddAttribute(33, "class", "bt-field");
                form.OpenElement(34, "label");
                form.AddAttribute(35, "for", "group-order");
                form.AddContent(36, L["Order"].Value);
                form.CloseElement();
                form.OpenComponent<InputNumber<int>>(37);
                form.AddAttribute(38, "id", "group-order");
                form.AddAttribute(39, "Value", _group.SortOrder);
                form.AddAttribute(40, "ValueChanged", EventCallback.Factory.Create<int>(this, value => { _group.SortOrder = value; }));
                form.AddAttribute(41, "ValueExpression", (Expression<Func<int>>)(() => _group.SortOrder));
                form.CloseComponent();
                form.OpenElement(42, "span");
                form.AddAttribute(43, "class", "bt-field-hint");
                form.AddContent(44, L["Groups are listed from the lowest number."].Value);
                form.CloseElement();
                form.CloseElement();
                form.CloseElement();

                form.OpenElement(45, "div");
                form.AddAttribute(46, "class", "bt-modal-footer");
                form.OpenElement(47, "button");
                // Type button keeps Cancel from submitting the EditForm, so it closes without
                // validating or saving.
                form.AddAttribute(48, "type", "button");
                form.AddAttribute(49, "class", "btn btn-secondary");
                form.AddAttribute(50, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Close));
                form.AddContent(51, L["Cancel"].Value);
                form.CloseElement();
                form.OpenElement(52, "button");
                // The only submit control: it triggers EditForm validation and, if that passes,
                // HandleValidSubmit.
                form.AddAttribute(53, "type", "submit");
                form.AddAttribute(54, "class", "btn btn-primary");
                form.OpenComponent<Icon>(55);
                form.AddAttribute(56, "Name", "check");
                form.CloseComponent();
                form.AddContent(57, " ");
                form.AddContent(58, L["Save changes"].Value);
                form.CloseElement();
                form.CloseElement();
            }));
            modal.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
