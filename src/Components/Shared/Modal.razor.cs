/*
 * Renders nothing while IsOpen is false. When open, it renders a backdrop plus a labelled dialog
 * panel with a header, a close button and free-form body content. Every close gesture only raises
 * OnClose, so the parent must set IsOpen back to false. On each transition from closed to open,
 * focus is moved into the dialog after rendering through the JavaScript function bt.focusFirst.
 */
using Microsoft.Extensions.Localization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace CompetitionManager.Components.Shared;

/// <summary>
/// Reusable dialog shell: backdrop, header with close button, free-form body.
/// Closes on backdrop click and Escape.
/// </summary>
public class Modal : ComponentBase
{
    [Inject] private IStringLocalizer<SharedResource> L { get; set; } = default!;
    [Inject] private IJSRuntime JS { get; set; } = default!;

    /// <summary>
    /// The "N" format gives 32 hex digits without hyphens, making each instance's heading id
    /// unique, so aria-labelledby points at this dialog even when several modals share a page.
    /// </summary>
    private readonly string titleId = $"modal-title-{Guid.NewGuid():N}";
    /// <summary>
    /// Captured at render (sequence 12) and handed to JavaScript for focusing.
    /// </summary>
    private ElementReference dialog;

    /// <summary>
    /// wasOpen holds the previous IsOpen value, so focusPending is set only on a false-to-true
    /// change and not on every parameter update while the dialog stays open.
    /// </summary>
    private bool focusPending;
    private bool wasOpen;

    /// <summary>Whether the dialog is rendered.</summary>
    [Parameter] public bool IsOpen { get; set; }

    /// <summary>Header title.</summary>
    [Parameter] public string Title { get; set; } = "";

    /// <summary>Optional small eyebrow label above the title (e.g. a tag).</summary>
    [Parameter] public string? Eyebrow { get; set; }

    /// <summary>Optional panel width modifier, e.g. "sm" or "lg"; default is medium.</summary>
    [Parameter] public string Size { get; set; } = "";

    /// <summary>Raised when the user closes the dialog (X, backdrop click or Escape).</summary>
    [Parameter] public EventCallback OnClose { get; set; }

    /// <summary>Modal body markup.</summary>
    [Parameter] public RenderFragment? ChildContent { get; set; }

    /// <summary>
    /// Size "lg" gives "bt-modal--lg"; an empty Size gives "", leaving the class "bt-modal ".
    /// </summary>
    private string SizeClass => !string.IsNullOrEmpty(Size) ? $"bt-modal--{Size}" : "";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (!IsOpen)
        {
            return;
        }

        // The backdrop is closed before the panel opens, making them siblings, so clicks inside
        // the panel never bubble to the backdrop's close handler.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "bt-modal-backdrop");
        builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RequestClose));
        builder.CloseElement();
        builder.AddMarkupContent(3, "\r\n    ");
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "bt-modal " + SizeClass);
        builder.AddAttribute(6, "role", "dialog");
        builder.AddAttribute(7, "aria-modal", "true");
        builder.AddAttribute(8, "aria-labelledby", titleId);
        // tabindex -1 lets script focus the panel without adding it to the tab order; the keydown
        // handler then sees Escape pressed anywhere inside the panel.
        builder.AddAttribute(9, "tabindex", "-1");
        builder.AddAttribute(10, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnKeyDown));
        builder.AddAttribute(11, "data-testid", "modal");
        builder.AddElementReferenceCapture(12, value => dialog = value);

        builder.OpenElement(13, "div");
        builder.AddAttribute(14, "class", "bt-modal-header");
        builder.OpenElement(15, "h2");
        builder.AddAttribute(16, "class", "bt-modal-title");
        builder.AddAttribute(17, "id", titleId);
        if (!string.IsNullOrEmpty(Eyebrow))
        {
            builder.OpenElement(18, "small");
            builder.AddContent(19, Eyebrow);
            builder.CloseElement();
        }

        builder.AddContent(20, Title);
        builder.CloseElement();
        builder.AddMarkupContent(21, "\r\n            ");
        builder.OpenElement(22, "button");
        builder.AddAttribute(23, "type", "button");
        builder.AddAttribute(24, "class", "bt-close");
        builder.AddAttribute(25, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RequestClose));
        builder.AddAttribute(26, "aria-label", L["Close"].Value);
        builder.AddAttribute(27, "title", L["Close"].Value);
        builder.OpenComponent<Icon>(28);
        builder.AddComponentParameter(29, "Name", "close");
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(30, "\r\n        ");
        builder.AddContent(31, ChildContent);
        builder.CloseElement();
    }

    /// <summary>
    /// Trace: IsOpen goes false to true, so focusPending is set; the next render focuses once;
    /// later updates with IsOpen still true leave it unset.
    /// </summary>
    protected override void OnParametersSet()
    {
        if (IsOpen && !wasOpen)
        {
            focusPending = true;
        }

        wasOpen = IsOpen;
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // IsOpen is checked again because the parent may have closed the dialog before this render
        // completed.
        if (focusPending && IsOpen)
        {
            focusPending = false;
            try
            {
                await JS.InvokeVoidAsync("bt.focusFirst", dialog);
            }
            catch (JSException)
            {
                // Focusing is best-effort.
            }
            catch (JSDisconnectedException)
            {
                // Circuit gone — nothing to focus.
            }
        }
    }

    /// <summary>
    /// Only notifies the parent; IsOpen itself is not changed here.
    /// </summary>
    private Task RequestClose() => OnClose.InvokeAsync();

    private Task OnKeyDown(KeyboardEventArgs e) =>
        e.Key == "Escape" ? RequestClose() : Task.CompletedTask;
}
