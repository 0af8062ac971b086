/*
 * Renders the scores table for the selected competition with RenderTreeBuilder calls. LoadAsync
 * fills the thrower list, the discipline list and a per-thrower score map. Each render reads that
 * map through GetPoints and FilledCount, and FilteredThrowers applies the search text and the
 * current sort. The sort choice is read from a cookie through JS interop after the first render
 * and written back on each header click, but only after that first read has finished. Saving in
 * the score modal goes through ResultService, and both modals end in ReloadAsync so the table
 * shows the new values.
 */
using CompetitionManager.Components.Shared;
using CompetitionManager.Data;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;

namespace CompetitionManager.Components.Pages;

[Route("/scores")]
public class ScoresList : CompetitionPageBase
{
    [Inject]
    private IStringLocalizer<SharedResource> L { get; set; } = null!;

    [Inject]
    private IJSRuntime JSRuntime { get; set; } = null!;

    [Inject]
    private ResultService ResultService { get; set; } = null!;

    [Inject]
    private CompetitionThrowerService CompetitionThrowerService { get; set; } = null!;

    [Inject]
    private DisciplineService DisciplineService { get; set; } = null!;

    /// <summary>
    /// Member names are written into the sort cookie with ToString and read back with
    /// Enum.TryParse, so renaming a member makes cookies that hold the old name fail to parse and
    /// fall back to the current sort.
    /// </summary>
    private enum SortOption
    {
        StartNumber,
        Name
    }

    private BullseyeEditModal? bullseyeEditModal;
    private ScoreEditModal? scoreEditModal;
    private List<CompetitionThrower>? throwers;
    private List<Discipline>? disciplines;
    /// <summary>
    /// Keyed by thrower Id, then by discipline Id, with null for an unscored discipline. It starts
    /// empty so GetPoints and FilledCount return null and zero before LoadAsync has run.
    /// </summary>
    private Dictionary<int, Dictionary<int, double?>> allScores = new();
    /// <summary>
    /// Kept in sync with the search box on every keystroke; empty or whitespace text shows all
    /// throwers.
    /// </summary>
    private string filter = string.Empty;

    private SortOption CurrentSortOption { get; set; } = SortOption.StartNumber;
    private bool SortAscending { get; set; } = true;

    private const string SortPreferenceCookieName = "scores-list-sort";
    /// <summary>
    /// Stays false until the cookie has been read once, so header clicks made earlier don't write a
    /// cookie.
    /// </summary>
    private bool sortPreferenceLoaded = false;

    /// <summary>
    /// Recomputed on each access, so the search and the sort run again wherever it is enumerated.
    /// The start number is matched in its three-digit form, so "07" finds 7 and "7" finds 7, 17 and
    /// 70. Names match in either order, so "Anna Novak" and "Novak Anna" both hit, ignoring case.
    /// </summary>
    private IEnumerable<CompetitionThrower> FilteredThrowers =>
        ApplySort((throwers ?? new List<CompetitionThrower>())
            .Where(t => string.IsNullOrWhiteSpace(filter)
                        || t.StartingNumber.ToString("D3").Contains(filter.Trim())
                        || t.Thrower.Name.Contains(filter.Trim(), StringComparison.OrdinalIgnoreCase)
                        || t.Thrower.Surname.Contains(filter.Trim(), StringComparison.OrdinalIgnoreCase)
                        || (t.Thrower.Name + " " + t.Thrower.Surname).Contains(filter.Trim(), StringComparison.OrdinalIgnoreCase)
                        || (t.Thrower.Surname + " " + t.Thrower.Name).Contains(filter.Trim(), StringComparison.OrdinalIgnoreCase)
                        || (!string.IsNullOrEmpty(t.Thrower.Nickname) && t.Thrower.Nickname.Contains(filter.Trim(), StringComparison.OrdinalIgnoreCase)))
        );

    /// <summary>
    /// Counts over all throwers, not just the filtered ones. A thrower is complete when every
    /// discipline has a value, so with zero disciplines every thrower counts as complete.
    /// </summary>
    private int CompleteCount => throwers?.Count(t => FilledCount(t.Id) == (disciplines?.Count ?? 0)) ?? 0;

    /// <summary>
    /// Sequence numbers are fixed constants so Blazor's diffing can match frames between renders.
    /// Changing or reusing them inside one block can make the UI update the wrong elements.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, L["Scores"].Value)));
        builder.CloseComponent();

        builder.OpenComponent<PageHeader>(4);
        builder.AddComponentParameter(5, "Tag", L["Scoring"].Value);
        builder.AddComponentParameter(6, "Title", L["Scores"].Value);
        builder.AddAttribute(7, "Description", (RenderFragment)(description =>
            description.AddContent(8, L["Find the thrower by start number or name and enter the results of all disciplines."].Value)));
        builder.CloseComponent();

        builder.OpenComponent<AuthorizeView>(10);
        // AuthorizeView takes a comma-separated list here, and a user in any one of these roles
        // sees the authorized content.
        builder.AddComponentParameter(11, "Roles", "Admin, Manager, User");
        // The method group itself is the RenderFragment, so the authentication context is not used
        // by the table.
        builder.AddAttribute(12, "Authorized", (RenderFragment<AuthenticationState>)(context => BuildAuthorizedContent));
        builder.AddAttribute(149, "NotAuthorized", (RenderFragment<AuthenticationState>)(context => notAuthorized =>
        {
            notAuthorized.OpenComponent<NotSignedIn>(150);
            notAuthorized.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void BuildAuthorizedContent(RenderTreeBuilder builder)
    {
        // Both modals are rendered before the loading check, so their references are captured even
        // while data is still loading.
        builder.OpenComponent<ScoreEditModal>(13);
        builder.AddComponentParameter(14, "OnSave", EventCallback.Factory.Create<ScoreEditModal.ThrowerScores>(this, SaveScores));
        builder.AddComponentReferenceCapture(15, value => scoreEditModal = (ScoreEditModal)value);
        builder.CloseComponent();

        builder.OpenComponent<BullseyeEditModal>(17);
        builder.AddComponentParameter(18, "OnClose", EventCallback.Factory.Create(this, ReloadAsync));
        builder.AddComponentReferenceCapture(19, value => bullseyeEditModal = (BullseyeEditModal)value);
        builder.CloseComponent();

        // Either list being null means LoadAsync has not finished, so only the spinner is shown
        // below the modals.
        if (throwers == null || disciplines == null)
        {
            builder.OpenComponent<Loading>(20);
            builder.CloseComponent();
            return;
        }

        if (throwers.Count == 0)
        {
            builder.OpenComponent<EmptyState>(21);
            builder.AddComponentParameter(22, "IconName", "users");
            builder.AddComponentParameter(23, "Title", L["No throwers registered yet."].Value);
            builder.CloseComponent();
            return;
        }

        builder.OpenElement(24, "div");
        builder.AddAttribute(25, "class", "bt-toolbar");
        builder.OpenElement(26, "div");
        builder.AddAttribute(27, "class", "bt-search");
        builder.OpenComponent<Icon>(28);
        builder.AddComponentParameter(29, "Name", "search");
        builder.CloseComponent();
        builder.OpenElement(31, "label");
        builder.AddAttribute(32, "for", "scores-search");
        builder.AddAttribute(33, "class", "visually-hidden");
        builder.AddContent(34, L["Search"].Value);
        builder.CloseElement();
        builder.OpenElement(36, "input");
        builder.AddAttribute(37, "id", "scores-search");
        builder.AddAttribute(38, "type", "search");
        builder.AddAttribute(39, "placeholder", L["Start number or name"].Value);
        builder.AddAttribute(40, "autocomplete", "off");
        builder.AddAttribute(41, "value", BindConverter.FormatValue(filter));
        // The binder updates filter on each input event, and the event callback makes the
        // component re-render, which re-runs FilteredThrowers.
        builder.AddAttribute(42, "oninput", EventCallback.Factory.CreateBinder(this, (string value) => filter = value, filter));
        // Tells the renderer this event updates the value attribute, so the typed text and the
        // rendered value stay consistent.
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(44, "span");
        builder.AddAttribute(45, "class", "bt-tag bt-tag--dark");
        builder.AddAttribute(46, "data-testid", "scores-progress");
        // The localizer fills {0} with the number of complete throwers and {1} with the total
        // registered, for example "Complete: 4 / 10".
        builder.AddContent(47, L["Complete: {0} / {1}", CompleteCount, throwers.Count].Value);
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(48, "div");
        builder.AddAttribute(49, "class", "table-responsive");
        builder.OpenElement(50, "table");
        builder.AddAttribute(51, "class", "table");
        builder.AddAttribute(52, "data-testid", "scores-table");

        builder.OpenElement(53, "thead");
        builder.OpenElement(54, "tr");
        builder.OpenElement(55, "th");
        builder.AddAttribute(56, "scope", "col");
        builder.OpenComponent<SortHeader>(57);
        builder.AddComponentParameter(58, "Text", "#");
        builder.AddComponentParameter(59, "Active", CurrentSortOption == SortOption.StartNumber);
        builder.AddComponentParameter(60, "Ascending", SortAscending);
        builder.AddComponentParameter(61, "OnClick", EventCallback.Factory.Create(this, () => SortByColumnAsync(SortOption.StartNumber)));
        builder.CloseComponent();
        builder.CloseElement();
        builder.OpenElement(63, "th");
        builder.AddAttribute(64, "scope", "col");
        builder.OpenComponent<SortHeader>(65);
        builder.AddComponentParameter(66, "Text", L["Name"].Value);
        builder.AddComponentParameter(67, "Active", CurrentSortOption == SortOption.Name);
        builder.AddComponentParameter(68, "Ascending", SortAscending);
        builder.AddComponentParameter(69, "OnClick", EventCallback.Factory.Create(this, () => SortByColumnAsync(SortOption.Name)));
        builder.CloseComponent();
        builder.CloseElement();
        builder.OpenElement(71, "th");
        builder.AddAttribute(72, "scope", "col");
        builder.AddAttribute(73, "class", "d-none d-md-table-cell");
        builder.AddContent(74, L["Filled"].Value);
        builder.CloseElement();
        // Header cells come out in discipline list order, and the per-row loop below uses the same
        // order so columns line up.
        foreach (var discipline in disciplines)
        {
            builder.OpenElement(75, "th");
            builder.AddAttribute(76, "scope", "col");
            builder.AddAttribute(77, "class", "d-none d-xl-table-cell text-end");
            builder.AddContent(78, discipline.Name);
            builder.CloseElement();
        }
        builder.OpenElement(79, "th");
        builder.AddAttribute(80, "scope", "col");
        builder.AddAttribute(81, "class", "text-end bt-actions-col");
        builder.OpenElement(82, "span");
        builder.AddAttribute(83, "class", "visually-hidden");
        builder.AddContent(84, L["Actions"].Value);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(86, "tbody");
        // Only throwers that pass the search are rendered, in the current sort order.
        foreach (var thrower in FilteredThrowers)
        {
            // Computed once per row and reused for the small-screen text and the badge.
            var filled = FilledCount(thrower.Id);
            builder.OpenElement(87, "tr");
            builder.AddAttribute(88, "data-testid", "score-row-" + thrower.StartingNumber.ToString());

            builder.OpenElement(89, "td");
            builder.OpenElement(90, "span");
            builder.AddAttribute(91, "class", "bt-startno");
            builder.AddContent(92, thrower.StartingNumber.ToString("D3"));
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(94, "td");
            builder.OpenElement(95, "span");
            builder.AddAttribute(96, "class", "bt-person");
            builder.OpenElement(97, "strong");
            builder.AddContent(98, thrower.Thrower.Surname);
            builder.AddContent(99, " ");
            builder.AddContent(100, thrower.Thrower.Name);
            builder.CloseElement();
            // The nickname is wrapped in typographic quotes and only shown when it is non-empty.
            if (!string.IsNullOrEmpty(thrower.Thrower.Nickname))
            {
                builder.OpenElement(101, "small");
                builder.AddMarkupContent(102, "„");
                builder.AddContent(103, thrower.Thrower.Nickname);
                builder.AddMarkupContent(104, "“");
                builder.CloseElement();
            }
            builder.OpenElement(105, "small");
            builder.AddAttribute(106, "class", "d-md-none");
            builder.AddContent(107, L["Filled"].Value);
            builder.AddContent(108, ": ");
            builder.AddContent(109, filled);
            builder.AddContent(110, " / ");
            builder.AddContent(111, disciplines.Count);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(113, "td");
            builder.AddAttribute(114, "class", "d-none d-md-table-cell");
            builder.OpenElement(115, "span");
            // All filled gives the ok style and none filled gives no extra class, leaving just
            // "bt-badge ". Anything in between is red: with 3 disciplines and 2 scored, the badge
            // reads "2 / 3" in red.
            builder.AddAttribute(116, "class", "bt-badge " + (filled == disciplines.Count ? "bt-badge--ok" : filled == 0 ? null : "bt-badge--red"));
            builder.AddContent(117, filled);
            builder.AddContent(118, " / ");
            builder.AddContent(119, disciplines.Count);
            builder.CloseElement();
            builder.CloseElement();

            foreach (var discipline in disciplines)
            {
                var points = GetPoints(thrower.Id, discipline.Id);
                builder.OpenElement(120, "td");
                builder.AddAttribute(121, "class", "d-none d-xl-table-cell text-end num");
                // A missing entry and a stored null both show as a dash, while zero is a value and
                // is shown as points.
                if (points.HasValue)
                {
                    builder.AddContent(122, PointsFormat.Show(points));
                }
                else
                {
                    builder.AddMarkupContent(123, "<span class=\"text-steel\">—</span>");
                }
                builder.CloseElement();
            }

            builder.OpenElement(124, "td");
            builder.AddAttribute(125, "class", "bt-actions-col");
            builder.OpenElement(126, "div");
            builder.AddAttribute(127, "class", "bt-row-actions");
            builder.OpenElement(128, "button");
            builder.AddAttribute(129, "class", "btn btn-primary btn-sm");
            // The foreach variable is a new one on each pass, so each row's buttons open that
            // row's thrower.
            builder.AddAttribute(130, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => EditScores(thrower)));
            builder.OpenComponent<Icon>(131);
            builder.AddComponentParameter(132, "Name", "edit");
            builder.CloseComponent();
            builder.AddContent(133, " ");
            builder.AddContent(134, L["Scores"].Value);
            builder.CloseElement();
            builder.OpenElement(136, "button");
            builder.AddAttribute(137, "class", "btn btn-secondary btn-sm");
            builder.AddAttribute(138, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => EditBullseyes(thrower)));
            builder.AddAttribute(139, "title", L["Bullseyes"].Value);
            builder.OpenComponent<Icon>(140);
            builder.AddComponentParameter(141, "Name", "target");
            builder.CloseComponent();
            builder.AddContent(142, " ");
            builder.OpenElement(143, "span");
            builder.AddAttribute(144, "class", "d-none d-md-inline");
            builder.AddContent(145, L["Bullseyes"].Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        // Enumerates FilteredThrowers again, so the filter and sort run a second time. The message
        // appears under the table, whose header stays visible.
        if (!FilteredThrowers.Any())
        {
            builder.OpenComponent<EmptyState>(146);
            builder.AddComponentParameter(147, "IconName", "search");
            builder.AddComponentParameter(148, "Title", L["No thrower matches the search."].Value);
            builder.CloseComponent();
        }
    }

    /// <summary>
    /// Name order compares surname first, then given name, and descending reverses both keys.
    /// Start-number order is numeric, so 100 comes after 99. Any value other than Name, including
    /// one parsed from a numeric cookie string, sorts by start number.
    /// </summary>
    private IEnumerable<CompetitionThrower> ApplySort(IEnumerable<CompetitionThrower> source) =>
        CurrentSortOption == SortOption.Name
            ? (SortAscending
                ? source.OrderBy(t => t.Thrower.Surname).ThenBy(t => t.Thrower.Name)
                : source.OrderByDescending(t => t.Thrower.Surname).ThenByDescending(t => t.Thrower.Name))
            : (SortAscending
                ? source.OrderBy(t => t.StartingNumber)
                : source.OrderByDescending(t => t.StartingNumber));

    /// <summary>
    /// Scores are fetched one thrower at a time after the two lists, so the number of service calls
    /// grows with the number of throwers.
    /// </summary>
    protected override async Task LoadAsync()
    {
        throwers = await CompetitionThrowerService.GetAllAsync(SelectedCompetitionId);
        disciplines = await DisciplineService.GetAllDisciplinesAsync(SelectedCompetitionId);
        // Filled into a new dictionary and swapped in at the end, so renders during the awaits
        // still see the previous complete map.
        var scores = new Dictionary<int, Dictionary<int, double?>>();
        foreach (var thrower in throwers)
        {
            scores[thrower.Id] = await ResultService.GetScoresAsync(thrower.Id);
        }
        allScores = scores;
    }

    /// <summary>
    /// JS interop is run here because it is unavailable before the component has rendered once.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            await LoadSortPreferenceAsync();
            // Set even when the read failed or found no cookie, so later clicks can still save.
            sortPreferenceLoaded = true;
            // Re-renders so a sort loaded from the cookie is applied to the table that was first
            // drawn with the defaults.
            StateHasChanged();
        }
    }

    /// <summary>
    /// Returns null when the thrower has no score row, when the row has no entry for the
    /// discipline, or when the entry itself is null.
    /// </summary>
    private double? GetPoints(int throwerId, int disciplineId)
    {
        return allScores.TryGetValue(throwerId, out var row) && row.TryGetValue(disciplineId, out var v) ? v : null;
    }

    /// <summary>
    /// Counts disciplines with a non-null value, so score entries for Ids not in the current
    /// discipline list are ignored.
    /// </summary>
    private int FilledCount(int throwerId) => disciplines?.Count(d => GetPoints(throwerId, d.Id).HasValue) ?? 0;

    /// <summary>
    /// Clicks before the modal reference is captured do nothing rather than throw.
    /// </summary>
    private Task EditScores(CompetitionThrower thrower) => scoreEditModal?.Open(thrower.Id) ?? Task.CompletedTask;

    private Task EditBullseyes(CompetitionThrower thrower) => bullseyeEditModal?.Open(thrower.Id) ?? Task.CompletedTask;

    /// <summary>
    /// Writes the edited scores first and then reloads, so the row and the completion counts
    /// reflect what was saved.
    /// </summary>
    private async Task SaveScores(ScoreEditModal.ThrowerScores throwerScores)
    {
        await ResultService.UpdateScoresAsync(throwerScores.ThrowerId, throwerScores.Scores);
        await ReloadAsync();
    }

    /// <summary>
    /// Clicking the active column flips the direction, and clicking another column switches to it
    /// ascending. For example, Name ascending becomes Name descending, and then "#" gives start
    /// number ascending.
    /// </summary>
    private async Task SortByColumnAsync(SortOption option)
    {
        if (CurrentSortOption == option)
        {
            SortAscending = !SortAscending;
        }
        else
        {
            CurrentSortOption = option;
            SortAscending = true;
        }

        await SaveSortPreferenceAsync();
    }

    private async Task LoadSortPreferenceAsync()
    {
        // A JSException from either call is swallowed, so the defaults stay in effect when the
        // script function is missing or fails.
        try
        {
            var cookieValue = await JSRuntime.InvokeAsync<string?>("scoresList.getSortPreference", SortPreferenceCookieName);
            if (!string.IsNullOrEmpty(cookieValue))
            {
                var parts = cookieValue.Split('|');
                // The cookie holds "Option|direction", for example "Name|desc". Enum.TryParse is
                // case-sensitive here, so "name" is rejected and leaves the current sort
                // unchanged.
                if (parts.Length >= 1 && Enum.TryParse<SortOption>(parts[0], out var sortOption))
                {
                    CurrentSortOption = sortOption;
                    if (parts.Length >= 2)
                    {
                        // Only "desc", in any case, gives descending and any other text gives
                        // ascending. Without a second part, the direction keeps its current value.
                        SortAscending = !string.Equals(parts[1], "desc", StringComparison.OrdinalIgnoreCase);
                    }
                }
            }
        }
        catch (JSException)
        {
        }
    }

    private async Task SaveSortPreferenceAsync()
    {
        // Without this guard a click before the first cookie read would store the default state.
        if (!sortPreferenceLoaded)
        {
            return;
        }

        try
        {
            // Produces the same format LoadSortPreferenceAsync parses, for example
            // "StartNumber|asc".
            var value = $"{CurrentSortOption}|{(SortAscending ? "asc" : "desc")}";
            // The cookie name, the value and the number 365 are passed unchanged to the page
            // script, and a failure here leaves the in-memory sort as it is.
            await JSRuntime.InvokeVoidAsync("scoresList.setSortPreference", SortPreferenceCookieName, value, 365);
        }
        catch (JSException)
        {
        }
    }
}
