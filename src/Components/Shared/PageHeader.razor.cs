/*
 * Renders the heading block of a content page. A text column holds an optional tag, an h1 with the
 * title and an optional coloured accent, and an optional description paragraph; an optional
 * actions area sits beside it inside the same header. Tag and Accent are skipped when null or
 * empty, while Description and Actions are skipped only when null. All text arrives from the
 * caller as is.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace CompetitionManager.Components.Shared;

/// <summary>
/// The eyebrow + heading block at the top of every content page. Callers supply
/// the title (and optional accent / tag) already localized, so this component
/// stays free of page-specific wording.
/// </summary>
public class PageHeader : ComponentBase
{
    /// <summary>
    /// The heading text.
    /// </summary>
    [Parameter, EditorRequired] public string Title { get; set; } = "";

    /// <summary>
    /// Red-coloured tail appended after <see cref="Title"/> (e.g. "competitions").
    /// Leave empty for a plain heading.
    /// </summary>
    [Parameter] public string? Accent { get; set; }

    /// <summary>
    /// Optional small uppercase label rendered above the heading (e.g. "My competitions").
    /// </summary>
    [Parameter] public string? Tag { get; set; }

    /// <summary>
    /// Content rendered below the heading (the standard paragraph). Omit for none.
    /// </summary>
    [Parameter] public RenderFragment? Description { get; set; }

    /// <summary>
    /// Optional action buttons rendered beside the heading block.
    /// </summary>
    [Parameter] public RenderFragment? Actions { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "header");
        builder.AddAttribute(1, "class", "bt-page-header");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "bt-page-header-text");
        // An empty Tag string is treated like null, so no empty span is emitted.
        if (!string.IsNullOrEmpty(Tag))
        {
            builder.OpenElement(4, "span");
            builder.AddAttribute(5, "class", "bt-tag");
            builder.AddContent(6, Tag);
            builder.CloseElement();
        }

        builder.OpenElement(7, "h1");
        builder.AddContent(8, Title);
        // The accent span follows Title inside the same h1 with no separator added. Title
        // "Upcoming" and Accent "competitions" produce adjacent text, so any space must come from
        // the strings or from CSS.
        if (!string.IsNullOrEmpty(Accent))
        {
            builder.OpenElement(9, "span");
            builder.AddAttribute(10, "class", "text-red");
            builder.AddContent(11, Accent);
            builder.CloseElement();
        }

        builder.CloseElement();
        if (Description != null)
        {
            // The Description fragment is wrapped in a p element, so it is rendered inside a
            // paragraph.
            builder.OpenElement(12, "p");
            builder.AddContent(13, Description);
            builder.CloseElement();
        }

        // Closing the text column here makes the actions a sibling of it, directly inside the
        // header, rather than part of the text column.
        builder.CloseElement();
        if (Actions != null)
        {
            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "bt-actions");
            builder.AddContent(16, Actions);
            builder.CloseElement();
        }

        builder.CloseElement();
    }
}
