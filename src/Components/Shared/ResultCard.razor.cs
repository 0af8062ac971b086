/*
 * Renders one result board as an article: a header with the title (prefixed by a trophy icon on
 * overall boards) and an optional subtitle, then either a localized empty notice or an ordered
 * list built from Results. Each row shows a rank, the thrower name and a value column whose
 * content depends on IsTotal and on whether the row has points. When Limit is set, only the first
 * rows are drawn and a "+ N" line counts the hidden ones. The card does not sort, so rows appear
 * in the order the caller passes them.
 */
using CompetitionManager.Data;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;

namespace CompetitionManager.Components.Shared;

public class ResultCard : ComponentBase
{
    [Parameter, EditorRequired] public string Title { get; set; } = "";
    [Parameter] public string? Subtitle { get; set; }
    [Parameter] public bool IsTotal { get; set; } = false;
    [Parameter, EditorRequired] public List<ResultDto> Results { get; set; } = new();

    /// <summary>
    /// Maximum number of rows shown; <c>null</c> (default) shows all results. When a card is
    /// limited and there are more results than shown, a small "+ N" hint is displayed.
    /// </summary>
    [Parameter] public int? Limit { get; set; } = null;

    [Inject] private IStringLocalizer<SharedResource> L { get; set; } = null!;

    /// <summary>
    /// Sequence numbers are fixed per source position, including those inside the loop and the
    /// branches, so the renderer's diff can match frames between renders.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "article");
        builder.AddAttribute(1, "class", "bt-board-card");
        builder.AddAttribute(2, "data-testid", "result-card");

        builder.OpenElement(3, "header");
        builder.AddAttribute(4, "class", "bt-board-head");
        builder.OpenElement(5, "h3");
        if (IsTotal)
        {
            builder.OpenComponent<Icon>(6);
            builder.AddComponentParameter(7, "Name", "trophy");
            builder.AddComponentParameter(8, "Class", "bt-icon--sm");
            builder.CloseComponent();
        }
        builder.AddContent(9, Title);
        builder.CloseElement();
        if (!string.IsNullOrEmpty(Subtitle))
        {
            builder.OpenElement(10, "small");
            builder.AddContent(11, Subtitle);
            builder.CloseElement();
        }
        builder.CloseElement();

        // An empty list renders only the notice, so neither the list nor the "+ N" line appears,
        // even when Limit is set.
        if (Results.Count == 0)
        {
            builder.OpenElement(12, "p");
            builder.AddAttribute(13, "class", "bt-board-empty");
            builder.AddContent(14, L["No results."].Value);
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(15, "ol");
            builder.AddAttribute(16, "class", "bt-board-list");

            // Take keeps the incoming order, so with 12 results and Limit 5 the first five rows
            // are drawn.
            IEnumerable<ResultDto> shown = Limit is int limit ? Results.Take(limit) : Results;
            foreach (var result in shown)
            {
                builder.OpenElement(17, "li");
                // RankClass is appended to the row class exactly as given, so per-row styling
                // comes entirely from that value.
                builder.AddAttribute(18, "class", "bt-board-row " + result.RankClass);

                builder.OpenElement(19, "span");
                builder.AddAttribute(20, "class", "bt-board-rank");
                // A row without points shows a dash instead of its position; the cast to object
                // lets both branches go through one AddContent call.
                builder.AddContent(21, result.Points.HasValue ? (object)result.Position : "–");
                builder.CloseElement();
                builder.AddMarkupContent(22, "\r\n                    ");

                builder.OpenElement(23, "span");
                builder.AddAttribute(24, "class", "bt-board-name");
                builder.AddAttribute(25, "title", result.ThrowerName);
                builder.AddContent(26, result.ThrowerName);
                builder.CloseElement();
                builder.AddMarkupContent(27, "\r\n                    ");

                builder.OpenElement(28, "span");
                builder.AddAttribute(29, "class", "bt-board-value");
                // Overall boards show only the formatted points, also for rows without points;
                // discipline boards add bullseyes and award points.
                if (IsTotal)
                {
                    builder.AddContent(30, PointsFormat.Show(result.Points));
                }
                else if (result.Points.HasValue)
                {
                    builder.AddContent(31, PointsFormat.Show(result.Points));
                    // The bullseye count follows a middle dot, giving points · bullseyes (award),
                    // the layout the legend's value hint describes.
                    if (result.BullseyeCount.HasValue)
                    {
                        builder.OpenElement(32, "small");
                        builder.AddMarkupContent(33, "·");
                        builder.AddContent(34, result.BullseyeCount);
                        builder.CloseElement();
                    }
                    builder.OpenElement(35, "small");
                    builder.AddAttribute(36, "class", "bt-board-award");
                    builder.AddContent(37, "(");
                    builder.AddContent(38, result.PointsAward);
                    builder.AddContent(39, ")");
                    builder.CloseElement();
                }
                else
                {
                    // Without points, a discipline board still shows the award points in
                    // parentheses.
                    builder.OpenElement(40, "small");
                    builder.AddAttribute(41, "class", "bt-board-award");
                    builder.AddContent(42, "(");
                    builder.AddContent(43, result.PointsAward);
                    builder.AddContent(44, ")");
                    builder.CloseElement();
                }
                builder.CloseElement();

                builder.CloseElement();
            }
            builder.CloseElement();

            // For example, 12 results with Limit 5 give five rows and "+ 7"; with Limit equal to
            // or above the count, no line is added.
            if (Limit is int max && Results.Count > max)
            {
                builder.OpenElement(45, "p");
                builder.AddAttribute(46, "class", "bt-board-more");
                builder.AddContent(47, "+ ");
                builder.AddContent(48, Results.Count - max);
                builder.CloseElement();
            }
        }

        builder.CloseElement();
    }
}
