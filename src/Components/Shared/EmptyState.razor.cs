/*
 * Renders a status panel with an icon and an optional heading and body, for lists that have
 * nothing to show yet.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace CompetitionManager.Components.Shared;

/// <summary>
/// An empty state — a dashed beveled-corner panel with an icon, for
/// "nothing here yet" moments.
/// </summary>
public class EmptyState : ComponentBase
{
    /// <summary>
    /// The heading — placement decides whether you pass Title, ChildContent,
    /// or both.
    /// </summary>
    [Parameter] public string? Title { get; set; }
    [Parameter] public RenderFragment? ChildContent { get; set; }
    [Parameter] public string IconName { get; set; } = "target";

    /// <summary>
    /// The icon is always drawn and defaults to target. A null or empty Title omits the h3, and a
    /// null ChildContent omits the wrapping div, so passing neither leaves only the icon.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "bt-empty bt-cut");
        builder.AddAttribute(2, "role", "status");
        builder.OpenComponent<Icon>(3);
        builder.AddAttribute(4, "Name", IconName);
        builder.CloseComponent();

        if (!string.IsNullOrEmpty(Title))
        {
            builder.OpenElement(5, "h3");
            builder.AddContent(6, Title);
            builder.CloseElement();
        }

        if (ChildContent != null)
        {
            builder.OpenElement(7, "div");
            builder.AddContent(8, ChildContent);
            builder.CloseElement();
        }

        builder.CloseElement();
    }
}
