/*
 * Code-behind for the discipline catalog page. It loads the groups and the per-discipline usage
 * counts from the catalog service, filters the shown disciplines by the search box, and opens the
 * group and discipline modals for adding and editing. Deleting asks for confirmation, then calls
 * the service and reloads. The modals call LoadAsync through OnFormSubmit, so every change
 * refreshes the groups and counts.
 */
#pragma warning disable RECS0108

using CompetitionManager.Components.Shared;
using CompetitionManager.Data;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;

namespace CompetitionManager.Components.Pages;

public partial class DisciplineCatalog
{
    [Inject] private DisciplineCatalogService CatalogService { get; set; } = null!;
    [Inject] private IStringLocalizer<SharedResource> L { get; set; } = null!;

    private DisciplineGroupEditModal? groupModal;
    private DisciplineDefinitionEditModal? definitionModal;
    private ConfirmationDialog? confirmationDialog;
    private List<DisciplineGroup>? groups;
    private string? error;

    /// <summary>
    /// Maps a discipline Id to its competition count. An Id that is not in the map reads as 0 in
    /// the markup, which shows the delete button.
    /// </summary>
    private Dictionary<int, int> usage = [];
    private string search = string.Empty;

    protected override Task OnInitializedAsync() => LoadAsync();

    private async Task LoadAsync()
    {
        groups = await CatalogService.GetGroupsAsync();
        usage = await CatalogService.GetUsageAsync();
    }

    /// <summary>
    /// An empty search matches everything. The name is compared after normalizing both sides, while
    /// the code is compared case-insensitively with the normalized search.
    /// </summary>
    private bool Matches(DisciplineDefinition definition)
        => string.IsNullOrWhiteSpace(search) ||
           SearchText.Normalize(definition.Name).Contains(SearchText.Normalize(search)) ||
           definition.Code.Contains(SearchText.Normalize(search), StringComparison.OrdinalIgnoreCase);

    private void AddGroup()
    {
        error = null;
        // New groups go after the last one: with a highest SortOrder of 30 the new group gets 40,
        // and with no groups it gets 10.
        groupModal?.Open(new DisciplineGroup
        {
            SortOrder = (groups?.Count > 0 ? groups.Max(g => g.SortOrder) : 0) + 10,
        });
    }

    private void AddDefinition()
    {
        error = null;
        definitionModal?.Open(new DisciplineDefinition());
    }

    private async Task DeleteGroup(DisciplineGroup group)
    {
        error = null;
        // If there is no dialog, or the user cancels, nothing changes.
        if (confirmationDialog is null ||
            !await confirmationDialog.ShowAsync(L["Confirmation"].Value,
                L["Delete the group {0}?", group.Name].Value, L["Yes"].Value, L["Cancel"].Value))
        {
            return;
        }

        // A false result means the service refused the delete. The message is set, and the list is
        // still reloaded below.
        if (!await CatalogService.DeleteGroupAsync(group.Id))
        {
            error = L["Only an empty group can be deleted. Move its disciplines to another group first."];
        }

        await LoadAsync();
    }

    private async Task DeleteDefinition(DisciplineDefinition definition)
    {
        error = null;
        if (confirmationDialog is null ||
            !await confirmationDialog.ShowAsync(L["Confirmation"].Value,
                L["Delete the discipline {0} from the catalog?", definition.Name].Value,
                L["Yes"].Value, L["Cancel"].Value))
        {
            return;
        }

        if (!await CatalogService.DeleteDefinitionAsync(definition.Id))
        {
            error = L["The discipline is used in a competition and cannot be deleted."];
        }

        await LoadAsync();
    }
}
