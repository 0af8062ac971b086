/*
 * Shows a small "Live" badge and, only when rendering interactively, subscribes to the competition
 * notifier and forwards each change event to the host page's OnChanged callback.
 */
using Microsoft.Extensions.Localization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using CompetitionManager.Notifications;

namespace CompetitionManager.Components.Shared;

/// <summary>
/// A small "Live" indicator; while the page is interactive it forwards competition
/// change notifications to the host page (which re-runs its data loading).
/// </summary>
public class LiveUpdates : ComponentBase, IDisposable
{
    [Inject] private IStringLocalizer<SharedResource> L { get; set; } = default!;
    [Inject] private CompetitionNotifier Notifier { get; set; } = default!;

    /// <summary>Invoked after a competition change is received.</summary>
    [Parameter] public EventCallback OnChanged { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "span");
        // The "is-on" class and the tooltip text both follow RendererInfo.IsInteractive.
        builder.AddAttribute(1, "class", "bt-live " + (RendererInfo.IsInteractive ? "is-on" : null));
        builder.AddAttribute(2, "title", RendererInfo.IsInteractive
            ? L["Results update automatically."].Value
            : L["Live updates are not connected."].Value);
        builder.AddMarkupContent(3, "<i aria-hidden=\"true\"></i> ");
        builder.AddContent(4, L["Live"].Value);
        builder.CloseElement();
    }

    protected override void OnInitialized()
    {
        // During static rendering nothing subscribes, so the badge there is purely visual.
        if (RendererInfo.IsInteractive)
        {
            Notifier.CompetitionChanged += HandleChangedAsync;
        }
    }

    /// <summary>
    /// InvokeAsync runs the callback on this component's dispatcher, whatever thread raises the
    /// notifier event.
    /// </summary>
    private Task HandleChangedAsync() => InvokeAsync(() => OnChanged.InvokeAsync());

    /// <summary>
    /// Detaches the handler so the notifier stops referencing this disposed component.
    /// </summary>
    public void Dispose() => Notifier.CompetitionChanged -= HandleChangedAsync;
}
