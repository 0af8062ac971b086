/*
 * Shows a small modal that asks the user to confirm something and returns the answer to the caller
 * as an awaitable task. A caller holds a reference to the component and calls ShowAsync. ShowAsync
 * stores the texts, opens the modal and returns the task of a new TaskCompletionSource. The
 * confirm button completes that task with true; the cancel button or closing the modal completes
 * it with false. The render tree is built in code, and it passes a Modal component the open state
 * plus the body and footer markup.
 */
namespace CompetitionManager.Components.Shared;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;

public class ConfirmationDialog : ComponentBase
{
    [Inject] private IStringLocalizer<SharedResource> L { get; set; } = null!;
    private bool IsOpen { get; set; }
    private string Title { get; set; } = string.Empty;
    private string Message { get; set; } = string.Empty;
    private string ConfirmText { get; set; } = string.Empty;
    private string CancelText { get; set; } = string.Empty;
    private bool ShowCancelButton { get; set; }
    /// <summary>
    /// Holds the pending answer for the current ShowAsync call. It is null when no dialog is
    /// waiting for a result.
    /// </summary>
    private TaskCompletionSource<bool>? _completionSource;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Modal>(0);
        builder.AddComponentParameter(1, "IsOpen", IsOpen);
        builder.AddComponentParameter(2, "Title", Title);
        builder.AddComponentParameter(3, "Size", "sm");
        builder.AddComponentParameter(4, "OnClose", EventCallback.Factory.Create(this, Cancel));
        builder.AddAttribute(5, "ChildContent", (RenderFragment)RenderDialogContent);
        builder.CloseComponent();
    }

    private void RenderDialogContent(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "bt-modal-body");
        builder.OpenElement(2, "p");
        builder.AddAttribute(3, "data-testid", "confirm-message");
        builder.AddContent(4, Message);
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "bt-modal-footer");
        if (ShowCancelButton)
        {
            builder.OpenElement(7, "button");
            builder.AddAttribute(8, "type", "button");
            builder.AddAttribute(9, "class", "btn btn-secondary");
            builder.AddAttribute(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
            builder.AddContent(11, CancelText);
            builder.CloseElement();
        }

        builder.OpenElement(12, "button");
        builder.AddAttribute(13, "type", "button");
        builder.AddAttribute(14, "class", "btn btn-primary");
        builder.AddAttribute(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Confirm));
        builder.AddAttribute(16, "data-testid", "confirm-ok");
        builder.AddContent(17, ConfirmText);
        builder.CloseElement();
        builder.CloseElement();
    }

    public Task<bool> ShowAsync(
        string title,
        string message,
        string? confirmText = null,
        string? cancelText = null)
    {
        Title = title;
        Message = message;
        ConfirmText = string.IsNullOrWhiteSpace(confirmText)
            ? L["OK"]
            : confirmText;
        CancelText = string.IsNullOrWhiteSpace(cancelText)
            ? L["Cancel"]
            : cancelText;
        // The cancel button appears only when the caller passes a non-blank cancelText. Without
        // one, the dialog shows just the confirm button, though closing the modal through OnClose
        // still answers false.
        ShowCancelButton = !string.IsNullOrWhiteSpace(cancelText);
        // A dialog still waiting is answered false before it is replaced, so its caller goes on.
        _completionSource?.TrySetResult(false);
        // A new source is made for each call, so each call gets its own task. Its continuations
        // run after the close has cleared the field, so a caller may open the next dialog at once.
        _completionSource = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        IsOpen = true;
        // ShowAsync can be called from outside this component's render cycle, so the re-render is
        // queued through InvokeAsync on the component's dispatcher.
        InvokeAsync(StateHasChanged);
        return _completionSource.Task;
    }

    private Task Confirm() => CloseAsync(true);
    private Task Cancel() => CloseAsync(false);

    private Task CloseAsync(bool result)
    {
        IsOpen = false;
        InvokeAsync(StateHasChanged);
        // TrySetResult is used and the field is then cleared. A second close, such as OnClose
        // arriving after a button click, finds null and changes nothing.
        _completionSource?.TrySetResult(result);
        _completionSource = null;
        return Task.CompletedTask;
    }
}
