/*
 * Renders the colour key for result boards as a labelled list of five localized entries, each
 * preceded by an empty i element whose class rank-1, rank-2, rank-3, rank-tie or rank-missing
 * draws its swatch. An optional last entry explains how board values read.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;

namespace CompetitionManager.Components.Shared;

public class ResultsLegend : ComponentBase
{
    [Inject] private IStringLocalizer<SharedResource> L { get; set; } = null!;

    [Parameter] public bool ShowValueHint { get; set; } = true;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "ul");
        builder.AddAttribute(1, "class", "bt-legend");
        builder.AddAttribute(2, "aria-label", L["Legend"].Value);

        builder.OpenElement(3, "li");
        // The swatch is raw markup with no text, so its look comes entirely from the CSS class.
        builder.AddMarkupContent(4, "<i class=\"rank-1\"></i> ");
        builder.AddContent(5, L["1st place"].Value);
        builder.CloseElement();
        builder.AddMarkupContent(6, "\r\n    ");

        builder.OpenElement(7, "li");
        builder.AddMarkupContent(8, "<i class=\"rank-2\"></i> ");
        builder.AddContent(9, L["2nd place"].Value);
        builder.CloseElement();
        builder.AddMarkupContent(10, "\r\n    ");

        builder.OpenElement(11, "li");
        builder.AddMarkupContent(12, "<i class=\"rank-3\"></i> ");
        builder.AddContent(13, L["3rd place"].Value);
        builder.CloseElement();
        builder.AddMarkupContent(14, "\r\n    ");

        builder.OpenElement(15, "li");
        builder.AddMarkupContent(16, "<i class=\"rank-tie\"></i> ");
        builder.AddContent(17, L["Tie for a medal – shoot-off needed"].Value);
        builder.CloseElement();
        builder.AddMarkupContent(18, "\r\n    ");

        builder.OpenElement(19, "li");
        builder.AddMarkupContent(20, "<i class=\"rank-missing\"></i> ");
        builder.AddContent(21, L["No result yet"].Value);
        builder.CloseElement();

        // ShowValueHint defaults to true; the hint matches the points · bullseyes (award) layout
        // of discipline boards, and ms-lg-auto pushes it to the end of the row on large screens.
        if (ShowValueHint)
        {
            builder.OpenElement(22, "li");
            builder.AddAttribute(23, "class", "ms-lg-auto");
            builder.AddContent(24, L["Points · bullseyes (award points)"].Value);
            builder.CloseElement();
        }

        builder.CloseElement();
    }
}
