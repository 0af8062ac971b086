/*
 * Shows an edit dialog for one stored translation and saves it through TranslationService. A
 * parent calls Open with the record to edit, which sets IsOpen and re-renders; the render tree
 * then passes that record to the Modal component as an EditForm model, with the key shown
 * read-only and the value editable. A valid submit closes the dialog, hands the same record to
 * AddOrUpdateTranslationAsync and then raises OnFormSubmit. Cancel or the modal's own close raises
 * OnClose instead.
 */
using System.Linq.Expressions;
using CompetitionManager.Data;
using CompetitionManager.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;

namespace CompetitionManager.Components.Shared;
#pragma warning disable ASP0006

public class TranslationEditModal : ComponentBase
{
    [Inject]
    private IStringLocalizer<SharedResource> L { get; set; } = default!;
    [Inject]
    private TranslationService TranslationService { get; set; } = default!;
    
    /// <summary>
    /// Holds the record being edited; Open replaces it, and the input bindings write straight into
    /// whichever instance is held.
    /// </summary>
    private Translation _translation = new();
    public bool IsOpen { get; private set; }

    [Parameter]
    public EventCallback OnClose { get; set; }

    [Parameter]
    public EventCallback OnFormSubmit { get; set; } 

    /// <summary>
    /// Sequence numbers restart at 0 in each builder method because each one fills its own render
    /// fragment; they must stay fixed per position so the diff can match frames between renders.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Modal>(0);
        builder.AddComponentParameter(1, "IsOpen", IsOpen);
        builder.AddComponentParameter(2, "Title", L["Edit Translation"].Value);
        builder.AddComponentParameter(3, "Eyebrow", _translation.LocalLanguage);
        builder.AddComponentParameter(4, "OnClose", EventCallback.Factory.Create(this, Close));
        builder.AddComponentParameter(5, "ChildContent", (RenderFragment)BuildForm);
        builder.CloseComponent();
    }

    private void BuildForm(RenderTreeBuilder builder)
    {
        builder.OpenComponent<EditForm>(0);
        builder.AddComponentParameter(1, "Model", _translation);
        builder.AddComponentParameter(2, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, HandleValidSubmit));
        // The EditContext the form supplies is ignored; the field markup reads and writes
        // _translation directly.
        builder.AddComponentParameter(3, "ChildContent", (RenderFragment<EditContext>)(context => BuildFormContent));
        builder.CloseComponent();
    }

    private void BuildFormContent(RenderTreeBuilder builder)
    {
        builder.OpenComponent<DataAnnotationsValidator>(0);
        builder.CloseComponent();

        builder.OpenElement(1, "div");
        builder.AddAttribute(2, "class", "bt-modal-body");
        builder.OpenComponent<ValidationSummary>(3);
        builder.CloseComponent();

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "bt-field");
        builder.OpenElement(6, "label");
        builder.AddAttribute(7, "for", "translation-key");
        builder.AddContent(8, L["Key"].Value);
        builder.CloseElement();
        builder.OpenComponent<InputText>(9);
        builder.AddComponentParameter(10, "id", "translation-key");
        // InputText forwards this unmatched "readonly" to the input element, so the key is shown
        // but cannot be typed into, while the bindings below still satisfy InputText's requirement
        // for a ValueExpression.
        builder.AddComponentParameter(11, "readonly", true);
        builder.AddComponentParameter(12, "Value", _translation.Key);
        builder.AddComponentParameter(13, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) => _translation.Key = value));
        // ValueExpression lets validation messages attach to the Key property of the held record.
        builder.AddComponentParameter(14, "ValueExpression", (Expression<Func<string>>)(() => _translation.Key));
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenElement(15, "div");
        builder.AddAttribute(16, "class", "bt-field");
        builder.OpenElement(17, "label");
        builder.AddAttribute(18, "for", "translation-value");
        builder.AddContent(19, L["Value"].Value);
        builder.CloseElement();
        builder.OpenComponent<InputTextArea>(20);
        builder.AddComponentParameter(21, "id", "translation-value");
        builder.AddComponentParameter(22, "rows", "3");
        builder.AddComponentParameter(23, "Value", _translation.Value);
        builder.AddComponentParameter(24, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) => _translation.Value = value));
        builder.AddComponentParameter(25, "ValueExpression", (Expression<Func<string>>)(() => _translation.Value));
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(26, "div");
        builder.AddAttribute(27, "class", "bt-modal-footer");
        builder.OpenElement(28, "button");
        builder.AddAttribute(29, "type", "button");
        builder.AddAttribute(30, "class", "btn btn-secondary");
        // Cancel reuses Close, so it raises OnClose just like the modal's own close control.
        builder.AddAttribute(31, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Close));
        builder.AddContent(32, L["Cancel"].Value);
        builder.CloseElement();
        builder.OpenElement(33, "button");
        // Submitting runs the DataAnnotations validation first; HandleValidSubmit runs only when
        // it passes.
        builder.AddAttribute(34, "type", "submit");
        builder.AddAttribute(35, "class", "btn btn-primary");
        builder.OpenComponent<Icon>(36);
        builder.AddComponentParameter(37, "Name", "check");
        builder.CloseComponent();
        builder.AddContent(38, " ");
        builder.AddContent(39, L["Save changes"].Value);
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Closes before saving, so the dialog is already hidden while the save awaits; OnClose is not
    /// raised on this path, only OnFormSubmit, and only after the save has completed.
    /// </summary>
    private async Task HandleValidSubmit()
    {
        IsOpen = false;
        await TranslationService.AddOrUpdateTranslationAsync(_translation);
        await OnFormSubmit.InvokeAsync();
    }
    
    /// <summary>
    /// The caller's own Translation instance is edited in place, so typed changes are visible on it
    /// even if the dialog is later cancelled.
    /// </summary>
    public void Open(Translation translation)
    {
        _translation = translation;
        IsOpen = true;
        // Called from outside the component's event handling, so a render must be requested
        // explicitly for the dialog to appear.
        StateHasChanged();
    }

    private async Task Close()
    {
        IsOpen = false;
        await OnClose.InvokeAsync();
    }
}
