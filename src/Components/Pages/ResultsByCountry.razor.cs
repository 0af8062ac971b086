/*
 * Builds a country-filtered results board for the selected competition. LoadAsync fills the fields
 * with throwers, disciplines and the result board. On each render the markup calls Groups once per
 * discipline to split its results into category or category-and-gender groups. The selected
 * country is set by the chip buttons; it filters the rows and switches ranks from overall
 * positions to positions counted within that country. Groups dereferences board, so it relies on
 * LoadAsync having set it.
 */
namespace CompetitionManager.Components.Pages
{
    using CompetitionManager.Components.Shared;
    using CompetitionManager.Data;
    using Microsoft.AspNetCore.Components;
    using Microsoft.AspNetCore.Components.Web;
    using Microsoft.Extensions.Localization;

    public partial class ResultsByCountry : CompetitionPageBase
    {
        [Inject] private IStringLocalizer<SharedResource> L { get; set; } = default!;
        [Inject] private CompetitionService CompetitionService { get; set; } = default!;
        [Inject] private DisciplineService DisciplineService { get; set; } = default!;
        [Inject] private CompetitionThrowerService CompetitionThrowerService { get; set; } = default!;
        [Inject] private ResultService ResultsService { get; set; } = default!;

        private List<Discipline> disciplines = new();
        /// <summary>
        /// Maps a competition-thrower id, the key that results carry, to the thrower; used both to
        /// filter by nationality and to draw flags.
        /// </summary>
        private Dictionary<int, Thrower> throwerById = new();
        private Dictionary<int, List<ResultDto>> resultsByDiscipline = new();
        private List<string> countries = new();

        private string selectedCountry = string.Empty;
        private ResultBoard? board;
        private string? loadError;
        private string? competitionName;

        /// <summary>
        /// Name is null when there is nothing to tell groups apart; Rows pairs each result with the
        /// rank to display.
        /// </summary>
        private sealed record CountryGroup(string? Name, List<(ResultDto Result, int Position)> Rows);

        private List<CountryGroup> Groups(Discipline discipline)
        {
            // With a country selected, a result whose thrower is missing from throwerById is
            // dropped rather than shown.
            var all = (resultsByDiscipline.GetValueOrDefault(discipline.Id) ?? new())
                .Where(r => string.IsNullOrEmpty(selectedCountry)
                            || (throwerById.TryGetValue(r.CompetitionThrowerId, out Thrower? t)
                                && t.Nationality == selectedCountry))
                .ToList();

            // A gender-divided discipline gets one group per gender within each category; any
            // other discipline gets one whole-category group.
            var combos = board!.Categories.SelectMany(c => discipline.IsDividedByGender
                ? board!.GenderGroups.Where(g => g.Category.Id == c.Id)
                : new[] { ResultGroup.Whole(c) });

            var groups = new List<CountryGroup>();

            foreach (var group in combos)
            {
                var rows = all.Where(r => r.CategoryId == group.Category.Id
                                          && (!group.IsGender || r.Gender == group.Gender)).ToList();

                if (rows.Count == 0)
                    continue;

                // Unfiltered rows keep their overall position. Filtered rows are renumbered by
                // their order in the list, so results at overall 2, 5 and 7 show as 1, 2 and 3.
                var ranked = string.IsNullOrEmpty(selectedCountry)
                                 ? rows.Select(r => (r, r.Position)).ToList()
                                 : rows.Select((r, i) => (r, i + 1)).ToList();

                string? heading = group.IsGender || board!.HasSeveralCategories ? ResultLabels.Group(L, board!, group) : null;
                groups.Add(new CountryGroup(heading, ranked));
            }

            return groups;
        }

        protected override async Task LoadAsync()
        {
            try
            {
                this.loadError = null;
                Competition? competition = await CompetitionService.GetCompetitionByIdAsync(SelectedCompetitionId);
                this.competitionName = competition?.Name;
                List<CompetitionThrower> throwers = await CompetitionThrowerService.GetAllAsync(SelectedCompetitionId);
                this.throwerById = throwers.ToDictionary(t => t.Id, t => t.Thrower);

                List<Discipline> loadedDisciplines = await DisciplineService.GetAllDisciplinesAsync(SelectedCompetitionId);
                countries = throwers.Select(t => t.Thrower.Nationality)
                    .Where(c => !string.IsNullOrWhiteSpace(c))
                    .Distinct()
                    .OrderBy(c => c)
                    .ToList();

                // Each discipline's result list is taken from the board, so the board must be
                // fetched before resultsByDiscipline is built.
                board = await ResultsService.GetResultBoardAsync(SelectedCompetitionId);
                Dictionary<int, List<ResultDto>> loadedResults = loadedDisciplines.ToDictionary(
                    d => d.Id,
                    d => board.Discipline(d.Id));
                // Results and disciplines are replaced only after every load succeeds, but
                // throwerById and countries may already be replaced if a later call throws.
                this.resultsByDiscipline = loadedResults;
                disciplines = loadedDisciplines;

                // Keeps the chosen country only while it still has registered throwers; otherwise
                // the page falls back to all countries.
                if (!countries.Contains(selectedCountry))
                    selectedCountry = string.Empty;
            }
            catch (Exception ex)
            {
                // The markup shows this message in place of the board.
                this.loadError = ex.Message;
            }
        }
    }
}
