/*
 * Builds the spectator results view for the selected competition. LoadAsync fetches the
 * competition name and a result board, then flattens the board into chip items: per category, each
 * gender group's total and its gender-split disciplines, then the disciplines judged over both
 * genders. The markup groups chips by label and shows the rankings of the item matching
 * selectedKey.
 */
using CompetitionManager.Data;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;

namespace CompetitionManager.Components.Pages;

// Spectator results — read-only, live-updating. The DB is the source of truth,
// so a simple re-fetch on each update is always consistent.
public partial class Results : CompetitionPageBase
{
    [Inject]
    private IStringLocalizer<SharedResource> L { get; set; } = default!;

    [Inject]
    private CompetitionService CompetitionService { get; set; } = default!;
    [Inject]
    private ResultService ResultsService { get; set; } = default!;

    private string? competitionName;

    // Board loaded once per data change; the chips below are plain views of it.
    private ResultBoard? board;

    // One tab-like chip per displayable column (category total leading its group);
    // the selected one's rankings are shown at full width.
    private sealed record Item(string Key, string Name, string Group,
        List<ResultDto> Results, bool IsTotal);
    private List<Item> items = new();
    /// <summary>
    /// Until a chip is clicked, Selected falls back to the first item.
    /// </summary>
    private string selectedKey = "";

    /// <summary>
    /// After a reload drops the selected key, this falls back to the first item; it is null only
    /// when no items exist.
    /// </summary>
    private Item? Selected => items.FirstOrDefault(i => i.Key == selectedKey)
        ?? items.FirstOrDefault();

    protected override async Task LoadAsync()
    {
        var competition = await CompetitionService.GetCompetitionByIdAsync(SelectedCompetitionId);
        // A missing competition leaves the name null, so the title shows no name.
        competitionName = competition?.Name;
        var loaded = await ResultsService.GetResultBoardAsync(SelectedCompetitionId);
        var list = new List<Item>();
        foreach (var category in loaded.Categories)
        {
            // Gender-split disciplines rank per gender, so each gender of the
            // category is its own group (its total winner leads the group).
            foreach (var group in loaded.GenderGroups.Where(g => g.Category.Id == category.Id))
            {
                var groupName = ResultLabels.Group(L, loaded, group);
                // Total keys start with "total-" and discipline keys with the discipline id, so
                // they stay distinct within a group.
                list.Add(new Item($"total-{group.Key}", L["Total winner"], groupName,
                    loaded.Totals(group), true));
                // Every gender-split discipline is repeated in each gender group of the category.
                list.AddRange(loaded.GenderDisciplines.Select(d =>
                    new Item($"{d.Id}-{group.Key}", d.Name, groupName,
                        loaded.For(d.Id, group), false)));
            }
            // Disciplines judged over both genders are listed together.
            var whole = ResultGroup.Whole(category);
            var together = ResultLabels.Together(L, loaded, category);
            list.AddRange(loaded.CategoryDisciplines.Select(d =>
                new Item($"{d.Id}-{whole.Key}", d.Name, together,
                    loaded.For(d.Id, whole), false)));
        }
        // Both fields are set only after every await finishes, so a render during the fetch still
        // shows the previous board and items.
        items = list;
        board = loaded;
    }
}
