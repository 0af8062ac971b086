/*
 * Renders, without Razor markup, a modal form that adds or edits one competition entry together
 * with its thrower and saves it through the entry service. A parent calls Open with an entry. Open
 * loads the competition, its categories and the throwers already entered, then shows the modal.
 * Close and a successful save both hide it and raise OnClose or OnFormSubmit. One EditForm takes
 * the thrower as its model, while the category, note, extras and payment inputs write straight
 * onto the entry. For a new staff entry, the search fills a match list, Pick or StartNew swap the
 * thrower object, and the IsPicking and IsPersonEditable flags decide which sections the next
 * render shows.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using CompetitionManager.Constants;
using CompetitionManager.Data;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;

namespace CompetitionManager.Components.Shared;

/// <summary>
/// The render tree is built by hand, so each sequence number is a literal tied to one source
/// position and the renderer diffs renders by it. New elements need numbers of their own, and the
/// helpers below use a run of numbers after the one they are given.
/// </summary>
public class ThrowerEditModal : ComponentBase
{
    [Inject] private IStringLocalizer<SharedResource> L { get; set; } = default!;
    [Inject] private ILogger<ThrowerEditModal> Logger { get; set; } = default!;
    [Inject] private CategoryService CategoryService { get; set; } = default!;
    [Inject] private CompetitionService CompetitionService { get; set; } = default!;
    [Inject] private CompetitionThrowerService CompetitionThrowerService { get; set; } = default!;
    [Inject] private ThrowerService ThrowerService { get; set; } = default!;

    /// <summary>
    /// These strings are both the option values and the labels of the size select, so the stored
    /// TShirtSize is exactly one of them. The select shows them in this order.
    /// </summary>
    private static readonly string[] TShirtSizes = ["XS", "S", "M", "L", "XL", "XXL", "3XL", "4XL", "5XL"];

    /// <summary>
    /// Starts with an empty Thrower so that a render before Open has objects to bind. Open replaces
    /// it with the entry it is given.
    /// </summary>
    private CompetitionThrower _entry = new() { Thrower = new Thrower() };
    /// <summary>
    /// Holds the EditForm model. After Open it is the same object as _entry.Thrower, and Pick and
    /// StartNew set both together, so input typed into the person fields lands on the entry being
    /// saved.
    /// </summary>
    private Thrower _thrower = new();
    /// <summary>
    /// Stays null until Open loads it. The modal eyebrow is then empty and the extras section is
    /// skipped.
    /// </summary>
    private Competition? _competition;
    private List<Category> categories = new();
    /// <summary>
    /// Holds the ThrowerId of every entry already in the competition. It is filled by Open, and for
    /// registration it is left empty because the picker is never shown there.
    /// </summary>
    private HashSet<int> assignedThrowerIds = new();
    /// <summary>
    /// Holds the result of the last search. Open, Pick and any search text shorter than two trimmed
    /// characters clear it.
    /// </summary>
    private List<ThrowerSummary> matches = new();
    /// <summary>
    /// When this is non-empty, a danger alert shows it above the footer. The gender check and a
    /// failed save set it, and Open and the start of each save clear it.
    /// </summary>
    private string? errorMessage;
    private string search = "";
    /// <summary>
    /// Is true only while a save is awaited. It disables the submit button so a second click cannot
    /// start a second save, and the finally block resets it on every path.
    /// </summary>
    private bool saving;

    /// <summary>
    /// Is passed to the Modal component. Only Open, Close and a successful submit change it.
    /// </summary>
    public bool IsOpen { get; private set; }

    /// <summary>The public registration form: no thrower search and no payment or e-mail settings.</summary>
    [Parameter] public bool IsRegistration { get; set; }

    /// <summary>
    /// Raised by Close, which both the Cancel button and the modal's own close action call.
    /// </summary>
    [Parameter] public EventCallback OnClose { get; set; }
    /// <summary>
    /// Raised only after a save that did not end in the error branch, once the modal is already
    /// hidden.
    /// </summary>
    [Parameter] public EventCallback OnFormSubmit { get; set; }

    /// <summary>A new entry added by an administrator starts with a search for an existing thrower.</summary>
    private bool IsPicking => !IsRegistration && _entry.Id == 0 && _thrower.Id == 0;

    /// <summary>Registration and a freshly created thrower show the name fields; a picked one is read-only.</summary>
    private bool IsPersonEditable => IsRegistration || _thrower.Id == 0;

    /// <summary>
    /// Registration is checked first, so a registration form keeps its title even when the entry
    /// already has an Id.
    /// </summary>
    private string ModalTitle => IsRegistration
        ? L["Registration"]
        : _entry.Id == 0
            ? L["Add New Thrower"]
            : L["Edit Thrower"];

    /// <summary>
    /// A price of 15 gives the label "T-shirt of the competition (+15 €)". A null price, or no
    /// competition loaded, gives the label without a price.
    /// </summary>
    private string TShirtLabel => _competition?.TShirtPriceEUR is int price
        ? L["T-shirt of the competition (+{0} €)", price]
        : L["T-shirt of the competition"];

    /// <summary>
    /// Wraps the whole form in the Modal component. Closing through the modal goes to Close, the
    /// same path as the Cancel button.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Modal>(0);
        builder.AddComponentParameter(1, "IsOpen", IsOpen);
        builder.AddComponentParameter(2, "Title", ModalTitle);
        builder.AddComponentParameter(3, "Eyebrow", _competition?.Name);
        builder.AddComponentParameter(4, "Size", "lg");
        builder.AddComponentParameter(5, "OnClose", EventCallback.Factory.Create(this, Close));
        builder.AddComponentParameter(6, "ChildContent", (RenderFragment)(modalBuilder =>
        {
            modalBuilder.OpenComponent<EditForm>(7);
            // The thrower is the model, so the DataAnnotationsValidator checks the thrower's
            // properties and nothing on the entry itself. When Pick or StartNew swaps _thrower,
            // EditForm receives a different model and builds a new EditContext, which drops
            // earlier validation messages.
            modalBuilder.AddComponentParameter(8, nameof(EditForm.Model), _thrower);
            // EditForm calls this only after validation succeeds. An invalid form shows the
            // summary and messages and never reaches HandleValidSubmit.
            modalBuilder.AddComponentParameter(9, nameof(EditForm.OnValidSubmit), EventCallback.Factory.Create<EditContext>(this, HandleValidSubmit));
            // The EditContext argument is ignored. The method group RenderForm is returned as the
            // fragment and reads the component's fields directly.
            modalBuilder.AddComponentParameter(10, nameof(EditForm.ChildContent), (RenderFragment<EditContext>)(context => RenderForm));
            modalBuilder.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Sections are emitted in a fixed order: picker, person, competition, extras, payment, then
    /// alerts and footer. Each section's visibility is decided again on every render from the
    /// current state.
    /// </summary>
    private void RenderForm(RenderTreeBuilder builder)
    {
        builder.OpenComponent<DataAnnotationsValidator>(11);
        builder.CloseComponent();
        builder.AddMarkupContent(12, " ");
        builder.OpenElement(13, "div");
        builder.AddAttribute(14, "class", "bt-modal-body");
        builder.OpenComponent<ValidationSummary>(15);
        builder.CloseComponent();

        // While picking, _thrower.Id is still 0, so IsPersonEditable is also true. The search list
        // and the empty person form then appear together, letting staff either pick a match or
        // type in a new person.
        if (IsPicking)
            RenderPicker(builder);

        if (!IsPersonEditable)
            RenderSelectedThrower(builder);
        else
            RenderPersonForm(builder);

        RenderCompetitionFields(builder);

        // The extras section is skipped unless at least one extra is offered, which also
        // guarantees that RenderExtras sees a loaded competition.
        if (_competition != null && (_competition.CampingOnSiteAvailable || _competition.TShirtAvailable))
            RenderExtras(builder);

        if (!IsRegistration)
            RenderPayment(builder);

        // Without categories the entry cannot be given one. This alert explains why the submit
        // button below is disabled under the same condition.
        if (categories.Count == 0)
        {
            builder.OpenElement(404, "div");
            builder.AddAttribute(405, "class", "alert alert-danger");
            builder.AddAttribute(406, "role", "alert");
            builder.AddAttribute(407, "data-testid", "no-categories");
            builder.OpenComponent<Icon>(408);
            builder.AddComponentParameter(409, "Name", "alert");
            builder.CloseComponent();
            builder.AddContent(410, " ");
            builder.OpenElement(411, "span");
            builder.AddContent(412, L["The competition has no categories yet, so registration is not possible."]);
            builder.CloseElement();
            builder.CloseElement();
        }

        if (!string.IsNullOrEmpty(errorMessage))
        {
            builder.OpenElement(413, "div");
            builder.AddAttribute(414, "class", "alert alert-danger");
            builder.AddAttribute(415, "role", "alert");
            builder.OpenComponent<Icon>(416);
            builder.AddComponentParameter(417, "Name", "alert");
            builder.CloseComponent();
            builder.AddContent(418, " ");
            builder.OpenElement(419, "span");
            builder.AddContent(420, errorMessage);
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.AddMarkupContent(421, " ");

        builder.OpenElement(422, "div");
        builder.AddAttribute(423, "class", "bt-modal-footer");
        // The type is button rather than submit, so Cancel closes the modal without triggering
        // EditForm validation or a save.
        builder.OpenElement(424, "button");
        builder.AddAttribute(425, "type", "button");
        builder.AddAttribute(426, "class", "btn btn-secondary");
        builder.AddAttribute(427, "onclick", EventCallback.Factory.Create(this, Close));
        builder.AddContent(428, L["Cancel"]);
        builder.CloseElement();
        builder.AddMarkupContent(429, " ");
        builder.OpenElement(430, "button");
        builder.AddAttribute(431, "type", "submit");
        builder.AddAttribute(432, "class", "btn btn-primary");
        // Disabled while a save runs or when the category list is empty. For example, with 3
        // categories and no save in progress the button is enabled.
        builder.AddAttribute(433, "disabled", saving || categories.Count == 0);
        builder.OpenComponent<Icon>(434);
        builder.AddComponentParameter(435, "Name", "check");
        builder.CloseComponent();
        builder.AddContent(436, " ");
        builder.AddContent(437, IsRegistration ? L["Register"] : L["Save changes"]);
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Every keystroke in the search box runs a new search, and the list below is rebuilt from
    /// matches on the render that follows.
    /// </summary>
    private void RenderPicker(RenderTreeBuilder builder)
    {
        builder.OpenElement(16, "fieldset");
        builder.AddAttribute(17, "class", "bt-fieldset");
        builder.AddAttribute(18, "data-testid", "thrower-picker");
        builder.OpenElement(19, "legend");
        builder.AddContent(20, L["Find a thrower"]);
        builder.CloseElement();
        builder.AddMarkupContent(21, " ");

        builder.OpenElement(22, "div");
        builder.AddAttribute(23, "class", "bt-field bt-field--wide");
        builder.OpenElement(24, "label");
        builder.AddAttribute(25, "for", "thrower-search");
        builder.AddContent(26, L["Name, surname, e-mail or code"]);
        builder.CloseElement();
        builder.AddMarkupContent(27, " ");
        builder.OpenElement(28, "input");
        builder.AddAttribute(29, "id", "thrower-search");
        builder.AddAttribute(30, "type", "search");
        builder.AddAttribute(31, "autocomplete", "off");
        // The value is written from search, and the binder updates search on each input event.
        // SetUpdatesAttributeName tells the renderer that the browser changes the value attribute
        // itself.
        builder.AddAttribute(32, "value", BindConverter.FormatValue(search));
        builder.AddAttribute(33, "oninput", EventCallback.Factory.CreateBinder(this, async (string value) =>
        {
            search = value;
            await SearchAsync();
        }, search));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();

        // With results, the list is shown. With none, the hint appears only once the trimmed text
        // has two or more characters. For example, "a" shows nothing, while "ab" with no result
        // shows the create-new hint.
        if (matches.Count > 0)
        {
            builder.OpenElement(34, "ul");
            builder.AddAttribute(35, "class", "bt-pick-list");
            builder.AddAttribute(36, "data-testid", "thrower-matches");
            foreach (var match in matches)
            {
                var candidate = match.Thrower;
                // Throwers already entered are still listed but cannot be picked, and they carry a
                // badge, so a person is not entered twice through the picker.
                var alreadyAssigned = assignedThrowerIds.Contains(candidate.Id);

                builder.OpenElement(37, "li");
                builder.OpenElement(38, "button");
                builder.AddAttribute(39, "type", "button");
                builder.AddAttribute(40, "class", "bt-pick");
                builder.AddAttribute(41, "disabled", alreadyAssigned);
                // candidate is declared inside the loop, so each button's lambda picks its own
                // thrower rather than the last one.
                builder.AddAttribute(42, "onclick", EventCallback.Factory.Create(this, () => Pick(candidate)));
                builder.AddAttribute(43, "aria-label", $"{L["Select"]} {candidate.FullName} {candidate.Code}");
                builder.OpenElement(44, "span");
                builder.AddAttribute(45, "class", "num bt-pick-code");
                builder.AddContent(46, candidate.Code);
                builder.CloseElement();
                builder.AddMarkupContent(47, " ");
                builder.OpenElement(48, "span");
                builder.AddAttribute(49, "class", "bt-pick-name");
                builder.OpenElement(50, "strong");
                builder.AddContent(51, candidate.FullName);
                builder.CloseElement();
                builder.AddMarkupContent(52, " ");
                builder.OpenElement(53, "small");
                // Blank parts are dropped before joining. For example, a null nickname with
                // nationality "CZ" and club "Club A" gives "CZ · Club A".
                builder.AddContent(54, string.Join(" · ",
                    new[] { candidate.Nickname, candidate.Nationality, candidate.ClubName, candidate.Email }
                        .Where(v => !string.IsNullOrWhiteSpace(v))));
                builder.CloseElement();
                builder.CloseElement();
                if (alreadyAssigned)
                {
                    builder.OpenElement(55, "span");
                    builder.AddAttribute(56, "class", "bt-badge");
                    builder.AddContent(57, L["Already in this competition"]);
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        else if (search.Trim().Length >= 2)
        {
            builder.OpenElement(58, "p");
            builder.AddAttribute(59, "class", "text-caption mb-0");
            builder.AddAttribute(60, "data-testid", "no-thrower-found");
            builder.AddContent(61, L["No thrower found. Fill in the details below to create a new one."]);
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Shown when the thrower has an Id, whether picked just now or loaded with an existing entry.
    /// Personal details are only displayed here and are not bound to inputs.
    /// </summary>
    private void RenderSelectedThrower(RenderTreeBuilder builder)
    {
        builder.OpenElement(62, "fieldset");
        builder.AddAttribute(63, "class", "bt-fieldset");
        builder.AddAttribute(64, "data-testid", "thrower-person");
        builder.OpenElement(65, "legend");
        builder.AddContent(66, L["Thrower"]);
        builder.AddMarkupContent(67, " ");
        builder.OpenElement(68, "span");
        builder.AddAttribute(69, "class", "bt-badge ms-2");
        builder.AddAttribute(70, "data-testid", "selected-thrower-code");
        builder.AddContent(71, _thrower.Code);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(72, " ");

        builder.OpenElement(73, "dl");
        builder.AddAttribute(74, "class", "bt-dl bt-dl--left mb-3");
        builder.OpenElement(75, "dt");
        builder.AddContent(76, L["Name"]);
        builder.CloseElement();
        builder.AddMarkupContent(77, " ");
        builder.OpenElement(78, "dd");
        builder.AddAttribute(79, "data-testid", "thrower-person-name");
        builder.AddContent(80, _thrower.FullName);
        builder.CloseElement();
        builder.AddMarkupContent(81, " ");
        builder.OpenElement(82, "dt");
        builder.AddContent(83, L["Nationality"]);
        builder.CloseElement();
        builder.AddMarkupContent(84, " ");
        builder.OpenElement(85, "dd");
        builder.OpenComponent<Flag>(86);
        builder.AddComponentParameter(87, "Code", _thrower.Nationality);
        builder.CloseComponent();
        builder.AddContent(88, " ");
        // A code that is not a key of Countries.Names is shown as the code itself instead of
        // failing the lookup.
        builder.AddContent(89, Countries.Names.GetValueOrDefault(_thrower.Nationality, _thrower.Nationality));
        builder.CloseElement();

        if (!string.IsNullOrWhiteSpace(_thrower.Nickname))
        {
            builder.OpenElement(90, "dt");
            builder.AddContent(91, L["Nickname"]);
            builder.CloseElement();
            builder.AddMarkupContent(92, " ");
            builder.OpenElement(93, "dd");
            builder.AddContent(94, _thrower.Nickname);
            builder.CloseElement();
        }

        // A thrower with no gender set gets no Gender row at all.
        if (_thrower.Gender is Gender gender)
        {
            builder.OpenElement(95, "dt");
            builder.AddContent(96, L["Gender"]);
            builder.CloseElement();
            builder.AddMarkupContent(97, " ");
            builder.OpenElement(98, "dd");
            builder.AddContent(99, gender == Gender.Male ? L["Male"] : L["Female"]);
            builder.CloseElement();
        }

        if (!string.IsNullOrWhiteSpace(_thrower.ClubName))
        {
            builder.OpenElement(100, "dt");
            builder.AddContent(101, L["Club Name"]);
            builder.CloseElement();
            builder.AddMarkupContent(102, " ");
            builder.OpenElement(103, "dd");
            builder.AddContent(104, _thrower.ClubName);
            builder.CloseElement();
        }

        if (!string.IsNullOrWhiteSpace(_thrower.Email))
        {
            builder.OpenElement(105, "dt");
            builder.AddContent(106, L["Email"]);
            builder.CloseElement();
            builder.AddMarkupContent(107, " ");
            builder.OpenElement(108, "dd");
            builder.AddContent(109, _thrower.Email);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.AddMarkupContent(110, " ");

        builder.OpenElement(111, "p");
        builder.AddAttribute(112, "class", "text-caption mb-0");
        builder.AddContent(113, L["Personal details are kept in the thrower database, the same for all competitions."]);
        builder.AddMarkupContent(114, " ");
        builder.OpenElement(115, "a");
        // Builds a relative link from the thrower's Id, which is nonzero whenever this section is
        // shown.
        builder.AddAttribute(116, "href", "thrower-database/" + _thrower.Id);
        builder.AddAttribute(117, "data-testid", "thrower-person-link");
        builder.AddContent(118, L["Edit in the thrower database"]);
        builder.CloseElement();
        // Only a new entry may swap its thrower. An existing entry keeps the thrower it was saved
        // with.
        if (_entry.Id == 0)
        {
            builder.AddMarkupContent(119, "<span> · </span> ");
            builder.OpenElement(120, "button");
            builder.AddAttribute(121, "type", "button");
            builder.AddAttribute(122, "class", "btn btn-link btn-sm p-0 align-baseline");
            builder.AddAttribute(123, "onclick", EventCallback.Factory.Create(this, StartNew));
            builder.AddContent(124, L["Create a new thrower instead"]);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Is used for registration and for a thrower that has no Id yet. Every input here binds to
    /// _thrower, so the values go into the entry's thrower object.
    /// </summary>
    private void RenderPersonForm(RenderTreeBuilder builder)
    {
        builder.OpenElement(125, "fieldset");
        builder.AddAttribute(126, "class", "bt-fieldset");
        builder.OpenElement(127, "legend");
        builder.AddContent(128, L["Personal details"]);
        if (!IsRegistration)
        {
            builder.OpenElement(129, "span");
            builder.AddAttribute(130, "class", "bt-badge ms-2");
            builder.AddContent(131, L["New thrower"]);
            builder.CloseElement();
        }
        builder.CloseElement();

        if (!IsRegistration)
        {
            builder.OpenElement(132, "p");
            builder.AddAttribute(133, "class", "text-caption");
            builder.AddContent(134, L["The thrower is added to the thrower database; personal details are changed there later."]);
            builder.CloseElement();
        }

        builder.OpenElement(135, "div");
        builder.AddAttribute(136, "class", "bt-form-grid");

        builder.OpenElement(137, "div");
        builder.AddAttribute(138, "class", "bt-field");
        builder.OpenElement(139, "label");
        builder.AddAttribute(140, "for", "thrower-name");
        builder.AddContent(141, L["Name"]);
        builder.AddContent(142, " *");
        builder.CloseElement();
        builder.AddMarkupContent(143, " ");
        // AddTextInput takes sequence 144 and uses 144 to 149 for its six parameters, so the
        // caller continues at 150. With the optional type parameter it would use up to 150.
        AddTextInput(builder, 144, "thrower-name", "given-name", _thrower.Name, value => _thrower.Name = value, () => _thrower.Name);
        builder.AddMarkupContent(150, " ");
        AddValidationMessage(builder, 151, () => _thrower.Name);
        builder.CloseElement();
        builder.AddMarkupContent(153, " ");

        builder.OpenElement(154, "div");
        builder.AddAttribute(155, "class", "bt-field");
        builder.OpenElement(156, "label");
        builder.AddAttribute(157, "for", "thrower-surname");
        builder.AddContent(158, L["Surname"]);
        builder.AddContent(159, " *");
        builder.CloseElement();
        builder.AddMarkupContent(160, " ");
        AddTextInput(builder, 161, "thrower-surname", "family-name", _thrower.Surname, value => _thrower.Surname = value, () => _thrower.Surname);
        builder.AddMarkupContent(167, " ");
        AddValidationMessage(builder, 168, () => _thrower.Surname);
        builder.CloseElement();
        builder.AddMarkupContent(170, " ");

        builder.OpenElement(171, "div");
        builder.AddAttribute(172, "class", "bt-field");
        builder.OpenElement(173, "label");
        builder.AddAttribute(174, "for", "thrower-nickname");
        builder.AddContent(175, L["Nickname"]);
        builder.CloseElement();
        builder.AddMarkupContent(176, " ");
        AddTextInput(builder, 177, "thrower-nickname", "nickname", _thrower.Nickname, value => _thrower.Nickname = value, () => _thrower.Nickname);
        builder.CloseElement();
        builder.AddMarkupContent(183, " ");

        builder.OpenElement(184, "div");
        builder.AddAttribute(185, "class", "bt-field");
        builder.OpenElement(186, "label");
        builder.AddAttribute(187, "for", "thrower-nationality");
        builder.AddContent(188, L["Nationality"]);
        builder.AddContent(189, " *");
        builder.CloseElement();
        builder.AddMarkupContent(190, " ");
        // Each option's value is a key of Countries.Names and its label is the matching value, so
        // Nationality stores the key.
        AddSelect(builder, 191, "thrower-nationality", _thrower.Nationality, value => _thrower.Nationality = value, () => _thrower.Nationality, options =>
        {
            foreach (var country in Countries.Names)
            {
                options.OpenElement(197, "option");
                options.AddAttribute(198, "value", country.Key);
                options.AddContent(199, country.Value);
                options.CloseElement();
            }
        });
        builder.CloseElement();
        builder.AddMarkupContent(200, " ");

        builder.OpenElement(201, "div");
        builder.AddAttribute(202, "class", "bt-field");
        builder.OpenElement(203, "label");
        builder.AddAttribute(204, "for", "thrower-gender");
        builder.AddContent(205, L["Gender"]);
        builder.AddContent(206, " *");
        builder.CloseElement();
        builder.AddMarkupContent(207, " ");
        // The first option has an empty value, which InputSelect turns into a null Gender.
        // HandleValidSubmit later catches that null.
        AddSelect(builder, 208, "thrower-gender", _thrower.Gender, value => _thrower.Gender = value, () => _thrower.Gender, options =>
        {
            options.AddMarkupContent(214, "<option value>—</option> ");
            options.OpenElement(215, "option");
            options.AddAttribute(216, "value", Gender.Male);
            options.AddContent(217, L["Male"]);
            options.CloseElement();
            options.AddMarkupContent(218, " ");
            options.OpenElement(219, "option");
            options.AddAttribute(220, "value", Gender.Female);
            options.AddContent(221, L["Female"]);
            options.CloseElement();
        });
        builder.CloseElement();
        builder.AddMarkupContent(222, " ");

        builder.OpenElement(223, "div");
        builder.AddAttribute(224, "class", "bt-field");
        builder.OpenElement(225, "label");
        builder.AddAttribute(226, "for", "thrower-club");
        builder.AddContent(227, L["Club Name"]);
        builder.CloseElement();
        builder.AddMarkupContent(228, " ");
        AddTextInput(builder, 229, "thrower-club", "organization", _thrower.ClubName, value => _thrower.ClubName = value, () => _thrower.ClubName);
        builder.CloseElement();
        builder.AddMarkupContent(235, " ");

        builder.OpenElement(236, "div");
        builder.AddAttribute(237, "class", "bt-field");
        builder.OpenElement(238, "label");
        builder.AddAttribute(239, "for", "thrower-email");
        builder.AddContent(240, L["Email"]);
        builder.CloseElement();
        builder.AddMarkupContent(241, " ");
        // Passes "email" as the input type. This is the only text input that uses the seventh
        // sequence slot, 248, before the hint continues at 249.
        AddTextInput(builder, 242, "thrower-email", "email", _thrower.Email, value => _thrower.Email = value, () => _thrower.Email, "email");
        // The address hint appears only when the entry service reports that e-mail sending is
        // enabled.
        if (CompetitionThrowerService.EmailEnabled)
        {
            builder.OpenElement(249, "span");
            builder.AddAttribute(250, "class", "bt-field-hint");
            builder.AddContent(251, L["The registration confirmation is sent to this address."]);
            builder.CloseElement();
        }
        AddValidationMessage(builder, 252, () => _thrower.Email);
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }

    private void RenderCompetitionFields(RenderTreeBuilder builder)
    {
        builder.OpenElement(254, "fieldset");
        builder.AddAttribute(255, "class", "bt-fieldset");
        builder.OpenElement(256, "legend");
        builder.AddContent(257, L["Competition"]);
        builder.CloseElement();
        builder.AddMarkupContent(258, " ");
        builder.OpenElement(259, "div");
        builder.AddAttribute(260, "class", "bt-form-grid");

        builder.OpenElement(261, "div");
        builder.AddAttribute(262, "class", "bt-field");
        builder.OpenElement(263, "label");
        builder.AddAttribute(264, "for", "thrower-category");
        builder.AddContent(265, L["Category"]);
        builder.CloseElement();
        builder.AddMarkupContent(266, " ");
        // The options come from the competition's categories and the value is a category Id. For a
        // new entry, Open has already preset the first Id so the select does not sit on 0.
        AddSelect(builder, 267, "thrower-category", _entry.CategoryId, value => _entry.CategoryId = value, () => _entry.CategoryId, options =>
        {
            foreach (var category in categories)
            {
                options.OpenElement(273, "option");
                options.AddAttribute(274, "value", category.Id);
                options.AddContent(275, category.Name);
                options.CloseElement();
            }
        });
        builder.CloseElement();
        builder.AddMarkupContent(276, " ");

        builder.OpenElement(277, "div");
        builder.AddAttribute(278, "class", "bt-field bt-field--wide");
        builder.OpenElement(279, "label");
        builder.AddAttribute(280, "for", "thrower-note");
        builder.AddContent(281, L["Note"]);
        builder.CloseElement();
        builder.AddMarkupContent(282, " ");
        // id and rows are not InputTextArea parameters, so they are passed to the textarea element
        // as extra attributes.
        builder.OpenComponent<InputTextArea>(283);
        builder.AddComponentParameter(284, "id", "thrower-note");
        builder.AddComponentParameter(285, "rows", "2");
        builder.AddComponentParameter(286, nameof(InputTextArea.Value), _entry.Note);
        builder.AddComponentParameter(287, nameof(InputTextArea.ValueChanged), EventCallback.Factory.Create<string?>(this, value => _entry.Note = value));
        builder.AddComponentParameter(288, nameof(InputTextArea.ValueExpression), (Expression<Func<string?>>)(() => _entry.Note));
        builder.CloseComponent();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }

    private void RenderExtras(RenderTreeBuilder builder)
    {
        // The null-forgiving access relies on RenderForm calling this only when _competition is
        // loaded.
        var competition = _competition!;

        builder.OpenElement(289, "fieldset");
        builder.AddAttribute(290, "class", "bt-fieldset");
        builder.OpenElement(291, "legend");
        builder.AddContent(292, L["Extras"]);
        builder.CloseElement();
        builder.AddMarkupContent(293, " ");
        builder.OpenElement(294, "div");
        builder.AddAttribute(295, "class", "bt-form-grid");

        if (competition.CampingOnSiteAvailable)
        {
            builder.OpenElement(296, "label");
            builder.AddAttribute(297, "class", "bt-check");
            builder.AddAttribute(298, "for", "thrower-camping");
            AddCheckbox(builder, 299, "thrower-camping", _entry.IsCampingOnSite, value => _entry.IsCampingOnSite = value, () => _entry.IsCampingOnSite);
            builder.AddMarkupContent(304, " ");
            builder.OpenElement(305, "span");
            builder.OpenComponent<Icon>(306);
            builder.AddComponentParameter(307, "Name", "tent");
            builder.AddComponentParameter(308, "Class", "bt-icon--sm");
            builder.CloseComponent();
            builder.AddContent(309, " ");
            builder.AddContent(310, L["Camping on site"]);
            builder.CloseElement();
            builder.CloseElement();
        }

        if (competition.TShirtAvailable)
        {
            builder.OpenElement(311, "label");
            builder.AddAttribute(312, "class", "bt-check");
            builder.AddAttribute(313, "for", "thrower-tshirt");
            AddCheckbox(builder, 314, "thrower-tshirt", _entry.WantTShirt, value => _entry.WantTShirt = value, () => _entry.WantTShirt);
            builder.AddMarkupContent(319, " ");
            builder.OpenElement(320, "span");
            builder.OpenComponent<Icon>(321);
            builder.AddComponentParameter(322, "Name", "shirt");
            builder.AddComponentParameter(323, "Class", "bt-icon--sm");
            builder.CloseComponent();
            builder.AddContent(324, " ");
            builder.AddContent(325, TShirtLabel);
            builder.CloseElement();
            builder.CloseElement();

            // The size select appears only while the box is ticked. Ticking it triggers a render
            // that adds the select.
            if (_entry.WantTShirt)
            {
                builder.OpenElement(326, "div");
                builder.AddAttribute(327, "class", "bt-field");
                builder.OpenElement(328, "label");
                builder.AddAttribute(329, "for", "thrower-tshirt-size");
                builder.AddContent(330, L["T-Shirt Size"]);
                builder.CloseElement();
                builder.AddMarkupContent(331, " ");
                AddSelect(builder, 332, "thrower-tshirt-size", _entry.TShirtSize, value => _entry.TShirtSize = value, () => _entry.TShirtSize, options =>
                {
                    options.AddMarkupContent(338, "<option value>—</option>");
                    foreach (var size in TShirtSizes)
                    {
                        options.OpenElement(339, "option");
                        options.AddAttribute(340, "value", size);
                        options.AddContent(341, size);
                        options.CloseElement();
                    }
                });
                builder.CloseElement();
            }

            // The same link is used both as the target and as the image source of the small
            // preview. It opens in a new tab, and noopener stops that tab from reaching this page.
            if (!string.IsNullOrEmpty(competition.TShirtLink))
            {
                builder.OpenElement(342, "a");
                builder.AddAttribute(343, "class", "bt-check text-decoration-none");
                builder.AddAttribute(344, "href", competition.TShirtLink);
                builder.AddAttribute(345, "target", "_blank");
                builder.AddAttribute(346, "rel", "noopener");
                builder.OpenElement(347, "img");
                builder.AddAttribute(348, "src", competition.TShirtLink);
                builder.AddAttribute(349, "alt");
                builder.AddAttribute(350, "width", "40");
                builder.AddAttribute(351, "height", "40");
                builder.AddAttribute(352, "style", "object-fit:cover");
                builder.CloseElement();
                builder.AddMarkupContent(353, " ");
                builder.OpenElement(354, "span");
                builder.AddContent(355, L["T-Shirt design"]);
                builder.CloseElement();
                builder.CloseElement();
            }
        }

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Is rendered for staff only. Registration never shows or changes payment or the e-mail flag.
    /// </summary>
    private void RenderPayment(RenderTreeBuilder builder)
    {
        builder.OpenElement(356, "fieldset");
        builder.AddAttribute(357, "class", "bt-fieldset");
        builder.OpenElement(358, "legend");
        builder.AddContent(359, L["Payment & e-mails"]);
        builder.CloseElement();
        builder.AddMarkupContent(360, " ");
        builder.OpenElement(361, "div");
        builder.AddAttribute(362, "class", "bt-form-grid");

        builder.OpenElement(363, "label");
        builder.AddAttribute(364, "class", "bt-check");
        builder.AddAttribute(365, "for", "thrower-paid");
        AddCheckbox(builder, 366, "thrower-paid", _entry.PaymentDone, value => _entry.PaymentDone = value, () => _entry.PaymentDone);
        builder.AddMarkupContent(371, " ");
        builder.OpenElement(372, "span");
        builder.AddContent(373, L["Is Paid"]);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(374, " ");

        builder.OpenElement(375, "div");
        builder.AddAttribute(376, "class", "bt-field");
        builder.OpenElement(377, "label");
        builder.AddAttribute(378, "for", "thrower-payment");
        builder.AddContent(379, L["Payment"]);
        builder.CloseElement();
        builder.AddMarkupContent(380, " ");
        builder.OpenElement(381, "input");
        builder.AddAttribute(382, "id", "thrower-payment");
        builder.AddAttribute(383, "type", "number");
        builder.AddAttribute(384, "step", "0.01");
        builder.AddAttribute(385, "inputmode", "decimal");
        // Formats and parses with the invariant culture, so "12.5" round-trips with a dot whatever
        // the UI culture is. Because of onchange, the value is stored when the field loses focus,
        // and an empty field stores null.
        builder.AddAttribute(386, "value", BindConverter.FormatValue(_entry.Payment, CultureInfo.InvariantCulture));
        builder.AddAttribute(387, "onchange", EventCallback.Factory.CreateBinder<double?>(this, value => _entry.Payment = value, _entry.Payment, CultureInfo.InvariantCulture));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.AddMarkupContent(388, " ");
        builder.OpenElement(389, "span");
        builder.AddAttribute(390, "class", "bt-field-hint");
        builder.AddContent(391, L["Amounts under 200 are treated as EUR, otherwise local currency."]);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(392, " ");

        builder.OpenElement(393, "label");
        builder.AddAttribute(394, "class", "bt-check");
        builder.AddAttribute(395, "for", "thrower-nomail");
        AddCheckbox(builder, 396, "thrower-nomail", _entry.DoNotSendRegistrationEmail, value => _entry.DoNotSendRegistrationEmail = value, () => _entry.DoNotSendRegistrationEmail);
        builder.AddMarkupContent(401, " ");
        builder.OpenElement(402, "span");
        builder.AddContent(403, L["Do not send registration email"]);
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Renders an InputText bound to a thrower property. It uses sequence through sequence+5, plus
    /// sequence+6 when a type is given, so callers must leave that gap before their next number.
    /// </summary>
    private void AddTextInput(RenderTreeBuilder builder, int sequence, string id, string autocomplete, string? value,
        Action<string?> setter, Expression<Func<string?>> expression, string? type = null)
    {
        builder.OpenComponent<InputText>(sequence);
        builder.AddComponentParameter(sequence + 1, "id", id);
        builder.AddComponentParameter(sequence + 2, "autocomplete", autocomplete);
        builder.AddComponentParameter(sequence + 3, nameof(InputText.Value), value);
        builder.AddComponentParameter(sequence + 4, nameof(InputText.ValueChanged), EventCallback.Factory.Create(this, setter));
        builder.AddComponentParameter(sequence + 5, nameof(InputText.ValueExpression), expression);
        // When no type is given, InputText's default input type applies.
        if (type is not null)
            builder.AddComponentParameter(sequence + 6, "type", type);
        builder.CloseComponent();
    }

    /// <summary>
    /// Uses sequence through sequence+4, so the callers continue five numbers later, for example
    /// 299 then 304.
    /// </summary>
    private void AddCheckbox(RenderTreeBuilder builder, int sequence, string id, bool value,
        Action<bool> setter, Expression<Func<bool>> expression)
    {
        builder.OpenComponent<InputCheckbox>(sequence);
        builder.AddComponentParameter(sequence + 1, "id", id);
        builder.AddComponentParameter(sequence + 2, nameof(InputCheckbox.Value), value);
        builder.AddComponentParameter(sequence + 3, nameof(InputCheckbox.ValueChanged), EventCallback.Factory.Create(this, setter));
        builder.AddComponentParameter(sequence + 4, nameof(InputCheckbox.ValueExpression), expression);
        builder.CloseComponent();
    }

    /// <summary>
    /// Uses sequence through sequence+5. The options fragment starts its own numbers after that,
    /// for example 267 for the category select and 273 for its options.
    /// </summary>
    private void AddSelect<TValue>(RenderTreeBuilder builder, int sequence, string id, TValue value,
        Action<TValue> setter, Expression<Func<TValue>> expression, RenderFragment options)
    {
        builder.OpenComponent<InputSelect<TValue>>(sequence);
        builder.AddComponentParameter(sequence + 1, "id", id);
        builder.AddComponentParameter(sequence + 2, nameof(InputSelect<TValue>.Value), value);
        builder.AddComponentParameter(sequence + 3, nameof(InputSelect<TValue>.ValueChanged), EventCallback.Factory.Create(this, setter));
        builder.AddComponentParameter(sequence + 4, nameof(InputSelect<TValue>.ValueExpression), expression);
        builder.AddComponentParameter(sequence + 5, nameof(InputSelect<TValue>.ChildContent), options);
        builder.CloseComponent();
    }

    /// <summary>
    /// The expression tells ValidationMessage which field's messages to show, so it must point at a
    /// property of the current EditForm model.
    /// </summary>
    private static void AddValidationMessage<TValue>(RenderTreeBuilder builder, int sequence, Expression<Func<TValue>> field)
    {
        builder.OpenComponent<ValidationMessage<TValue>>(sequence);
        builder.AddComponentParameter(sequence + 1, nameof(ValidationMessage<TValue>.For), field);
        builder.CloseComponent();
    }

    private async Task HandleValidSubmit()
    {
        // The gender select allows an empty choice, so this check blocks saving a new person
        // without a gender. It returns before saving is set, which leaves the button enabled.
        if (IsPersonEditable && _thrower.Gender is null)
        {
            errorMessage = L["Choose the gender."];
            return;
        }

        // Setting saving before the first await means the render Blazor performs when the handler
        // yields already shows the button disabled and the old error gone.
        saving = true;
        errorMessage = null;

        // An Id of 0 means the entry has never been saved, so it is added, and IsRegistration is
        // passed along.
        var adding = _entry.Id == 0;
        try
        {
            // The first catch filter reads the Id at the moment of the exception, so an add that
            // has already given the entry an Id counts as saved; a failed update never does.
            if (adding)
                await CompetitionThrowerService.AddAsync(_entry, IsRegistration);
            else
                await CompetitionThrowerService.UpdateAsync(_entry);
        }
        catch (Exception ex) when (adding && _entry.Id != 0)
        {
            // Saved already; only the registration e-mail failed, so close rather than save twice.
            Logger.LogWarning(ex, "Thrower {CompetitionThrowerId} saved but the e-mail failed.", _entry.Id);
        }
        catch (Exception ex)
        {
            // Logs the failure and keeps the modal open with the exception message, so the user
            // can retry without losing what was typed.
            Logger.LogError(ex, "Saving a thrower failed.");
            // The localized text supplies the {0} placeholder that string.Format fills with the
            // exception message.
            errorMessage = string.Format(L["The operation failed: {0}"], ex.Message);
            return;
        }
        finally
        {
            // Runs after every outcome, including the early return in the error branch, so the
            // submit button is always re-enabled.
            saving = false;
        }

        // The modal is hidden before the parent is notified, so a parent that reloads its list
        // does so with the dialog already closed.
        IsOpen = false;
        await OnFormSubmit.InvokeAsync();
    }

    /// <summary>Opens the modal for a new entry (Id = 0) or for the editing of an existing one.</summary>
    public async Task Open(CompetitionThrower entry)
    {
        // The passed entry is edited in place. Nothing is copied, so the form's input lands on the
        // caller's object.
        _entry = entry;
        // Gives an entry without a thrower a new empty one and makes _thrower and _entry.Thrower
        // the same object.
        _thrower = entry.Thrower ??= new Thrower();
        errorMessage = null;
        search = "";
        matches = new List<ThrowerSummary>();
        // The competition and its categories are awaited before IsOpen is set, so the first
        // visible render already has the title, extras and category options.
        _competition = await CompetitionService.GetCompetitionByIdAsync(entry.CompetitionId);
        categories = await CategoryService.GetAllCategoriesAsync(entry.CompetitionId);

        // Who is already put down for this competition is not offered again by the picker.
        assignedThrowerIds = IsRegistration
            ? []
            : (await CompetitionThrowerService.GetAllAsync(entry.CompetitionId)).Select(e => e.ThrowerId).ToHashSet();

        // A new entry opens on the first category instead of no choice at all.
        if (_entry.Id == 0 && _entry.CategoryId == 0 && categories.Count > 0)
            _entry.CategoryId = categories[0].Id;

        // Open is called from outside this component's event handlers, so the re-render has to be
        // requested explicitly here.
        IsOpen = true;
        StateHasChanged();
    }

    private async Task SearchAsync()
    {
        // Two or more trimmed characters are needed. The untrimmed text is passed with 8 to the
        // service, and shorter text clears the list without calling the service. A search whose
        // text has changed meanwhile is dropped, so a slower older one cannot replace newer matches.
        var text = search;
        var found = text.Trim().Length >= 2
            ? await ThrowerService.SearchAsync(text, 8)
            : new List<ThrowerSummary>();
        if (text == search)
            matches = found;
    }

    /// <summary>
    /// Makes the picked thrower both the form model and the entry's thrower, with its Id as
    /// ThrowerId. Its nonzero Id then turns IsPicking and IsPersonEditable off, so the read-only
    /// view replaces the picker.
    /// </summary>
    private void Pick(Thrower thrower)
    {
        _thrower = thrower;
        _entry.Thrower = thrower;
        _entry.ThrowerId = thrower.Id;
        matches = new List<ThrowerSummary>();
    }

    /// <summary>None of the matches is the thrower, so personal details are entered from the start.</summary>
    private void StartNew()
    {
        // A fresh thrower with Id 0 brings back the picker and the editable form. Nationality is
        // pre-filled from the competition's LocalLanguage, or left empty without a competition.
        _thrower = new Thrower { Nationality = _competition?.LocalLanguage ?? "" };
        _entry.Thrower = _thrower;
        // Clears the Id of the previously picked thrower, so the save does not point the entry at
        // that thrower again.
        _entry.ThrowerId = 0;
        search = "";
    }

    /// <summary>
    /// Only hides the modal and notifies the parent. The entry keeps any changes typed so far, and
    /// the next Open resets the form's own state.
    /// </summary>
    private async Task Close()
    {
        IsOpen = false;
        await OnClose.InvokeAsync();
    }
}
