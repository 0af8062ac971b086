/*
 * Renders a localized "Loading..." notice as a polite live status region, so screen readers
 * announce it without interrupting.
 */
using Microsoft.Extensions.Localization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace CompetitionManager.Components.Shared;

/// <summary>Lightweight loading indicator.</summary>
public class Loading : ComponentBase
{
    [Inject] private IStringLocalizer<SharedResource> L { get; set; } = default!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "bt-loading");
        builder.AddAttribute(2, "role", "status");
        builder.AddAttribute(3, "aria-live", "polite");
        builder.AddContent(4, L["Loading..."].Value);
        builder.CloseElement();
    }
}
