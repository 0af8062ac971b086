/*
 * Builds the list of selectable result tables for a competition and tracks which ones are ticked.
 * LoadAsync fetches the competition name and result board, adds a total-winner entry and
 * gender-discipline entries per gender group, then category-discipline entries per category.
 * Toggle updates the ticked keys from checkbox changes.
 */
using CompetitionManager.Data;
using CompetitionManager.Models.Dao;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;

namespace CompetitionManager.Components.Pages;

[Route("/resultsselector")]
public partial class ResultsSelectable : CompetitionPageBase
{
    [Inject] private IStringLocalizer<SharedResource> L { get; set; } = null!;
    [Inject] private CompetitionService CompetitionService { get; set; } = null!;
    [Inject] private ResultService ResultsService { get; set; } = null!;

    private List<Item> items = [];          // every selectable thing
    /// <summary>
    /// Kept across reloads so ticks survive a live refresh; LoadAsync prunes keys whose entry
    /// disappeared.
    /// </summary>
    private HashSet<string> selected = [];  // the keys to show
    /// <summary>
    /// Stays null until the first load finishes, which the markup uses to show the loading state.
    /// </summary>
    private ResultBoard? board;
    private string? competitionName;

    protected override async Task LoadAsync()
    {
        competitionName = (await CompetitionService.GetCompetitionByIdAsync(SelectedCompetitionId))?.Name;
        var loaded = await ResultsService.GetResultBoardAsync(SelectedCompetitionId);

        var list = new List<Item>();
        foreach (var category in loaded.Categories)
        {
            foreach (var group in loaded.GenderGroups.Where(g => g.Category.Id == category.Id))
            {
                var groupName = ResultLabels.Group(L, loaded, group);
                // Keys join an id with the group key, so the same discipline in two groups gets
                // distinct keys.
                list.Add(new($"total-{group.Key}", L["Total winner"], groupName, loaded.Totals(group), IsTotal: true));
                list.AddRange(loaded.GenderDisciplines.Select(d =>
                    new Item($"{d.Id}-{group.Key}", d.Name, groupName, loaded.For(d.Id, group))));
            }

            var whole = ResultGroup.Whole(category);
            var together = ResultLabels.Together(L, loaded, category);
            list.AddRange(loaded.CategoryDisciplines.Select(d =>
                new Item($"{d.Id}-{whole.Key}", d.Name, together, loaded.For(d.Id, whole))));
        }

        // Drop anything that no longer exists, then publish everything at once —
        // the markup never reads `items`/`selected`/`board` while they're half-filled.
        selected = selected.Where(key => list.Any(i => i.Key == key)).ToHashSet();
        items = list;
        board = loaded;
    }

    private void Toggle(string key, object? value)
    {
        // Only a true boolean adds the key; any other value, including null, removes it.
        if (value is bool on && on) selected.Add(key);
        else selected.Remove(key);
    }

    private sealed record Item(string Key, string Name, string Group,
    List<ResultDto> Results, bool IsTotal = false);
}
