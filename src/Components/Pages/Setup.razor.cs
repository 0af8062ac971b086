/*
 * Serves the first-start form, which creates an administrator account and one competition with
 * optional dates, a local language, extra categories and disciplines picked from a catalog. On
 * each request OnInitializedAsync runs first. It sends the browser to the root once setup is
 * completed, decides from the connection's remote address whether the form may be used, loads the
 * catalog groups and, on a POST, reads the checked discipline ids straight from the posted form.
 * BuildRenderTree then draws either a refusal notice or an EditForm whose valid submit runs
 * CompleteAsync. CompleteAsync builds a SetupRequest from the bound InputModel, the extra
 * categories and the picked ids, then signs in the returned user or keeps the error list for the
 * re-rendered page. The fields groups, pickedDisciplines, errors and allowed carry state from
 * initialization and the submit handler into rendering.
 */
using System.ComponentModel.DataAnnotations;
using System.Linq.Expressions;
using System.Net;
using CompetitionManager.Components.Account;
using CompetitionManager.Components.Shared;
using CompetitionManager.Data;
using CompetitionManager.Setup;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.Localization;

namespace CompetitionManager.Components.Pages;

/// <summary>
/// Static server rendering keeps HttpContext available, and the sign-in cookie can be written on
/// the same response before the redirect.
/// </summary>
[ExcludeFromInteractiveRouting]
[Layout(typeof(CompetitionManager.Components.Layout.SetupLayout))]
[Route("/setup")]
public class Setup : ComponentBase
{
    /// <summary>
    /// Supplied only while the page renders on the server per request; read for the remote address,
    /// the request method and the raw form values.
    /// </summary>
    [CascadingParameter] private HttpContext HttpContext { get; set; } = default!;

    [Inject] private IStringLocalizer<SharedResource> L { get; set; } = default!;
    [Inject] private SetupState SetupState { get; set; } = default!;
    [Inject] private SetupService SetupService { get; set; } = default!;
    [Inject] private DisciplineCatalogService CatalogService { get; set; } = default!;
    [Inject] private ILogger<Setup> Logger { get; set; } = default!;
    [Inject] private IdentityRedirectManager RedirectManager { get; set; } = default!;
    /// <summary>
    /// Only read for the Setup:AllowRemote switch.
    /// </summary>
    [Inject] private IConfiguration Configuration { get; set; } = default!;
    [Inject] private SignInManager<ApplicationUser> SignInManager { get; set; } = default!;

    /// <summary>
    /// Filled from the posted fields of the form named "setup"; on a GET the default new model
    /// gives the empty form with its defaults.
    /// </summary>
    [SupplyParameterFromForm] private InputModel Input { get; set; } = new();

    /// <summary>
    /// Catalog groups reloaded on every request, so a re-rendered page after a failed submit still
    /// lists them.
    /// </summary>
    private List<DisciplineGroup> groups = new();
    /// <summary>
    /// Ids taken from the posted "disciplines" checkboxes; being a set, the same id posted twice
    /// counts once. It re-checks the boxes on re-render and is passed to the setup request.
    /// </summary>
    private HashSet<int> pickedDisciplines = new();
    /// <summary>
    /// Messages from the last failed CompleteAsync, listed above the fieldsets by RenderForm.
    /// </summary>
    private List<string> errors = new();
    /// <summary>
    /// False until OnInitializedAsync decides otherwise; both BuildRenderTree and CompleteAsync
    /// read it, so it gates the form and the submit alike.
    /// </summary>
    private bool allowed;

    /// <summary>
    /// Runs before the form submit handler on a POST, which is why allowed, groups and
    /// pickedDisciplines are ready when CompleteAsync runs.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        // Gives the render code a model to read from even if the form binder left Input null.
        if (Input is null)
            Input = new InputModel();

        // Once set up, setup is no more.
        if (await SetupState.IsCompletedAsync())
        {
            // Returning here skips the address check and the catalog load, leaving allowed false.
            RedirectManager.RedirectTo("");
            return;
        }

        // Only the computer the application runs on may become the administrator -
        // a LAN-open first start would hand that account to anyone who gets there first.
        var remote = HttpContext.Connection.RemoteIpAddress;
        allowed = remote is null
            || IPAddress.IsLoopback(remote)
            || Configuration.GetValue<bool>("Setup:AllowRemote");

        // Loaded whether or not the caller is allowed; only the form section reads it.
        groups = await CatalogService.GetGroupsAsync();

        // The disciplines are plain checkboxes, so they are read from the form
        // instead of an EditContext.
        if (HttpMethods.IsPost(HttpContext.Request.Method))
        {
            // Each posted value that does not parse as a positive integer is dropped. Posted "3",
            // "x", "3" and "-1" give {3}. On a GET the set stays empty.
            pickedDisciplines = HttpContext.Request.Form["disciplines"]
                .Select(v => int.TryParse(v, out var id) ? id : 0)
                .Where(id => id > 0)
                .ToHashSet();
        }
    }

    /// <summary>
    /// Called by the EditForm only after the DataAnnotations rules on InputModel pass. Any failure
    /// ends with errors filled and no redirect, so the page renders again with the posted values in
    /// place.
    /// </summary>
    private async Task CompleteAsync()
    {
        // The service is never called for a caller that OnInitializedAsync did not allow, however
        // the submit reached this handler.
        if (!allowed)
        {
            return;
        }

        // The Standard category is not added here. Extras are passed as text: Junior as the
        // literal written here, Amateur as the localized text for the current request's culture.
        var extras = new List<string>();
        if (Input.Junior)
        {
            extras.Add("Junior");
        }
        if (Input.Amateur)
        {
            extras.Add(L["Amateur"]);
        }

        try
        {
            // The service returns its error list together with the user; a null user is the only
            // sign of failure checked here.
            var (errorList, user) = await SetupService.CompleteAsync(new SetupRequest
            {
                Email = Input.Email,
                Password = Input.Password,
                CompetitionName = Input.CompetitionName,
                StartDate = Input.StartDate,
                EndDate = Input.EndDate,
                LocalLanguage = Input.LocalLanguage,
                ExtraCategories = extras,
                DisciplineDefinitionIds = pickedDisciplines.ToList(),
            });

            // Nothing is signed in on this path, and the form is drawn again with these messages.
            if (user is null)
            {
                // Show what went wrong - the page reloaded with the form filled in
                // is its own retry.
                errors = errorList;
                return;
            }

            // A persistent cookie outlives the browser session. The sign-in runs before the
            // redirect so the cookie goes out on this response.
            await SignInManager.SignInAsync(user, isPersistent: true);
        }
        catch (Exception ex)
        {
            // The full exception goes to the log while the user sees only its message inside the
            // localized template.
            Logger.LogError(ex, "The first-run setup failed.");
            errors = [string.Format(L["The operation failed: {0}"], ex.Message)];
            return;
        }

        // Reached only after a successful sign-in; every failure path has already returned.
        RedirectManager.RedirectTo("");
    }

    /// <summary>
    /// The render tree is built by hand. Each Open/Add call carries a fixed sequence number per
    /// call site, which Blazor uses to match frames between renders. This method uses 0–26 and the
    /// helper methods use their own ranges, RenderForm 0–46, RenderAdministrator 100s,
    /// RenderCompetition 200s and RenderDisciplines 400s, so numbers stay ordered within each
    /// builder.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(0, L["First start"].Value)));
        builder.CloseComponent();
        builder.AddMarkupContent(2, "\n\n");

        builder.OpenComponent<PageHeader>(3);
        builder.AddComponentParameter(4, "Tag", L["Welcome"].Value);
        builder.AddComponentParameter(5, "Title", L["First start"].Value);
        builder.AddAttribute(6, "Description", (RenderFragment)(description => description.AddContent(0,
            L["Create the administrator account and your first competition. Everything else can be set up later in the app."].Value)));
        builder.CloseComponent();

        // The header is still shown, but the method returns before the EditForm, so a disallowed
        // caller gets no inputs and no submit button.
        if (!allowed)
        {
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "alert alert-danger");
            builder.AddAttribute(12, "role", "alert");
            builder.AddAttribute(13, "data-testid", "setup-remote");
            builder.OpenComponent<Icon>(14);
            builder.AddComponentParameter(15, "Name", "alert");
            builder.CloseComponent();
            builder.AddContent(16, " ");
            builder.OpenElement(17, "span");
            builder.AddContent(18, L["Open the first start on the computer where the application runs."].Value);
            builder.CloseElement();
            builder.CloseElement();
            return;
        }

        // FormName "setup" ties this form to the SupplyParameterFromForm binding of Input. The
        // post method makes the submit a full request handled by the server.
        builder.OpenComponent<EditForm>(20);
        builder.AddComponentParameter(21, "Model", Input);
        builder.AddComponentParameter(22, "method", "post");
        builder.AddComponentParameter(23, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, CompleteAsync));
        builder.AddComponentParameter(24, "FormName", "setup");
        builder.AddComponentParameter(25, "class", "bt-setup");
        // The EditContext passed in is ignored; the method group RenderForm itself serves as the
        // child fragment.
        builder.AddAttribute(26, "ChildContent", (RenderFragment<EditContext>)(context => RenderForm));
        builder.CloseComponent();
    }

    /// <summary>
    /// Draws the validator and summary, then any service errors, the three numbered fieldsets and
    /// the submit button, in that order.
    /// </summary>
    private void RenderForm(RenderTreeBuilder form)
    {
        form.OpenComponent<DataAnnotationsValidator>(0);
        form.CloseComponent();
        form.AddMarkupContent(1, "\n");
        form.OpenComponent<ValidationSummary>(2);
        form.AddComponentParameter(3, "role", "alert");
        form.CloseComponent();

        if (errors.Count > 0)
        {
            form.OpenElement(10, "div");
            form.AddAttribute(11, "class", "alert alert-danger");
            form.AddAttribute(12, "role", "alert");
            form.AddAttribute(13, "data-testid", "setup-error");
            form.OpenComponent<Icon>(14);
            form.AddComponentParameter(15, "Name", "alert");
            form.CloseComponent();
            form.AddMarkupContent(16, "\n");
            form.OpenElement(17, "span");
            // Sequence numbers 18–20 repeat on every pass of the loop, which Blazor allows for
            // frames produced in a loop.
            foreach (var error in errors)
            {
                form.OpenElement(18, "span");
                form.AddAttribute(19, "class", "d-block");
                form.AddContent(20, error);
                form.CloseElement();
            }
            form.CloseElement();
            form.CloseElement();
        }

        RenderAdministrator(form);
        form.AddMarkupContent(30, "\n\n");
        RenderCompetition(form);
        form.AddMarkupContent(31, "\n\n");
        RenderDisciplines(form);
        form.AddMarkupContent(32, "\n\n");

        form.OpenElement(40, "button");
        form.AddAttribute(41, "type", "submit");
        form.AddAttribute(42, "class", "btn btn-primary btn-lg");
        form.OpenComponent<Icon>(43);
        form.AddComponentParameter(44, "Name", "check");
        form.CloseComponent();
        form.AddContent(45, " ");
        form.AddContent(46, L["Finish setup"].Value);
        form.CloseElement();
    }

    /// <summary>
    /// Each label's for value matches the id given to its input. The ValueExpression lambdas name
    /// Input.X, so the posted field names line up with the Input binding and with each
    /// ValidationMessage.
    /// </summary>
    private void RenderAdministrator(RenderTreeBuilder form)
    {
        form.OpenElement(100, "fieldset");
        form.AddAttribute(101, "class", "bt-fieldset");
        form.OpenElement(102, "legend");
        form.AddMarkupContent(103, "<span class=\"bt-setup-step\">1</span> ");
        form.AddContent(104, L["Administrator"].Value);
        form.CloseElement();
        form.AddMarkupContent(105, "\n");
        form.OpenElement(106, "div");
        form.AddAttribute(107, "class", "bt-form-grid");

        // E-mail
        form.OpenElement(110, "div");
        form.AddAttribute(111, "class", "bt-field bt-field--wide");
        form.OpenElement(112, "label");
        form.AddAttribute(113, "for", "Input.Email");
        form.AddContent(114, L["Email"].Value);
        form.AddContent(115, " *");
        form.CloseElement();
        form.AddMarkupContent(116, "\n");
        form.OpenComponent<InputText>(117);
        form.AddComponentParameter(118, "id", "Input.Email");
        form.AddComponentParameter(119, "type", "email");
        form.AddComponentParameter(120, "autocomplete", "username");
        form.AddComponentParameter(121, "Value", Input.Email);
        // The ValueChanged callback writes edits back into Input, and the paired ValueExpression
        // lets the validator attach messages to this field.
        form.AddComponentParameter(122, "ValueChanged", EventCallback.Factory.Create<string>(this, value => Input.Email = value));
        form.AddComponentParameter(123, "ValueExpression", (Expression<Func<string>>)(() => Input.Email));
        form.CloseComponent();
        form.AddMarkupContent(124, "\n");
        form.OpenElement(125, "span");
        form.AddAttribute(126, "class", "bt-field-hint");
        form.AddContent(127, L["You sign in with it. No e-mail is sent."].Value);
        form.CloseElement();
        form.AddMarkupContent(128, "\n");
        form.OpenComponent<ValidationMessage<string>>(129);
        form.AddComponentParameter(130, "For", (Expression<Func<string>>)(() => Input.Email));
        form.CloseComponent();
        form.CloseElement();
        form.AddMarkupContent(131, "\n");

        // Password
        form.OpenElement(140, "div");
        form.AddAttribute(141, "class", "bt-field");
        form.OpenElement(142, "label");
        form.AddAttribute(143, "for", "Input.Password");
        form.AddContent(144, L["Password"].Value);
        form.AddContent(145, " *");
        form.CloseElement();
        form.AddMarkupContent(146, "\n");
        form.OpenComponent<InputText>(147);
        form.AddComponentParameter(148, "id", "Input.Password");
        form.AddComponentParameter(149, "type", "password");
        form.AddComponentParameter(150, "autocomplete", "new-password");
        form.AddComponentParameter(151, "Value", Input.Password);
        form.AddComponentParameter(152, "ValueChanged", EventCallback.Factory.Create<string>(this, value => Input.Password = value));
        form.AddComponentParameter(153, "ValueExpression", (Expression<Func<string>>)(() => Input.Password));
        form.CloseComponent();
        form.AddMarkupContent(154, "\n");
        form.OpenElement(155, "span");
        form.AddAttribute(156, "class", "bt-field-hint");
        // The hint is text only; InputModel checks no more than that a password is present.
        form.AddContent(157, L["At least 6 characters with an upper-case letter, a digit and a symbol."].Value);
        form.CloseElement();
        form.AddMarkupContent(158, "\n");
        form.OpenComponent<ValidationMessage<string>>(159);
        form.AddComponentParameter(160, "For", (Expression<Func<string>>)(() => Input.Password));
        form.CloseComponent();
        form.CloseElement();
        form.AddMarkupContent(161, "\n");

        // Password confirmation
        form.OpenElement(170, "div");
        form.AddAttribute(171, "class", "bt-field");
        form.OpenElement(172, "label");
        form.AddAttribute(173, "for", "Input.ConfirmPassword");
        form.AddContent(174, L["Confirm password"].Value);
        form.AddContent(175, " *");
        form.CloseElement();
        form.AddMarkupContent(176, "\n");
        form.OpenComponent<InputText>(177);
        form.AddComponentParameter(178, "id", "Input.ConfirmPassword");
        form.AddComponentParameter(179, "type", "password");
        form.AddComponentParameter(180, "autocomplete", "new-password");
        form.AddComponentParameter(181, "Value", Input.ConfirmPassword);
        form.AddComponentParameter(182, "ValueChanged", EventCallback.Factory.Create<string>(this, value => Input.ConfirmPassword = value));
        form.AddComponentParameter(183, "ValueExpression", (Expression<Func<string>>)(() => Input.ConfirmPassword));
        form.CloseComponent();
        form.AddMarkupContent(184, "\n");
        // Shows the Compare failure on ConfirmPassword when the two entries differ.
        form.OpenComponent<ValidationMessage<string>>(185);
        form.AddComponentParameter(186, "For", (Expression<Func<string>>)(() => Input.ConfirmPassword));
        form.CloseComponent();
        form.CloseElement();

        form.CloseElement();
        form.CloseElement();
    }

    /// <summary>
    /// Renders the second fieldset: name, two optional dates, the language select and the two
    /// extra-category checkboxes. InputModel puts no rule on the dates or their order.
    /// </summary>
    private void RenderCompetition(RenderTreeBuilder form)
    {
        form.OpenElement(200, "fieldset");
        form.AddAttribute(201, "class", "bt-fieldset");
        form.OpenElement(202, "legend");
        form.AddMarkupContent(203, "<span class=\"bt-setup-step\">2</span> ");
        form.AddContent(204, L["Competition"].Value);
        form.CloseElement();
        form.AddMarkupContent(205, "\n");
        form.OpenElement(206, "div");
        form.AddAttribute(207, "class", "bt-form-grid");

        // Name
        form.OpenElement(210, "div");
        form.AddAttribute(211, "class", "bt-field bt-field--wide");
        form.OpenElement(212, "label");
        form.AddAttribute(213, "for", "Input.CompetitionName");
        form.AddContent(214, L["Name"].Value);
        form.AddContent(215, " *");
        form.CloseElement();
        form.AddMarkupContent(216, "\n");
        form.OpenComponent<InputText>(217);
        form.AddComponentParameter(218, "id", "Input.CompetitionName");
        form.AddComponentParameter(219, "Value", Input.CompetitionName);
        form.AddComponentParameter(220, "ValueChanged", EventCallback.Factory.Create<string>(this, value => Input.CompetitionName = value));
        form.AddComponentParameter(221, "ValueExpression", (Expression<Func<string>>)(() => Input.CompetitionName));
        form.CloseComponent();
        form.AddMarkupContent(222, "\n");
        form.OpenComponent<ValidationMessage<string>>(223);
        form.AddComponentParameter(224, "For", (Expression<Func<string>>)(() => Input.CompetitionName));
        form.CloseComponent();
        form.CloseElement();
        form.AddMarkupContent(225, "\n");

        // Start date
        form.OpenElement(230, "div");
        form.AddAttribute(231, "class", "bt-field");
        form.OpenElement(232, "label");
        form.AddAttribute(233, "for", "Input.StartDate");
        form.AddContent(234, L["Start date"].Value);
        form.CloseElement();
        form.AddMarkupContent(235, "\n");
        form.OpenComponent<InputDate<DateOnly?>>(236);
        form.AddComponentParameter(237, "id", "Input.StartDate");
        form.AddComponentParameter(238, "Value", Input.StartDate);
        form.AddComponentParameter(239, "ValueChanged", EventCallback.Factory.Create<DateOnly?>(this, value => Input.StartDate = value));
        form.AddComponentParameter(240, "ValueExpression", (Expression<Func<DateOnly?>>)(() => Input.StartDate));
        form.CloseComponent();
        form.CloseElement();
        form.AddMarkupContent(241, "\n");

        // End date
        form.OpenElement(250, "div");
        form.AddAttribute(251, "class", "bt-field");
        form.OpenElement(252, "label");
        form.AddAttribute(253, "for", "Input.EndDate");
        form.AddContent(254, L["End date"].Value);
        form.CloseElement();
        form.AddMarkupContent(255, "\n");
        form.OpenComponent<InputDate<DateOnly?>>(256);
        form.AddComponentParameter(257, "id", "Input.EndDate");
        form.AddComponentParameter(258, "Value", Input.EndDate);
        form.AddComponentParameter(259, "ValueChanged", EventCallback.Factory.Create<DateOnly?>(this, value => Input.EndDate = value));
        form.AddComponentParameter(260, "ValueExpression", (Expression<Func<DateOnly?>>)(() => Input.EndDate));
        form.CloseComponent();
        form.CloseElement();
        form.AddMarkupContent(261, "\n");

        // Local language
        form.OpenElement(270, "div");
        form.AddAttribute(271, "class", "bt-field");
        form.OpenElement(272, "label");
        form.AddAttribute(273, "for", "Input.LocalLanguage");
        form.AddContent(274, L["Local language (country code)"].Value);
        form.CloseElement();
        form.AddMarkupContent(275, "\n");
        form.OpenComponent<InputSelect<string>>(276);
        form.AddComponentParameter(277, "id", "Input.LocalLanguage");
        form.AddComponentParameter(278, "Value", Input.LocalLanguage);
        form.AddComponentParameter(279, "ValueChanged", EventCallback.Factory.Create<string>(this, value => Input.LocalLanguage = value));
        form.AddComponentParameter(280, "ValueExpression", (Expression<Func<string>>)(() => Input.LocalLanguage));
        form.AddAttribute(281, "ChildContent", (RenderFragment)(options =>
        {
            // Each entry is posted as its key and shown as "Name (KEY)"; the model's default key
            // is selected on a fresh form if it appears in the list.
            foreach (var language in Constants.Countries.Languages)
            {
                options.OpenElement(0, "option");
                options.AddAttribute(1, "value", language.Key);
                options.AddContent(2, language.Value);
                options.AddContent(3, " (");
                options.AddContent(4, language.Key);
                options.AddContent(5, ")");
                options.CloseElement();
            }
        }));
        form.CloseComponent();
        form.CloseElement();

        form.CloseElement();
        form.AddMarkupContent(282, "\n");

        form.OpenElement(290, "p");
        form.AddAttribute(291, "class", "mt-3 mb-2 text-caption");
        form.AddContent(292, L["Every competition has the category Standard. More categories are ranked on their own:"].Value);
        form.CloseElement();
        form.AddMarkupContent(293, "\n");

        form.OpenElement(300, "div");
        form.AddAttribute(301, "class", "bt-form-grid");

        form.OpenElement(302, "label");
        form.AddAttribute(303, "class", "bt-check");
        form.AddAttribute(304, "for", "Input.Junior");
        form.OpenComponent<InputCheckbox>(305);
        form.AddComponentParameter(306, "id", "Input.Junior");
        form.AddComponentParameter(307, "Value", Input.Junior);
        form.AddComponentParameter(308, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => Input.Junior = value));
        form.AddComponentParameter(309, "ValueExpression", (Expression<Func<bool>>)(() => Input.Junior));
        form.CloseComponent();
        // The Junior label is raw markup and is not localized, matching the literal that
        // CompleteAsync adds for it.
        form.AddMarkupContent(310, "\n<span>Junior</span>");
        form.CloseElement();
        form.AddMarkupContent(311, "\n");

        form.OpenElement(320, "label");
        form.AddAttribute(321, "class", "bt-check");
        form.AddAttribute(322, "for", "Input.Amateur");
        form.OpenComponent<InputCheckbox>(323);
        form.AddComponentParameter(324, "id", "Input.Amateur");
        form.AddComponentParameter(325, "Value", Input.Amateur);
        form.AddComponentParameter(326, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => Input.Amateur = value));
        form.AddComponentParameter(327, "ValueExpression", (Expression<Func<bool>>)(() => Input.Amateur));
        form.CloseComponent();
        form.AddMarkupContent(328, "\n");
        form.OpenElement(329, "span");
        // Localized with the same key that CompleteAsync uses for the category name.
        form.AddContent(330, L["Amateur"].Value);
        form.CloseElement();
        form.CloseElement();

        form.CloseElement();
        form.CloseElement();
    }

    /// <summary>
    /// Renders the catalog as plain checkboxes sharing the name "disciplines", read back in
    /// OnInitializedAsync rather than through the EditForm binding.
    /// </summary>
    private void RenderDisciplines(RenderTreeBuilder form)
    {
        form.OpenElement(400, "fieldset");
        form.AddAttribute(401, "class", "bt-fieldset");
        form.AddAttribute(402, "data-testid", "setup-disciplines");
        form.OpenElement(403, "legend");
        form.AddMarkupContent(404, "<span class=\"bt-setup-step\">3</span> ");
        form.AddContent(405, L["Disciplines"].Value);
        form.CloseElement();
        form.AddMarkupContent(406, "\n");
        form.OpenElement(407, "span");
        form.AddAttribute(408, "class", "bt-field-hint mb-3 d-block");
        form.AddContent(409, L["Pick the disciplines from the catalog. More can be added later on the Disciplines page, also new ones."].Value);
        form.CloseElement();

        // Shown only when there are no groups at all. Groups that exist but have no definitions
        // are skipped below, so if every group is empty neither this message nor any chips appear.
        if (groups.Count == 0)
        {
            form.OpenElement(410, "p");
            form.AddAttribute(411, "class", "text-caption mb-0");
            form.AddContent(412, L["The catalog is empty."].Value);
            form.CloseElement();
        }

        foreach (var group in groups.Where(g => g.Definitions.Count > 0))
        {
            form.OpenElement(420, "div");
            form.AddAttribute(421, "class", "bt-chip-group");
            form.OpenElement(422, "div");
            form.AddAttribute(423, "class", "bt-eyebrow");
            form.AddContent(424, group.Name);
            form.CloseElement();
            form.AddMarkupContent(425, "\n");
            form.OpenElement(426, "div");
            form.AddAttribute(427, "class", "bt-chips");
            foreach (var definition in group.Definitions)
            {
                form.OpenElement(430, "label");
                form.AddAttribute(431, "class", "bt-chip");
                form.OpenElement(432, "input");
                form.AddAttribute(433, "type", "checkbox");
                form.AddAttribute(434, "name", "disciplines");
                // The id is written as the checkbox value, which the positive-integer parse in
                // OnInitializedAsync turns back into the id.
                form.AddAttribute(435, "value", definition.Id);
                // A false value leaves the attribute out, so only ids in pickedDisciplines render
                // checked, which keeps the choices after a failed submit.
                form.AddAttribute(436, "checked", pickedDisciplines.Contains(definition.Id));
                form.CloseElement();
                form.AddMarkupContent(437, "\n");
                form.AddContent(438, definition.Name);
                form.CloseElement();
            }
            form.CloseElement();
            form.CloseElement();
        }

        form.CloseElement();
    }

    /// <summary>
    /// Holds the validation rules the DataAnnotationsValidator enforces before CompleteAsync runs;
    /// the dates, language and checkboxes carry none.
    /// </summary>
    private sealed class InputModel
    {
        [Required, EmailAddress]
        public string Email { get; set; } = "";

        [Required, DataType(DataType.Password)]
        public string Password { get; set; } = "";

        /// <summary>
        /// Not marked Required. An empty confirmation still fails Compare whenever Password is not
        /// empty.
        /// </summary>
        [DataType(DataType.Password)]
        [Compare(nameof(Password), ErrorMessage = "The passwords do not match.")]
        public string ConfirmPassword { get; set; } = "";

        /// <summary>
        /// Rejects an empty name and any name over 100 characters.
        /// </summary>
        [Required, StringLength(100)]
        public string CompetitionName { get; set; } = "";

        public DateOnly? StartDate { get; set; }

        public DateOnly? EndDate { get; set; }

        /// <summary>
        /// Preselected language key on a fresh form.
        /// </summary>
        public string LocalLanguage { get; set; } = "CZ";

        public bool Junior { get; set; }

        public bool Amateur { get; set; }
    }
}
