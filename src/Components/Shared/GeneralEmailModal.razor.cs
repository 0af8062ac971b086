/*
 * Collects a local and an English message body in a modal and hands both to the parent in one
 * object; no sending or validation happens here. A parent opens it through a reference with Open,
 * which starts a blank GeneralEmailContent that the two text areas bind to. Cancel, the modal's
 * own close and Send all go through Close, which hides the dialog and raises OnClose. Send then
 * raises OnSend with the captured content, so a parent sees OnClose before OnSend.
 */
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;

namespace CompetitionManager.Components.Shared;

/// <summary>
/// A two-box composer for a single message sent to everyone with a thrower
/// account: one box in the local language, one in English, since accounts
/// at a cross-cultural event don't all share one language. The actual
/// sending is the caller's job — this only collects the two bodies and
/// hands them over; the caller decides how (one message to the host
/// country's accounts, the other to everyone else's).
/// </summary>
public class GeneralEmailModal : ComponentBase
{
    /// <summary>
    /// Plain carrier for the two bodies. Both start as empty strings, so an untouched box arrives
    /// as an empty string rather than null.
    /// </summary>
    public class GeneralEmailContent
    {
        public string LocalMessage { get; set; } = "";
        public string EnglishMessage { get; set; } = "";
    }

    [Inject] private IStringLocalizer<SharedResource> L { get; set; } = default!;

    /// <summary>
    /// Each Open replaces this object, so every session starts blank and the form never reuses an
    /// object that was already sent.
    /// </summary>
    private GeneralEmailContent content = new();

    public bool IsOpen { get; private set; }
    [Parameter] public EventCallback OnClose { get; set; }
    [Parameter] public EventCallback<GeneralEmailContent> OnSend { get; set; }

    public void Open()
    {
        content = new GeneralEmailContent();
        IsOpen = true;
        // Needed because Open is called from the parent, outside this component's own event
        // handling.
        StateHasChanged();
    }

    private async Task Send()
    {
        // The reference is taken before Close, so OnSend still gets what the user typed even if an
        // OnClose handler calls Open and swaps in a fresh object.
        var toSend = content;
        await Close();
        // Bodies are forwarded as typed, so two untouched boxes reach OnSend as two empty strings.
        if (OnSend.HasDelegate)
        {
            await OnSend.InvokeAsync(toSend);
        }
    }

    /// <summary>
    /// Shared by Cancel, the modal's OnClose and Send, so each way of leaving the dialog raises
    /// OnClose once.
    /// </summary>
    private async Task Close()
    {
        IsOpen = false;
        if (OnClose.HasDelegate)
        {
            await OnClose.InvokeAsync();
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Modal>(0);
        builder.AddAttribute(1, "IsOpen", IsOpen);
        builder.AddAttribute(2, "Title", L["Send Email"].Value);
        builder.AddAttribute(3, "Eyebrow", L["All registered throwers"].Value);
        builder.AddAttribute(4, "OnClose", EventCallback.Factory.Create(this, Close));
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(modal =>
        {
            modal.OpenElement(6, "div");
            modal.AddAttribute(7, "class", "bt-modal-body");
            modal.OpenElement(8, "p");
            modal.AddAttribute(9, "class", "text-caption");
            modal.AddContent(10, L["Throwers from the host country get the local message, everyone else the English one."].Value);
            modal.CloseElement();

            modal.OpenElement(11, "div");
            modal.AddAttribute(12, "class", "bt-field");
            modal.OpenElement(13, "label");
            modal.AddAttribute(14, "for", "email-local");
            modal.AddContent(15, L["Local message"].Value);
            modal.CloseElement();
            modal.OpenComponent<InputTextArea>(16);
            modal.AddAttribute(17, "id", "email-local");
            modal.AddAttribute(18, "rows", "5");
            modal.AddAttribute(19, "Value", content.LocalMessage);
            modal.AddAttribute(20, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { content.LocalMessage = value; }));
            // InputTextArea needs ValueExpression to identify the bound field. The setter lambdas
            // write straight into the current content object.
            modal.AddAttribute(21, "ValueExpression", (Expression<Func<string>>)(() => content.LocalMessage));
            modal.CloseComponent();
            modal.CloseElement();

            modal.OpenElement(22, "div");
            modal.AddAttribute(23, "class", "bt-field");
            modal.OpenElement(24, "label");
            modal.AddAttribute(25, "for", "email-english");
            modal.AddContent(26, L["English message"].Value);
            modal.CloseElement();
            modal.OpenComponent<InputTextArea>(27);
            modal.AddAttribute(28, "id", "email-english");
            modal.AddAttribute(29, "rows", "5");
            modal.AddAttribute(30, "Value", content.EnglishMessage);
            modal.AddAttribute(31, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { content.EnglishMessage = value; }));
            modal.AddAttribute(32, "ValueExpression", (Expression<Func<string>>)(() => content.EnglishMessage));
            modal.CloseComponent();
            modal.CloseElement();
            modal.CloseElement();

            modal.OpenElement(33, "div");
            modal.AddAttribute(34, "class", "bt-modal-footer");
            modal.OpenElement(35, "button");
            modal.AddAttribute(36, "type", "button");
            modal.AddAttribute(37, "class", "btn btn-secondary");
            modal.AddAttribute(38, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Close));
            modal.AddContent(39, L["Cancel"].Value);
            modal.CloseElement();
            modal.OpenElement(40, "button");
            // Type button with its own onclick: there is no form to submit, so the click calls
            // Send directly.
            modal.AddAttribute(41, "type", "button");
            modal.AddAttribute(42, "class", "btn btn-primary");
            modal.AddAttribute(43, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Send));
            modal.OpenComponent<Icon>(44);
            modal.AddAttribute(45, "Name", "send");
            modal.CloseComponent();
            modal.AddContent(46, " ");
            modal.AddContent(47, L["Send"].Value);
            modal.CloseElement();
            modal.CloseElement();
        }));
        builder.CloseComponent();
    }
}
