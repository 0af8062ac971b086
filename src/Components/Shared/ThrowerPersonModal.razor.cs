/*
 * Shows a modal form for adding or editing one Thrower record and saves it through ThrowerService.
 * A parent calls Open with the record, which becomes the form's model, and the input fields write
 * the user's edits into it through their ValueChanged callbacks. On submit, EditForm runs
 * data-annotation validation. HandleValidSubmit then checks the gender and picks create or update
 * by Id. On success it closes the dialog and raises OnFormSubmit; on failure it keeps the dialog
 * open with a localized message. Cancel and the modal's own close both go through Close, which
 * raises OnClose without saving.
 */
using System;
using System.Threading.Tasks;
using CompetitionManager.Constants;
using CompetitionManager.Data;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;

namespace CompetitionManager.Components.Shared;

/// <summary>
/// Overrides BuildRenderTree directly instead of using Razor markup, so every element gets a fixed
/// sequence number that Blazor's diffing relies on staying the same for each source position.
/// </summary>
public class ThrowerPersonModal : ComponentBase
{
    /// <summary>
    /// Zda modální okno právě je otevřené
    /// </summary>
    public bool IsOpen { get; private set; }

    /// <summary>
    /// Localizes every visible string, including the error messages; indexer results are cast to
    /// string where a plain string is passed on.
    /// </summary>
    [Inject]
    private IStringLocalizer<SharedResource> L { get; set; } = null!;

    [Inject]
    private ILogger<ThrowerPersonModal> Logger { get; set; } = null!;

    [Inject]
    private ThrowerService ThrowerService { get; set; } = null!;

    /// <summary>
    /// Volá se po zavření okna
    /// </summary>
    [Parameter]
    public EventCallback OnClose { get; set; }

    /// <summary>
    /// Volá se po potvrzení formuláře
    /// </summary>
    [Parameter]
    public EventCallback OnFormSubmit { get; set; }

    /// <summary>
    /// Starts as an empty Thrower rather than null, so a render before the first Open can read Id
    /// and Code; Id 0 marks a record that is not yet saved.
    /// </summary>
    private Thrower _thrower = new();
    /// <summary>
    /// Null or empty means no alert is rendered; it is set by the gender check or by a failed save,
    /// and cleared on Open and at the start of each save attempt.
    /// </summary>
    private string? errorMessage;
    /// <summary>
    /// True only while the create or update call is awaited; it disables the submit button so a
    /// second click cannot start another save.
    /// </summary>
    private bool saving;

    /// <summary>
    /// Otevře modální okno k oznámení nového závodníka nebo editaci existujícího
    /// </summary>
    public void Open(Thrower thrower)
    {
        _thrower = thrower;
        errorMessage = null;
        IsOpen = true;
        // Open is called from outside Blazor's event handling, so nothing re-renders on its own;
        // without this call the dialog would stay hidden until some other render.
        StateHasChanged();
    }

    /// <summary>
    /// Runs only as EditForm's OnValidSubmit callback, after validation has passed. Example: with
    /// Gender null it stops at the first check, leaves saving false and keeps the dialog open with
    /// the message.
    /// </summary>
    private async Task HandleValidSubmit()
    {
        // The gender select offers an empty option that binds to null, so this rejects a record
        // whose gender was never chosen; it returns before saving is set, so the button stays
        // enabled.
        if (_thrower.Gender == null)
        {
            errorMessage = L["Choose the gender."];
            return;
        }
        // Blazor renders once when the handler first awaits, so the disabled button is visible
        // while the save runs.
        saving = true;
        errorMessage = null;

        try
        {
            // Id 0 means the record has not been stored yet, so it is created; any other Id
            // updates the existing record.
            if (_thrower.Id == 0)
                await ThrowerService.CreateAsync(_thrower);
            else
                await ThrowerService.UpdateAsync(_thrower);
        }
        catch (Exception ex)
        {
            // Returning here leaves IsOpen true and skips OnFormSubmit, so the user can correct
            // the data and try again; the finally block still clears saving.
            Logger.LogError(ex, "Saving a thrower failed.");
            errorMessage = string.Format(L["The operation failed: {0}"], ex.Message);
            return;
        }
        finally
        {
            // Runs on both the success and the failure path, so the submit button is enabled again
            // after any outcome.
            saving = false;
        }

        // No StateHasChanged is needed: the handler was wired with this component as the callback
        // receiver, so Blazor re-renders it once the handler finishes, which applies IsOpen false.
        IsOpen = false;
        await OnFormSubmit.InvokeAsync();
    }

    private async Task Close()
    {
        // Shared by the modal's own close action and the Cancel button; it calls no service, so
        // nothing is written to storage.
        IsOpen = false;
        await OnClose.InvokeAsync();
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Modal gets IsOpen as a parameter on every render, so setting IsOpen and re-rendering is
        // how this component shows or hides it.
        builder.OpenComponent<Modal>(0);
        builder.AddComponentParameter(1, "IsOpen", IsOpen);
        // Uses the same Id test as HandleValidSubmit: Id 0 gives the add title, any other Id the
        // edit title.
        builder.AddComponentParameter(2, "Title", _thrower.Id == 0 ? L["Add New Thrower"].Value : L["Edit Thrower"].Value);
        builder.AddComponentParameter(3, "Eyebrow", _thrower.Code);
        builder.AddComponentParameter(4, "OnClose", EventCallback.Factory.Create(this, new Func<Task>(Close)));
        builder.AddAttribute(5, "ChildContent", (RenderFragment)RenderForm);
        builder.CloseComponent();
    }

    private void RenderForm(RenderTreeBuilder builder)
    {
        builder.OpenComponent<EditForm>(6);
        builder.AddComponentParameter(7, "Model", _thrower);
        // This Func<Task> overload ignores the EditContext argument; HandleValidSubmit works on
        // _thrower directly.
        builder.AddComponentParameter(8, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, new Func<Task>(HandleValidSubmit)));
        // The form's EditContext is not used; every call returns RenderFormContent.
        builder.AddAttribute(9, "ChildContent", (RenderFragment<EditContext>)(context => RenderFormContent));
        builder.CloseComponent();
    }

    private void RenderFormContent(RenderTreeBuilder builder)
    {
        // Enables validation from data-annotation attributes on the model; without it the
        // ValidationMessage and ValidationSummary components would have no attribute errors to
        // show.
        builder.OpenComponent<DataAnnotationsValidator>(10);
        builder.CloseComponent();

        builder.OpenElement(12, "div");
        builder.AddAttribute(13, "class", "bt-modal-body");
        builder.OpenComponent<ValidationSummary>(14);
        builder.CloseComponent();

        builder.OpenElement(16, "div");
        builder.AddAttribute(17, "class", "bt-form-grid");

        // Jméno
        builder.OpenElement(18, "div");
        builder.AddAttribute(19, "class", "bt-field");
        builder.OpenElement(20, "label");
        builder.AddAttribute(21, "for", "person-name");
        builder.AddContent(22, L["Name"].Value);
        builder.AddContent(23, " *");
        builder.CloseElement();
        builder.OpenComponent<InputText>(25);
        builder.AddComponentParameter(26, "id", "person-name");
        builder.AddComponentParameter(27, "Value", _thrower.Name);
        builder.AddComponentParameter(28, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _thrower.Name = value));
        // ValueExpression tells InputText which model property it is bound to, so validation
        // messages and field state attach to Name; the For expression below must point at the same
        // property.
        builder.AddComponentParameter(29, "ValueExpression", (System.Linq.Expressions.Expression<Func<string>>)(() => _thrower.Name));
        builder.CloseComponent();
        builder.OpenComponent<ValidationMessage<string>>(31);
        builder.AddComponentParameter(32, "For", (System.Linq.Expressions.Expression<Func<string>>)(() => _thrower.Name));
        builder.CloseComponent();
        builder.CloseElement();

        // Příjmení
        builder.OpenElement(34, "div");
        builder.AddAttribute(35, "class", "bt-field");
        builder.OpenElement(36, "label");
        builder.AddAttribute(37, "for", "person-surname");
        builder.AddContent(38, L["Surname"].Value);
        builder.AddContent(39, " *");
        builder.CloseElement();
        builder.OpenComponent<InputText>(41);
        builder.AddComponentParameter(42, "id", "person-surname");
        builder.AddComponentParameter(43, "Value", _thrower.Surname);
        builder.AddComponentParameter(44, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _thrower.Surname = value));
        builder.AddComponentParameter(45, "ValueExpression", (System.Linq.Expressions.Expression<Func<string>>)(() => _thrower.Surname));
        builder.CloseComponent();
        builder.OpenComponent<ValidationMessage<string>>(47);
        builder.AddComponentParameter(48, "For", (System.Linq.Expressions.Expression<Func<string>>)(() => _thrower.Surname));
        builder.CloseComponent();
        builder.CloseElement();

        // Přezdívka
        builder.OpenElement(50, "div");
        builder.AddAttribute(51, "class", "bt-field");
        builder.OpenElement(52, "label");
        builder.AddAttribute(53, "for", "person-nickname");
        builder.AddContent(54, L["Nickname"].Value);
        builder.CloseElement();
        builder.OpenComponent<InputText>(56);
        builder.AddComponentParameter(57, "id", "person-nickname");
        builder.AddComponentParameter(58, "Value", _thrower.Nickname);
        builder.AddComponentParameter(59, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _thrower.Nickname = value));
        builder.AddComponentParameter(60, "ValueExpression", (System.Linq.Expressions.Expression<Func<string>>)(() => _thrower.Nickname));
        builder.CloseComponent();
        builder.CloseElement();

        // Národnost
        builder.OpenElement(62, "div");
        builder.AddAttribute(63, "class", "bt-field");
        builder.OpenElement(64, "label");
        builder.AddAttribute(65, "for", "person-nationality");
        builder.AddContent(66, L["Nationality"].Value);
        builder.AddContent(67, " *");
        builder.CloseElement();
        builder.OpenComponent<InputSelect<string>>(69);
        builder.AddComponentParameter(70, "id", "person-nationality");
        // Nationality can be chosen only while Id is 0; once the record is saved the select is
        // disabled, and the hint about the code prefix below is shown only for new records.
        builder.AddComponentParameter(71, "disabled", _thrower.Id != 0);
        builder.AddComponentParameter(72, "Value", _thrower.Nationality);
        builder.AddComponentParameter(73, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _thrower.Nationality = value));
        builder.AddComponentParameter(74, "ValueExpression", (System.Linq.Expressions.Expression<Func<string>>)(() => _thrower.Nationality));
        builder.AddComponentParameter(75, "ChildContent", (RenderFragment)(options =>
        {
            // Each entry's Key becomes the value stored in Nationality and its Value the visible
            // text; the loop reuses the same sequence numbers for every option, which Blazor
            // allows inside loops.
            foreach (var country in Countries.Names)
            {
                options.OpenElement(76, "option");
                options.AddAttribute(77, "value", country.Key);
                options.AddContent(78, country.Value);
                options.CloseElement();
            }
        }));
        builder.CloseComponent();
        if (_thrower.Id == 0)
        {
            builder.OpenElement(79, "span");
            builder.AddAttribute(80, "class", "bt-field-hint");
            builder.AddContent(81, L["The code of the thrower starts with the country code (CZ0001)."].Value);
            builder.CloseElement();
        }
        builder.CloseElement();

        // Pohlaví
        builder.OpenElement(83, "div");
        builder.AddAttribute(84, "class", "bt-field");
        builder.OpenElement(85, "label");
        builder.AddAttribute(86, "for", "person-gender");
        builder.AddContent(87, L["Gender"].Value);
        builder.AddContent(88, " *");
        builder.CloseElement();
        builder.OpenComponent<InputSelect<Gender?>>(90);
        builder.AddComponentParameter(91, "id", "person-gender");
        builder.AddComponentParameter(92, "Value", _thrower.Gender);
        builder.AddComponentParameter(93, "ValueChanged", EventCallback.Factory.Create<Gender?>(this, value => _thrower.Gender = value));
        builder.AddComponentParameter(94, "ValueExpression", (System.Linq.Expressions.Expression<Func<Gender?>>)(() => _thrower.Gender));
        builder.AddComponentParameter(95, "ChildContent", (RenderFragment)(options =>
        {
            // The empty option binds to null in the Gender? model, which is the case
            // HandleValidSubmit rejects.
            options.AddMarkupContent(96, "<option value>—</option>");
            options.OpenElement(97, "option");
            // The enum value is rendered as its name, which InputSelect parses back into Gender
            // when the user picks it.
            options.AddAttribute(98, "value", Gender.Male);
            options.AddContent(99, L["Male"].Value);
            options.CloseElement();
            options.OpenElement(101, "option");
            options.AddAttribute(102, "value", Gender.Female);
            options.AddContent(103, L["Female"].Value);
            options.CloseElement();
        }));
        builder.CloseComponent();
        builder.OpenElement(105, "span");
        builder.AddAttribute(106, "class", "bt-field-hint");
        builder.AddContent(107, L["Men and women are ranked separately in some disciplines."].Value);
        builder.CloseElement();
        builder.CloseElement();

        // Klub
        builder.OpenElement(109, "div");
        builder.AddAttribute(110, "class", "bt-field");
        builder.OpenElement(111, "label");
        builder.AddAttribute(112, "for", "person-club");
        builder.AddContent(113, L["Club Name"].Value);
        builder.CloseElement();
        builder.OpenComponent<InputText>(115);
        builder.AddComponentParameter(116, "id", "person-club");
        builder.AddComponentParameter(117, "Value", _thrower.ClubName);
        builder.AddComponentParameter(118, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _thrower.ClubName = value));
        builder.AddComponentParameter(119, "ValueExpression", (System.Linq.Expressions.Expression<Func<string>>)(() => _thrower.ClubName));
        builder.CloseComponent();
        builder.CloseElement();

        // E-mail
        builder.OpenElement(121, "div");
        builder.AddAttribute(122, "class", "bt-field");
        builder.OpenElement(123, "label");
        builder.AddAttribute(124, "for", "person-email");
        builder.AddContent(125, L["Email"].Value);
        builder.CloseElement();
        builder.OpenComponent<InputText>(127);
        builder.AddComponentParameter(128, "id", "person-email");
        // type is not an InputText parameter, so it passes through to the input element and makes
        // it an HTML e-mail field.
        builder.AddComponentParameter(129, "type", "email");
        builder.AddComponentParameter(130, "Value", _thrower.Email);
        builder.AddComponentParameter(131, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _thrower.Email = value));
        builder.AddComponentParameter(132, "ValueExpression", (System.Linq.Expressions.Expression<Func<string>>)(() => _thrower.Email));
        builder.CloseComponent();
        builder.OpenComponent<ValidationMessage<string>>(134);
        builder.AddComponentParameter(135, "For", (System.Linq.Expressions.Expression<Func<string>>)(() => _thrower.Email));
        builder.CloseComponent();
        builder.CloseElement();

        // Closes the field grid; the error alert below still sits inside the modal body.
        builder.CloseElement();

        // The alert appears only after a rejected gender or a failed save, under the fields and
        // above the footer.
        if (!string.IsNullOrEmpty(errorMessage))
        {
            builder.OpenElement(136, "div");
            builder.AddAttribute(137, "class", "alert alert-danger mt-3");
            builder.AddAttribute(138, "role", "alert");
            builder.OpenComponent<Icon>(139);
            builder.AddComponentParameter(140, "Name", "alert");
            builder.CloseComponent();
            builder.AddContent(141, " ");
            builder.OpenElement(142, "span");
            builder.AddContent(143, errorMessage);
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.OpenElement(145, "div");
        builder.AddAttribute(146, "class", "bt-modal-footer");
        builder.OpenElement(147, "button");
        // The button type keeps Cancel from submitting the form, so it closes the dialog without
        // validation or saving.
        builder.AddAttribute(148, "type", "button");
        builder.AddAttribute(149, "class", "btn btn-secondary");
        builder.AddAttribute(150, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, new Func<Task>(Close)));
        builder.AddContent(151, L["Cancel"].Value);
        builder.CloseElement();
        builder.OpenElement(153, "button");
        // As a submit button inside EditForm, it triggers validation and then, when validation
        // passes, HandleValidSubmit.
        builder.AddAttribute(154, "type", "submit");
        builder.AddAttribute(155, "class", "btn btn-primary");
        builder.AddAttribute(156, "disabled", saving);
        builder.OpenComponent<Icon>(157);
        builder.AddComponentParameter(158, "Name", "check");
        builder.CloseComponent();
        builder.AddContent(159, " ");
        builder.AddContent(160, L["Save changes"].Value);
        builder.CloseElement();
        builder.CloseElement();
    }
}
