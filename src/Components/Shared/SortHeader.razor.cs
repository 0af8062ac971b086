/*
 * Renders a table header as a button that forwards clicks to OnClick. When Active, it reports the
 * direction through aria-sort and shows an up or down sort icon chosen by Ascending.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace CompetitionManager.Components.Shared;

public class SortHeader : ComponentBase
{
    [Parameter] public bool Active { get; set; }
    [Parameter] public bool Ascending { get; set; } = true;
    [Parameter] public EventCallback OnClick { get; set; }
    [Parameter] public string Text { get; set; } = "";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "button");
        builder.AddAttribute(1, "type", "button");
        builder.AddAttribute(2, "class", "bt-th-sort");
        builder.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClick));
        // Inactive headers get null, so the renderer drops aria-sort and Ascending has no effect.
        builder.AddAttribute(4, "aria-sort", Active ? (Ascending ? "ascending" : "descending") : null);
        builder.AddContent(5, Text);
        if (Active)
        {
            builder.OpenComponent<Icon>(6);
            builder.AddComponentParameter(7, "Name", Ascending ? "sort-asc" : "sort-desc");
            builder.CloseComponent();
        }
        builder.CloseElement();
    }
}
