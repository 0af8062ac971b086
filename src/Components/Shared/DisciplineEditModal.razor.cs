/*
 * Runs a modal dialog that adds or edits one discipline and ties it to an entry in the discipline
 * catalog, building its markup by hand with RenderTreeBuilder. A parent calls Open with a
 * discipline, which loads the catalog groups and sets the selection state before showing the
 * dialog. While the user works, OnDefinitionChanged copies the name and scoring rules from the
 * chosen catalog definition. On a valid submit, HandleValidSubmit creates a catalog definition
 * (and an "Other" group) when asked, then adds or updates the discipline and raises OnFormSubmit.
 * Rendering and the handlers share the fields _discipline, groups, selectedDefinitionId,
 * selectedGroupId and error, and the catalog choices come only from what Open loaded.
 */
using System.Linq.Expressions;
using CompetitionManager.Data;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
namespace CompetitionManager.Components.Shared;

public class DisciplineEditModal : ComponentBase
{
    /// <summary>
    /// Only Open, Close and HandleValidSubmit change this; it is passed to Modal on every render.
    /// </summary>
    public bool IsOpen { get; private set; }
    /// <summary>
    /// The form binds straight to this instance, and its Id decides both the dialog title and
    /// whether submit calls Add or Update (0 means new).
    /// </summary>
    private Discipline _discipline = new();
    [Parameter] public EventCallback OnClose { get; set; }
    [Parameter] public EventCallback OnFormSubmit { get; set; }
    [Inject] private IStringLocalizer<SharedResource> L { get; set; } = default!;
    [Inject] private DisciplineCatalogService CatalogService { get; set; } = default!;
    [Inject] private DisciplineService DisciplineService { get; set; } = default!;
    private List<DisciplineGroup> groups = new();
    /// <summary>
    /// Sentinel-coded selection: -1 means nothing chosen, 0 means create a new catalog entry, and
    /// any positive value is the id of an existing definition. It drives the group select, the name
    /// hint and the branch taken on submit.
    /// </summary>
    private int selectedDefinitionId = -1;
    /// <summary>
    /// Group for a new catalog definition. A value of 0 means no "Other" group exists yet, so
    /// submit creates one.
    /// </summary>
    private int selectedGroupId;
    /// <summary>
    /// When not null, shown in the alert above the form; Open and a change of catalog selection
    /// clear it.
    /// </summary>
    private string? error;

    /// <summary>
    /// Sequence numbers are fixed per source position so the renderer's diff can match frames
    /// between renders. They must stay unique and in source order when markup is added.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Modal>(0);
        builder.AddComponentParameter(1, "IsOpen", IsOpen);
        builder.AddComponentParameter(2, "Title",
            (_discipline.Id == 0 ? L["Add New Discipline"] : L["Edit Discipline"]).Value);
        // The modal's own close action goes through Close, so OnClose fires the same way as for
        // the Cancel button.
        builder.AddComponentParameter(3, "OnClose", EventCallback.Factory.Create(this, Close));
        builder.AddAttribute(4, "ChildContent", (RenderFragment)BuildForm);
        builder.CloseComponent();
    }

    private void BuildForm(RenderTreeBuilder builder)
    {
        builder.OpenComponent<EditForm>(5);
        builder.AddComponentParameter(6, "Model", _discipline);
        builder.AddComponentParameter(7, "OnValidSubmit",
            EventCallback.Factory.Create<EditContext>(this, HandleValidSubmit));
        // The EditContext argument is not used; every render yields the same BuildFormContent
        // fragment.
        builder.AddAttribute(8, "ChildContent", (RenderFragment<EditContext>)(context => BuildFormContent));
        builder.CloseComponent();
    }

    private void BuildFormContent(RenderTreeBuilder builder)
    {
        // Checks data annotations on _discipline, and EditForm calls HandleValidSubmit only when
        // they pass. The catalog-choice and duplicate-name messages are separate and come through
        // error.
        builder.OpenComponent<DataAnnotationsValidator>(9);
        builder.CloseComponent();
        builder.AddMarkupContent(10, "\r\n        ");

        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "bt-modal-body");
        builder.OpenComponent<ValidationSummary>(13);
        builder.CloseComponent();

        if (error != null)
        {
            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "alert alert-danger");
            builder.AddAttribute(16, "role", "alert");
            builder.AddAttribute(17, "data-testid", "discipline-error");
            builder.OpenComponent<Icon>(18);
            builder.AddComponentParameter(19, "Name", "alert");
            builder.CloseComponent();
            builder.AddContent(20, " ");
            builder.OpenElement(21, "span");
            builder.AddContent(22, error);
            builder.CloseElement();
            builder.CloseElement();
        }

        // Catalog discipline
        builder.OpenElement(23, "div");
        builder.AddAttribute(24, "class", "bt-field");
        builder.OpenElement(25, "label");
        builder.AddAttribute(26, "for", "discipline-definition");
        builder.AddContent(27, L["Discipline from the catalog"].Value);
        builder.CloseElement();
        builder.AddMarkupContent(28, "\r\n                ");
        builder.OpenElement(29, "select");
        builder.AddAttribute(30, "id", "discipline-definition");
        // This is a one-way value plus a manual onchange rather than a binder, so
        // OnDefinitionChanged can see the old selection before replacing it.
        builder.AddAttribute(31, "value", selectedDefinitionId);
        builder.AddAttribute(32, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnDefinitionChanged));
        builder.OpenElement(33, "option");
        // "-1" matches the nothing-chosen sentinel, which HandleValidSubmit rejects.
        builder.AddAttribute(34, "value", "-1");
        builder.AddContent(35, L["Choose a discipline"].Value);
        builder.CloseElement();
        foreach (var group in groups)
        {
            builder.OpenElement(36, "optgroup");
            builder.AddAttribute(37, "label", group.Name);
            foreach (var definition in group.Definitions)
            {
                builder.OpenElement(38, "option");
                // Option values are the definition ids, which must be positive to stay apart from
                // the -1 and 0 sentinels.
                builder.AddAttribute(39, "value", definition.Id);
                builder.AddContent(40, definition.Name);
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        builder.OpenElement(41, "option");
        // The value 0 selects the new-catalog-entry branch, which reveals the group select below.
        builder.AddAttribute(42, "value", "0");
        builder.AddContent(43, "+ ");
        builder.AddContent(44, L["New discipline in the catalog"].Value);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(45, "\r\n                ");
        builder.OpenElement(46, "span");
        builder.AddAttribute(47, "class", "bt-field-hint");
        builder.AddContent(48, L["The same discipline in every competition, so its results can be compared over time."].Value);
        builder.CloseElement();
        builder.CloseElement();

        // Group for a new catalog entry
        if (selectedDefinitionId == 0)
        {
            // Shown only when a new catalog entry will be created, because an existing definition
            // already belongs to a group.
            builder.OpenElement(49, "div");
            builder.AddAttribute(50, "class", "bt-field");
            builder.OpenElement(51, "label");
            builder.AddAttribute(52, "for", "discipline-group");
            builder.AddContent(53, L["Discipline group"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(54, "\r\n                    ");
            builder.OpenElement(55, "select");
            builder.AddAttribute(56, "id", "discipline-group");
            builder.AddAttribute(57, "value", BindConverter.FormatValue(selectedGroupId));
            builder.AddAttribute(58, "onchange",
                EventCallback.Factory.CreateBinder(this, new Action<int>(value => selectedGroupId = value), selectedGroupId));
            builder.SetUpdatesAttributeName("value");
            foreach (var group in groups)
            {
                builder.OpenElement(59, "option");
                builder.AddAttribute(60, "value", group.Id);
                builder.AddContent(61, group.Name);
                builder.CloseElement();
            }
            // When no group is named "Other", a 0 option stands for it and submit creates it. For
            // example, groups Jumps (3) and Throws (5) give the options 3, 5 and Other (0).
            if (!groups.Any(g => g.Name == DisciplineCatalogService.DefaultGroupName))
            {
                builder.OpenElement(62, "option");
                builder.AddAttribute(63, "value", "0");
                builder.AddContent(64, DisciplineCatalogService.DefaultGroupName);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
        }

        // Name
        builder.OpenElement(65, "div");
        builder.AddAttribute(66, "class", "bt-field");
        builder.OpenElement(67, "label");
        builder.AddAttribute(68, "for", "discipline-name");
        builder.AddContent(69, L["Name"].Value);
        builder.CloseElement();
        builder.AddMarkupContent(70, "\r\n                ");
        // InputText gets Value, ValueChanged and ValueExpression by hand, as @bind-Value would
        // supply them. ValueExpression lets validation find the field that belongs to Name.
        builder.OpenComponent<InputText>(71);
        builder.AddComponentParameter(72, "id", "discipline-name");
        builder.AddComponentParameter(73, "Value", _discipline.Name);
        builder.AddComponentParameter(74, "ValueChanged",
            EventCallback.Factory.Create<string>(this, value => _discipline.Name = value));
        builder.AddComponentParameter(75, "ValueExpression", (Expression<Func<string>>)(() => _discipline.Name));
        builder.CloseComponent();
        // Only for an existing catalog definition, where the name may differ from the catalog
        // name.
        if (selectedDefinitionId > 0)
        {
            builder.OpenElement(76, "span");
            builder.AddAttribute(77, "class", "bt-field-hint");
            builder.AddContent(78, L["Name of the discipline in this competition."].Value);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.AddMarkupContent(79, "\r\n\r\n            ");

        // Scoring rules
        builder.OpenElement(80, "fieldset");
        builder.AddAttribute(81, "class", "bt-fieldset");
        builder.OpenElement(82, "legend");
        builder.AddContent(83, L["Scoring rules"].Value);
        builder.CloseElement();
        builder.AddMarkupContent(84, "\r\n                ");
        builder.OpenElement(85, "div");
        builder.AddAttribute(86, "class", "d-grid gap-2");

        builder.OpenElement(87, "label");
        builder.AddAttribute(88, "class", "bt-check");
        builder.AddAttribute(89, "for", "isDividedByGender");
        // The three checkboxes below follow the same hand-written binding pattern, each one
        // writing to one scoring flag.
        builder.OpenComponent<InputCheckbox>(90);
        builder.AddComponentParameter(91, "id", "isDividedByGender");
        builder.AddComponentParameter(92, "Value", _discipline.IsDividedByGender);
        builder.AddComponentParameter(93, "ValueChanged",
            EventCallback.Factory.Create<bool>(this, value => _discipline.IsDividedByGender = value));
        builder.AddComponentParameter(94, "ValueExpression", (Expression<Func<bool>>)(() => _discipline.IsDividedByGender));
        builder.CloseComponent();
        builder.AddMarkupContent(95, "\r\n                        ");
        builder.OpenElement(96, "span");
        builder.AddContent(97, L["Men and women separately"].Value);
        builder.OpenElement(98, "span");
        builder.AddAttribute(99, "class", "bt-field-hint");
        builder.AddContent(100, L["Separate ranking and medals for men and women in each category."].Value);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(101, "\r\n                    ");

        builder.OpenElement(102, "label");
        builder.AddAttribute(103, "class", "bt-check");
        builder.AddAttribute(104, "for", "hasPositionsInsteadPoints");
        builder.OpenComponent<InputCheckbox>(105);
        builder.AddComponentParameter(106, "id", "hasPositionsInsteadPoints");
        builder.AddComponentParameter(107, "Value", _discipline.HasPositionsInsteadPoints);
        builder.AddComponentParameter(108, "ValueChanged",
            EventCallback.Factory.Create<bool>(this, value => _discipline.HasPositionsInsteadPoints = value));
        builder.AddComponentParameter(109, "ValueExpression", (Expression<Func<bool>>)(() => _discipline.HasPositionsInsteadPoints));
        builder.CloseComponent();
        builder.AddMarkupContent(110, "\r\n                        ");
        builder.OpenElement(111, "span");
        builder.AddContent(112, L["Has Positions Instead of Points"].Value);
        builder.OpenElement(113, "span");
        builder.AddAttribute(114, "class", "bt-field-hint");
        builder.AddContent(115, L["Lower value is better (e.g. placement in a duel)."].Value);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(116, "\r\n                    ");

        builder.OpenElement(117, "label");
        builder.AddAttribute(118, "class", "bt-check");
        builder.AddAttribute(119, "for", "hasDecimalPoints");
        builder.OpenComponent<InputCheckbox>(120);
        builder.AddComponentParameter(121, "id", "hasDecimalPoints");
        builder.AddComponentParameter(122, "Value", _discipline.HasDecimalPoints);
        builder.AddComponentParameter(123, "ValueChanged",
            EventCallback.Factory.Create<bool>(this, value => _discipline.HasDecimalPoints = value));
        builder.AddComponentParameter(124, "ValueExpression", (Expression<Func<bool>>)(() => _discipline.HasDecimalPoints));
        builder.CloseComponent();
        builder.AddMarkupContent(125, "\r\n                        ");
        builder.OpenElement(126, "span");
        builder.AddContent(127, L["Has Decimal Points"].Value);
        builder.OpenElement(128, "span");
        builder.AddAttribute(129, "class", "bt-field-hint");
        builder.AddContent(130, L["Allows values like 12.35 (e.g. long distance in metres)."].Value);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(131, "\r\n        ");

        // Footer
        builder.OpenElement(132, "div");
        builder.AddAttribute(133, "class", "bt-modal-footer");
        builder.OpenElement(134, "button");
        // The type "button" keeps Cancel from submitting the EditForm; it closes without saving.
        builder.AddAttribute(135, "type", "button");
        builder.AddAttribute(136, "class", "btn btn-secondary");
        builder.AddAttribute(137, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Close));
        builder.AddContent(138, L["Cancel"].Value);
        builder.CloseElement();
        builder.AddMarkupContent(139, "\r\n            ");
        builder.OpenElement(140, "button");
        // Submitting runs validation first, and HandleValidSubmit runs only if it passes.
        builder.AddAttribute(141, "type", "submit");
        builder.AddAttribute(142, "class", "btn btn-primary");
        builder.OpenComponent<Icon>(143);
        builder.AddComponentParameter(144, "Name", "check");
        builder.CloseComponent();
        builder.AddContent(145, " ");
        builder.AddContent(146, L["Save changes"].Value);
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Groups are reloaded on every open, so catalog entries added elsewhere appear. An id of 0 or
    /// below counts as no definition (-1).
    /// </summary>
    public async Task Open(Discipline discipline)
    {
        _discipline = discipline;
        error = null;
        groups = await CatalogService.GetGroupsAsync();
        selectedDefinitionId = discipline.DisciplineDefinitionId > 0
            ? discipline.DisciplineDefinitionId
            : -1;
        // The default group for a new entry is "Other" if it exists, then the first group, then 0.
        // For example, [Jumps 3, Other 7] gives 7, [Jumps 3] gives 3, and [] gives 0, which leads
        // to an "Other" group being created on submit.
        selectedGroupId = groups.FirstOrDefault(g => g.Name == DisciplineCatalogService.DefaultGroupName)?.Id
                          ?? groups.FirstOrDefault()?.Id ?? 0;
        IsOpen = true;
        // Needed because Open is called from outside this component's event handlers, so no
        // re-render would follow on its own.
        StateHasChanged();
    }

    /// <summary>
    /// Searches definitions across all loaded groups. It returns null for the -1 and 0 sentinels,
    /// and for any id that is not loaded.
    /// </summary>
    private DisciplineDefinition? Definition(int id) =>
        groups.SelectMany(g => g.Definitions).FirstOrDefault(d => d.Id == id);

    private void OnDefinitionChanged(ChangeEventArgs e)
    {
        // Looked up before selectedDefinitionId is overwritten, so the old catalog name is still
        // available.
        var previous = Definition(selectedDefinitionId);
        // A value that cannot be parsed falls back to -1, the nothing-chosen state.
        selectedDefinitionId = int.TryParse(e.Value?.ToString(), out var id) ? id : -1;
        error = null;
        var selected = Definition(selectedDefinitionId);
        // For the placeholder or the new-entry option, the name and rules are left as typed.
        if (selected is null)
            return;
        // The name follows the catalog only while it is blank or still equals the previous
        // definition's name. If "Long jump" was picked and kept, choosing "High jump" renames it;
        // a custom "Long jump U12" is kept.
        if (string.IsNullOrWhiteSpace(_discipline.Name) || _discipline.Name == previous?.Name)
            _discipline.Name = selected.Name;
        // Scoring rules are copied only for a new discipline, so choosing a definition never
        // changes the rules of an existing one.
        if (_discipline.Id == 0)
        {
            _discipline.HasPositionsInsteadPoints = selected.HasPositionsInsteadPoints;
            _discipline.HasDecimalPoints = selected.HasDecimalPoints;
            _discipline.IsDividedByGender = selected.IsDividedByGender;
        }
    }

    private async Task HandleValidSubmit()
    {
        // This returns with the dialog still open and shows the message, because EditForm
        // validation cannot see selectedDefinitionId.
        if (selectedDefinitionId < 0)
        {
            error = L["Choose a discipline from the catalog or add a new one."];
            return;
        }

        if (selectedDefinitionId == 0) // new catalog entry
        {
            // The new catalog entry takes its name and rules from the current form values, so any
            // edits made after choosing the entry are included.
            var definition = new DisciplineDefinition
            {
                Name = _discipline.Name,
                DisciplineGroupId = selectedGroupId,
                HasPositionsInsteadPoints = _discipline.HasPositionsInsteadPoints,
                HasDecimalPoints = _discipline.HasDecimalPoints,
                IsDividedByGender = _discipline.IsDividedByGender
            };
            if (selectedGroupId == 0)
            {
                // The group is saved first, and its Id is read back after the save to link the
                // definition. It becomes the chosen group, so a retry after a refused name files
                // the entry under it instead of creating "Other" again.
                var group = new DisciplineGroup { Name = DisciplineCatalogService.DefaultGroupName, SortOrder = 1000 };
                await CatalogService.SaveGroupAsync(group);
                groups.Add(group);
                definition.DisciplineGroupId = selectedGroupId = group.Id;
            }

            // A false result means a definition with this name already exists; the dialog stays
            // open with the message.
            if (!await CatalogService.SaveDefinitionAsync(definition))
            {
                error = L["A discipline with this name is already in the catalog."];
                return;
            }

            // The Id is read only after the save, so the discipline links to the stored catalog
            // entry.
            _discipline.DisciplineDefinitionId = definition.Id;
        }
        else
        {
            _discipline.DisciplineDefinitionId = selectedDefinitionId;
        }

        // From here on the dialog closes, and Id 0 chooses Add over Update. OnFormSubmit is raised
        // only after the save completes, so the parent sees the stored data.
        IsOpen = false;
        if (_discipline.Id == 0)
            await DisciplineService.AddDisciplineAsync(_discipline);
        else
            await DisciplineService.UpdateDisciplineAsync(_discipline);
        await OnFormSubmit.InvokeAsync();
    }

    /// <summary>
    /// Closes without saving and lets the parent react through OnClose.
    /// </summary>
    private async Task Close()
    {
        IsOpen = false;
        await OnClose.InvokeAsync();
    }
}
