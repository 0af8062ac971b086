/*
 * Renders the result views as a navigation bar of links and marks the link whose path matches the
 * current address as active. The base-relative path is read once on initialization and refreshed
 * on every LocationChanged event; the subscription is removed on disposal.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.Extensions.Localization;

namespace CompetitionManager.Components.Shared;

/// <summary>Tab navigation between the six result views.</summary>
public class ResultsTabs : ComponentBase, IDisposable
{
    [Inject] private NavigationManager Navigation { get; set; } = null!;
    [Inject] private IStringLocalizer<SharedResource> L { get; set; } = null!;

    private string current = "";

    /// <summary>
    /// Each entry holds a relative href, a localization key used as the label, and an icon name.
    /// </summary>
    private static readonly (string href, string label, string icon)[] Tabs =
    {
        ("resultsstatic", "Overview", "grid"),
        ("resultsone", "By discipline", "target"),
        ("resultsthrower", "By thrower", "user"),
        ("resultsselector", "Selection", "filter"),
        ("resultsbycountry", "By country", "flag"),
        ("medals-by-nation", "Medals", "medal"),
    };

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "nav");
        builder.AddAttribute(1, "class", "bt-tabs bt-results-tabs bt-no-print");
        builder.AddAttribute(2, "aria-label", L["Result views"].Value);
        foreach (var tab in Tabs)
        {
            builder.OpenElement(3, "a");
            builder.AddAttribute(4, "href", tab.href);
            // A null value makes the renderer omit the attribute, so inactive tabs carry neither
            // the class nor aria-current.
            builder.AddAttribute(5, "class", IsActive(tab.href) ? "active" : null);
            builder.AddAttribute(6, "aria-current", IsActive(tab.href) ? "page" : null);
            builder.OpenComponent<Icon>(7);
            builder.AddComponentParameter(8, "Name", tab.icon);
            builder.CloseComponent();
            builder.AddContent(9, " ");
            builder.AddContent(10, L[tab.label].Value);
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    protected override void OnInitialized()
    {
        current = Navigation.ToBaseRelativePath(Navigation.Uri);
        Navigation.LocationChanged += OnLocationChanged;
    }

    private void OnLocationChanged(object? sender, LocationChangedEventArgs e)
    {
        current = Navigation.ToBaseRelativePath(e.Location);
        // InvokeAsync moves the rerender onto the component's dispatcher, because the event is
        // raised by the navigation manager and not by this component.
        InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Query and fragment are cut off before a case-insensitive compare, so "ResultsOne?id=3#top"
    /// marks the resultsone tab active.
    /// </summary>
    private bool IsActive(string href) =>
        current.Split('?', '#')[0].Equals(href, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Without unsubscribing, the navigation manager would keep calling into a disposed component.
    /// </summary>
    public void Dispose() => Navigation.LocationChanged -= OnLocationChanged;
}
