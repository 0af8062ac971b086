/*
 * Wraps child content in two nested divs and hands the outer one to the pinchZoomContainer script,
 * which receives zoom limits and the wheel-zoom setting. The element reference is captured during
 * render, and the script is initialised once after the first render, when that reference is valid.
 * The limits are sent only once, so later changes to them are not passed to the script. On
 * disposal, the script is told to release the element only if initialisation finished.
 */
using System;
using System.Collections.Generic;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;

namespace CompetitionManager.Components.Shared;

public class PinchZoomContainer : ComponentBase, IAsyncDisposable
{
    private ElementReference _root;
    private bool _isInitialized;

    [Inject]
    private IJSRuntime JSRuntime { get; set; } = default!;

    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    [Parameter]
    public string? Class { get; set; }

    [Parameter]
    public string? ContentClass { get; set; }

    [Parameter(CaptureUnmatchedValues = true)]
    public Dictionary<string, object>? AdditionalAttributes { get; set; }

    [Parameter]
    public double MinScale { get; set; } = 1.0;

    [Parameter]
    public double MaxScale { get; set; } = 8.0;

    [Parameter]
    public double InitialScale { get; set; } = 1.0;

    [Parameter]
    public bool EnableWheelZoom { get; set; } = true;

    private string ContainerClass => string.IsNullOrWhiteSpace(Class)
        ? "pinch-zoom-container"
        : $"pinch-zoom-container {Class}";

    private string ContentClassName => string.IsNullOrWhiteSpace(ContentClass)
        ? "pinch-zoom-container__content"
        : $"pinch-zoom-container__content {ContentClass}";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", ContainerClass);
        builder.AddMultipleAttributes(2, AdditionalAttributes);
        builder.AddElementReferenceCapture(3, reference => _root = reference);
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", ContentClassName);
        // Added without a value, so it renders as a bare marker attribute on the inner div
        // whatever ContentClass holds.
        builder.AddAttribute(6, "data-pinch-zoom-content");
        builder.AddContent(7, ChildContent);
        builder.CloseElement();
        builder.CloseElement();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (!firstRender)
        {
            return;
        }

        // Clamps the limits before sending them. Example: MinScale 0, MaxScale 0.05 and
        // InitialScale 3 give min 0.1, max 0.1 (raised to min) and initial 0.1.
        var min = Math.Max(0.1, MinScale);
        var max = Math.Max(min, MaxScale);
        var initial = Math.Clamp(InitialScale, min, max);

        var options = new
        {
            minScale = min,
            maxScale = max,
            initialScale = initial,
            enableWheel = EnableWheelZoom
        };

        await JSRuntime.InvokeVoidAsync("pinchZoomContainer.init", _root, options);
        // Set only after the init call returns, so a failed init leaves DisposeAsync with nothing
        // to undo.
        _isInitialized = true;
    }

    public async ValueTask DisposeAsync()
    {
        if (!_isInitialized)
        {
            return;
        }

        try
        {
            // When the browser connection is already gone, the call throws
            // JSDisconnectedException, which is swallowed so disposal still completes.
            await JSRuntime.InvokeVoidAsync("pinchZoomContainer.dispose", _root);
        }
        catch (JSDisconnectedException)
        {
        }
    }
}
