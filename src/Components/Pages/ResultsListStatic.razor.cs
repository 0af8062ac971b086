/*
 * Loads the selected competition's name and result board in LoadAsync, then builds the page by
 * hand in BuildRenderTree. The page has a title and a header whose LiveUpdates control gets
 * ReloadAsync as its OnChanged callback. It shows a loading or empty state when the board is
 * missing or has no disciplines or categories. Otherwise it renders one section per gender group
 * of each category, plus one section for the category's joint disciplines when any exist. Section
 * reads the shared expanded set to decide whether cards are cut to TopCount; Toggle flips a
 * section's entry, and ExportAsPDF adds it and rerenders before calling the script function
 * generatePDF.
 */
using CompetitionManager.Components.Shared;
using CompetitionManager.Data;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;

using Microsoft.JSInterop;

namespace CompetitionManager.Components.Pages;

[Route("/resultsstatic")]
public class ResultsListStatic : CompetitionPageBase
{
  [Inject] private IStringLocalizer<SharedResource> L { get; set; } = null!;
  [Inject] private IJSRuntime JSRuntime { get; set; } = null!;
  [Inject] private CompetitionService CompetitionService { get; set; } = null!;
  [Inject] private ResultService ResultsService { get; set; } = null!;
  private const int TopCount = 10;
  /// <summary>
  /// Export ids of sections the user has switched to the full list; entries outlive rerenders and
  /// only matter for sections that can expand.
  /// </summary>
  private readonly HashSet<string> expanded = new();
  private ResultBoard? board;
  private string? competitionName;

  /// <summary>
  /// competitionName becomes null when no competition is found; board stays null until the board
  /// call returns, so BuildRenderTree shows Loading until then.
  /// </summary>
  protected override async Task LoadAsync()
  {
    var competition = await CompetitionService.GetCompetitionByIdAsync(SelectedCompetitionId);
    competitionName = competition?.Name;
    board = await ResultsService.GetResultBoardAsync(SelectedCompetitionId);
  }

  private RenderFragment Section(string exportId, string title, bool white, List<Card> cards) => __builder =>
  {
    // Renders nothing when every card is empty, which is also true for an empty card list.
    if (cards.All(c => c.Results.Count == 0)) return;
    // Example: cards with 12 and 5 results give canExpand true; unless the section is in expanded,
    // showingAll is false and every card gets Limit 10. If no card exceeds 10, showingAll is true,
    // no toggle button appears and Limit is null.
    var canExpand = cards.Any(c => c.Results.Count > TopCount);
    var showingAll = !canExpand || expanded.Contains(exportId);

    __builder.OpenElement(24, "section");
    __builder.AddAttribute(25, "class", "bt-panel");
    // Points at the span below, whose id uses the same exportId + "-title" value.
    __builder.AddAttribute(26, "aria-labelledby", exportId + "-title");
    __builder.AddAttribute(27, "data-testid", "result-section");

    __builder.OpenElement(28, "div");
    __builder.AddAttribute(29, "class", "bt-group-head");
    __builder.OpenElement(30, "span");
    // When white is false the class ends as "bt-tag " because null concatenates as an empty
    // string.
    __builder.AddAttribute(31, "class", "bt-tag " + (white ? "bt-tag--white" : null));
    __builder.AddAttribute(32, "id", exportId + "-title");
    __builder.AddContent(33, title);
    __builder.CloseElement();
    __builder.AddMarkupContent(34, "\r\n                ");

    __builder.OpenElement(35, "div");
    __builder.AddAttribute(36, "class", "bt-actions bt-no-print");
    if (canExpand)
    {
      __builder.OpenElement(37, "button");
      __builder.AddAttribute(38, "class", "btn btn-secondary btn-sm");
      __builder.AddAttribute(39, "aria-expanded", showingAll.ToString().ToLowerInvariant());
      __builder.AddAttribute(40, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Toggle(exportId)));
      __builder.OpenComponent<Icon>(41);
      __builder.AddComponentParameter(42, "Name", "list");
      __builder.CloseComponent();
      __builder.AddContent(43, " ");
      // The label names the action a click performs, so the full list offers "Show top 10".
      __builder.AddContent(44, showingAll ? string.Format(L["Show top {0}"], TopCount) : L["Show all"].Value);
      __builder.CloseElement();
    }
    __builder.OpenElement(45, "button");
    __builder.AddAttribute(46, "class", "btn btn-secondary btn-sm");
    __builder.AddAttribute(47, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ExportAsPDF(exportId, title)));
    __builder.OpenComponent<Icon>(48);
    __builder.AddComponentParameter(49, "Name", "pdf");
    __builder.CloseComponent();
    __builder.AddContent(50, " ");
    __builder.AddContent(51, L["Export to PDF"].Value);
    __builder.CloseElement();
    __builder.CloseElement();
    __builder.CloseElement();
    __builder.AddMarkupContent(52, "\r\n            ");

    __builder.OpenElement(53, "div");
    // This id is what generatePDF receives, so the PDF covers the export head and cards but not
    // the action buttons above. The head is aria-hidden because it repeats the visible title for
    // the printed copy.
    __builder.AddAttribute(54, "id", exportId);
    __builder.OpenElement(55, "div");
    __builder.AddAttribute(56, "class", "bt-export-head");
    __builder.AddAttribute(57, "aria-hidden", "true");
    __builder.AddMarkupContent(58, "<img src=\"img/logo-256.png\" alt width=\"48\" height=\"48\">");
    __builder.OpenElement(59, "span");
    __builder.OpenElement(60, "small");
    __builder.AddContent(61, competitionName);
    __builder.CloseElement();
    __builder.AddContent(62, title);
    __builder.CloseElement();
    __builder.CloseElement();
    __builder.AddMarkupContent(63, "\r\n                ");

    __builder.OpenElement(64, "div");
    __builder.AddAttribute(65, "class", "bt-board");
    foreach (var card in cards)
    {
      // One limit applies to every card in the section.
      int? limit = showingAll ? null : TopCount;
      __builder.OpenComponent<ResultCard>(66);
      __builder.AddComponentParameter(67, "Title", card.Title);
      __builder.AddComponentParameter(68, "Results", card.Results);
      __builder.AddComponentParameter(69, "IsTotal", card.IsTotal);
      __builder.AddComponentParameter(70, "Limit", limit);
      __builder.CloseComponent();
    }
    __builder.CloseElement();
    __builder.CloseElement();
    __builder.CloseElement();
  };
  /// <summary>
  /// Remove returns true when the id was present, which short-circuits the Add; otherwise the id is
  /// added.
  /// </summary>
  private void Toggle(string exportId) { _ = expanded.Remove(exportId) || expanded.Add(exportId); }
  private async Task ExportAsPDF(string htmlId, string title)
  {
    // A collapsed section is expanded and rerendered, then waits 100 ms so the full list can
    // render before the script reads the element; the section stays expanded afterwards. An
    // already expanded section skips the delay.
    if (expanded.Add(htmlId)) { StateHasChanged(); await Task.Delay(100); }
    // Example: title "U18 · Women" gives "<competition> - U18 - Women.pdf"; a null competitionName
    // leaves the name starting with " - ".
    await JSRuntime.InvokeVoidAsync("generatePDF", htmlId, $"{competitionName} - {title.Replace(" · ", " - ")}.pdf");
  }

  protected override void BuildRenderTree(RenderTreeBuilder __builder)
  {
    __builder.OpenComponent<PageTitle>(0);
    __builder.AddAttribute(1, "ChildContent", (RenderFragment)(pageTitle =>
    {
      pageTitle.AddContent(2, L["Results"].Value);
      pageTitle.AddMarkupContent(3, " · ");
      pageTitle.AddContent(4, competitionName);
    }));
    __builder.CloseComponent();
    __builder.AddMarkupContent(5, "\r\n\r\n");

    __builder.OpenComponent<PageHeader>(6);
    __builder.AddComponentParameter(7, "Tag", competitionName);
    __builder.AddComponentParameter(8, "Title", L["Results"].Value);
    __builder.AddAttribute(9, "Actions", (RenderFragment)(actions =>
    {
      actions.OpenComponent<LiveUpdates>(10);
      actions.AddComponentParameter(11, "OnChanged", EventCallback.Factory.Create(this, ReloadAsync));
      actions.CloseComponent();
    }));
    __builder.CloseComponent();
    __builder.AddMarkupContent(12, "\r\n\r\n");

    __builder.OpenComponent<ResultsTabs>(13);
    __builder.CloseComponent();

    // Checks run in order, so missing disciplines are reported before missing categories.
    if (board == null)
    {
      __builder.OpenComponent<Loading>(14);
      __builder.CloseComponent();
      return;
    }
    if (board.Disciplines.Count == 0)
    {
      __builder.OpenComponent<EmptyState>(15);
      __builder.AddComponentParameter(16, "IconName", "knife");
      __builder.AddComponentParameter(17, "Title", L["No disciplines yet."].Value);
      __builder.CloseComponent();
      return;
    }
    if (board.Categories.Count == 0)
    {
      __builder.OpenComponent<EmptyState>(18);
      __builder.AddComponentParameter(19, "IconName", "users");
      __builder.AddComponentParameter(20, "Title", L["No throwers registered yet."].Value);
      __builder.CloseComponent();
      return;
    }

    __builder.OpenComponent<ResultsLegend>(21);
    __builder.CloseComponent();
    foreach (var category in board.Categories)
    {
      // Gender-group sections of a category come before its joint section.
      foreach (var group in board.GenderGroups.Where(g => g.Category.Id == category.Id))
      {
        // The total-winner card comes first and is the only one marked IsTotal; each gender
        // discipline then gets a card, even with no results.
        var cards = new List<Card> { new(L["Total winner"], board.Totals(group), true) };
        cards.AddRange(board.GenderDisciplines.Select(d => new Card(d.Name, board.For(d.Id, group), false)));
        // The export id also keys the expanded set, so each section keeps its own toggle state.
        __builder.AddContent(22, Section("resultContent" + group.Key, ResultLabels.Group(L, board, group), false, cards));
      }
      if (board.CategoryDisciplines.Count > 0)
      {
        // Joint disciplines are looked up with the group ResultGroup.Whole builds for the category
        // rather than a gender group.
        var whole = ResultGroup.Whole(category);
        var cards = board.CategoryDisciplines.Select(d => new Card(d.Name, board.For(d.Id, whole), false)).ToList();
        // The white tag is set only for joint-discipline sections.
        __builder.AddContent(23, Section("resultContent" + category.Id, ResultLabels.Together(L, board, category), true, cards));
      }
    }
  }
  /// <summary>
  /// Title, result list and total flag for one ResultCard inside a section.
  /// </summary>
  private sealed record Card(string Title, List<ResultDto> Results, bool IsTotal);
}
