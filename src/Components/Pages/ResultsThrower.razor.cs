/*
 * Loads a competition's throwers and result board, filters the thrower list by search text, and
 * gathers one selected thrower's results across all disciplines plus their overall position.
 * LoadAsync must run before FilteredThrowers or SelectThrower, since both dereference loaded data
 * with the null-forgiving operator. The selected id survives reloads, and its results are rebuilt
 * from the fresh board.
 */
using CompetitionManager.Components.Shared;
using CompetitionManager.Data;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;

namespace CompetitionManager.Components.Pages;

/// <summary>'Select a thrower' view: choose one thrower, see all their results ordered by position.</summary>
public partial class ResultsThrower : CompetitionPageBase
{
    private List<CompetitionThrower>? throwers;
    private ResultBoard? board;
    private string? competitionName;
    private string filter = "";
    private int selectedThrowerId;
    private int? totalPosition;
    private List<ResultDto>? selectedThrowerResults;

    /// <summary>
    /// A blank or whitespace filter keeps everyone. Start number 7 renders as "007", so typing "07"
    /// matches it; the name, surname and nickname match ignoring case. Results are sorted by
    /// surname, then first name.
    /// </summary>
    private IEnumerable<CompetitionThrower> FilteredThrowers =>
        throwers!
            .Where(t => string.IsNullOrWhiteSpace(filter) ||
                        t.StartingNumber.ToString("D3").Contains(filter.Trim()) ||
                        $"{t.Thrower.Name} {t.Thrower.Surname} {t.Thrower.Nickname}"
                            .Contains(filter.Trim(), StringComparison.OrdinalIgnoreCase))
            .OrderBy(t => t.Thrower.Surname).ThenBy(t => t.Thrower.Name);

    protected override async Task LoadAsync()
    {
        competitionName = (await CompetitionService.GetCompetitionByIdAsync(SelectedCompetitionId))?.Name;
        throwers = await CompetitionThrowerService.GetAllAsync(SelectedCompetitionId);
        board = await ResultsService.GetResultBoardAsync(SelectedCompetitionId);
        // A selection is kept only if that thrower is still registered; otherwise the page falls
        // back to the pick prompt.
        if (throwers.Any(t => t.Id == selectedThrowerId))
            await SelectThrower(selectedThrowerId);
        else
        {
            selectedThrowerId = 0;
            selectedThrowerResults = null;
        }
    }

    private Task SelectThrower(int throwerId)
    {
        selectedThrowerId = throwerId;
        // Takes each discipline's rows from the board and keeps those for this thrower.
        selectedThrowerResults = board!.Disciplines.SelectMany(d => board.Discipline(d.Id).Where(r => r.CompetitionThrowerId == throwerId)).ToList();
        // Null when the thrower has no overall total, which hides the total badge.
        totalPosition = board.AllTotals.FirstOrDefault(t => t.CompetitionThrowerId == throwerId)?.Position;
        return Task.CompletedTask;
    }

    /// <summary>A thrower's group for one discipline: the category, or its gender group where the discipline is divided by gender.</summary>
    private string? GroupName(Discipline? discipline, ResultDto result)
    {
        var category = board!.Categories.FirstOrDefault(c => c.Id == result.CategoryId);
        // A category missing from the board gives no group label at all.
        if (category is null) return null;
        return discipline?.IsDividedByGender == true
            ? ResultLabels.Group(L, board, new ResultGroup(category, result.Gender, true))
            : category.Name;
    }
}
