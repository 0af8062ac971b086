/*
 * Renders a single img tag for a nation's flag, or nothing at all.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace CompetitionManager.Components.Shared;

/// <summary>
/// A flag icon, identified by its two-letter country code, so a thrower's
/// Nationality can be passed straight through. The individual SVGs under
/// wwwroot/lib/flag-icons are served. An image that fails to load gets the
/// is-missing class via onerror, so a flag missing from the set can't break
/// the page. Nothing is rendered for a blank code.
/// </summary>
public class Flag : ComponentBase
{
    /// <summary>
    /// The two-letter flag code, e.g. CZ. Case-insensitive.
    /// </summary>
    [Parameter] public string? Code { get; set; }

    /// <summary>
    /// When set, the flag carries the code in its alt text and tooltip, so
    /// it reads correctly on its own (a lone icon next to a number, say);
    /// clear when a neighbouring name already spells the nation out —
    /// announcing the code as well would just be noise.
    /// </summary>
    [Parameter] public bool Labelled { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Whitespace-only codes also count as blank, so a code of " " renders no element and
        // requests no image.
        if (string.IsNullOrWhiteSpace(Code))
        {
            return;
        }

        builder.OpenElement(0, "img");
        builder.AddAttribute(1, "class", "bt-flag");
        // Lowercasing makes the lookup case-insensitive: CZ and cz both request
        // lib/flag-icons/cz.svg. The path is passed through Assets, the component's resource
        // asset mapping, before it reaches src.
        builder.AddAttribute(2, "src", Assets["lib/flag-icons/" + Code.ToLowerInvariant() + ".svg"]);
        // An empty alt marks the image as decorative for screen readers. A null title makes Blazor
        // leave the attribute out instead of rendering it empty.
        builder.AddAttribute(3, "alt", Labelled ? Code : "");
        builder.AddAttribute(4, "title", Labelled ? Code : null);
        builder.AddAttribute(5, "loading", "lazy");
        // A fixed 28 by 21 pixel box, a 4:3 ratio, reserves the space before the lazily loaded
        // image arrives.
        builder.AddAttribute(6, "width", "28");
        builder.AddAttribute(7, "height", "21");
        builder.AddAttribute(8, "onerror", "this.classList.add('is-missing')");
        builder.CloseElement();
    }
}
