/*
 * Builds the error page as a hand-written render tree. OnInitialized captures a request ID once,
 * and BuildRenderTree then emits a page title, a header and an EmptyState panel. The panel shows
 * that ID when one exists, followed by a home link. Visible text is looked up through the injected
 * localizer L on each render.
 */
using System.Diagnostics;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Http;
using CompetitionManager.Components.Shared;
using Microsoft.Extensions.Localization;

namespace CompetitionManager.Components.Pages;

[Route("/Error")]
public class Error : ComponentBase
{
    [CascadingParameter]
    private HttpContext? HttpContext { get; set; }

    private string? RequestId { get; set; }
    /// <summary>
    /// False for both null and empty, so the ID paragraph is skipped when neither source below
    /// yields a value.
    /// </summary>
    private bool ShowRequestId => !string.IsNullOrEmpty(RequestId);

    /// <summary>
    /// Prefers the current Activity's ID and falls back to the cascaded HttpContext's
    /// TraceIdentifier, which is only present during static server rendering.
    /// </summary>
    protected override void OnInitialized() =>
        RequestId = Activity.Current?.Id ?? HttpContext?.TraceIdentifier;
    [Inject] private IStringLocalizer<SharedResource> L { get; set; } = default!;

    /// <summary>
    /// Sequence numbers 0–27 are fixed literals that the renderer uses for diffing, so they must
    /// stay unique and unchanged between renders.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title =>
        {
            title.AddContent(2, L["Error"].Value);
            // Markup content is inserted unescaped, unlike AddContent text.
            title.AddMarkupContent(3, " · Sample Club");
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(4, "\r\n\r\n");

        builder.OpenComponent<PageHeader>(5);
        builder.AddComponentParameter(6, "Title", L["Error"].Value);
        builder.AddComponentParameter(7, "Accent", "!");
        builder.CloseComponent();
        builder.AddMarkupContent(8, "\r\n\r\n");

        builder.OpenComponent<EmptyState>(9);
        builder.AddComponentParameter(10, "IconName", "alert");
        builder.AddComponentParameter(11, "Title", L["An error occurred while processing your request."].Value);
        builder.AddAttribute(12, "ChildContent", (RenderFragment)(content =>
        {
            // The numbers 13–20 inside this branch keep their values whether or not the branch
            // runs, so diffing stays stable.
            if (ShowRequestId)
            {
                content.OpenElement(13, "p");
                content.AddAttribute(14, "class", "mb-2");
                content.OpenElement(15, "strong");
                content.AddContent(16, L["Request ID"].Value);
                content.AddContent(17, ":");
                content.CloseElement();
                content.AddContent(18, " ");
                content.OpenElement(19, "code");
                content.AddContent(20, RequestId);
                content.CloseElement();
                content.CloseElement();
            }

            content.OpenElement(21, "a");
            content.AddAttribute(22, "href");
            content.AddAttribute(23, "class", "btn btn-primary mt-2");
            content.OpenComponent<Icon>(24);
            content.AddComponentParameter(25, "Name", "home");
            content.CloseComponent();
            content.AddContent(26, " ");
            content.AddContent(27, L["Back to home"].Value);
            content.CloseElement();
        }));
        builder.CloseComponent();
    }
}
