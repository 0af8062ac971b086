/*
 * Shows a modal form that creates or edits one Competition, with its render tree built by hand
 * through RenderTreeBuilder. A parent calls Open first: Open takes the competition as the form
 * model and clears the discipline selection. For a new competition (Id 0) it also loads the
 * catalogue groups, then sets IsOpen so the Modal is rendered open. Every input writes straight
 * into _competition through its ValueChanged callback. A valid submit closes the dialog, adds or
 * updates the competition through CompetitionService and raises OnFormSubmit. Cancel and the
 * modal's own close go through Close, which raises OnClose instead.
 */
using System.Linq.Expressions;
using CompetitionManager.Constants;
using CompetitionManager.Data;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;

namespace CompetitionManager.Components.Shared;

public class CompetitionEditModal : ComponentBase
{
    /// <summary>
    /// Every label, hint and title is looked up here and rendered through .Value, so a missing key
    /// shows the key text itself.
    /// </summary>
    [Inject] private IStringLocalizer<SharedResource> L { get; set; } = null!;
    /// <summary>
    /// Queried only from Open, and only for a competition with Id 0.
    /// </summary>
    [Inject] private DisciplineCatalogService CatalogService { get; set; } = null!;
    /// <summary>
    /// Used only in HandleValidSubmit: AddCompetitionAsync for Id 0, UpdateCompetitionAsync
    /// otherwise.
    /// </summary>
    [Inject] private CompetitionService CompetitionService { get; set; } = null!;

    /// <summary>
    /// The form model and the source of every field value. It starts as a fresh instance so renders
    /// before the first Open have a non-null model, whose Id of 0 picks the "Add" title.
    /// </summary>
    private Competition _competition = new();
    /// <summary>
    /// Catalogue groups for the discipline picker. Open sets this to an empty list for existing
    /// competitions, so the picker fieldset is skipped for them.
    /// </summary>
    private List<DisciplineGroup> groups = [];
    /// <summary>
    /// Ids of the ticked catalogue definitions. A set, so an id is held at most once and Toggle can
    /// flip it. Open clears it, and it is sent to the service only when a new competition is added.
    /// </summary>
    private HashSet<int> selectedDefinitions = [];

    /// <summary>
    /// Passed to the Modal on every render. The private setter means a parent can only open the
    /// dialog through Open and only close it through this component.
    /// </summary>
    public bool IsOpen { get; private set; }

    /// <summary>
    /// Raised by Close, that is by Cancel or the modal's own close, and not after a save.
    /// </summary>
    [Parameter] public EventCallback OnClose { get; set; }
    /// <summary>
    /// Raised after a save completes, with true as its argument.
    /// </summary>
    [Parameter] public EventCallback OnFormSubmit { get; set; }

    /// <summary>
    /// Sequence numbers are fixed literals tied to each call site so Blazor can diff renders by
    /// source position. They run on across BuildForm, BuildFormContent and BuildLanguageOptions
    /// without reuse, so a new element needs a fresh literal, not a computed or shared one.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Modal>(0);
        builder.AddComponentParameter(1, "IsOpen", IsOpen);
        // Id 0 marks a competition not yet saved, so it gets the "Add New Competition" title; any
        // other Id gets "Edit Competition".
        builder.AddComponentParameter(2, "Title", _competition.Id == 0 ? L["Add New Competition"].Value : L["Edit Competition"].Value);
        builder.AddComponentParameter(3, "Size", "lg");
        // Routing the modal's own close button to Close makes it behave exactly like Cancel,
        // including raising OnClose.
        builder.AddComponentParameter(4, "OnClose", EventCallback.Factory.Create(this, Close));
        // The form is passed as a delegate, so it is built during the Modal's render rather than
        // here.
        builder.AddAttribute(5, "ChildContent", new RenderFragment(BuildForm));
        builder.CloseComponent();
    }

    private void BuildForm(RenderTreeBuilder builder)
    {
        builder.OpenComponent<EditForm>(6);
        // EditForm builds its EditContext from this object and builds a new one when a different
        // instance arrives, so each Open with another competition starts with fresh validation
        // state.
        builder.AddComponentParameter(7, "Model", _competition);
        // Runs only after validation of the whole model passes; invalid input keeps the dialog
        // open and shows messages instead.
        builder.AddComponentParameter(8, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, HandleValidSubmit));
        // The EditContext argument is ignored; the lambda returns the BuildFormContent method
        // group, which converts to a RenderFragment.
        builder.AddAttribute(9, "ChildContent", new RenderFragment<EditContext>(_ => BuildFormContent));
        builder.CloseComponent();
    }

    private void BuildFormContent(RenderTreeBuilder builder)
    {
        // Validates _competition against its data-annotation attributes, feeding both the
        // ValidationSummary and the per-field messages.
        builder.OpenComponent<DataAnnotationsValidator>(10);
        builder.CloseComponent();
        // The markup strings hold only line breaks and spaces, adding whitespace text nodes
        // between elements; they carry no content.
        builder.AddMarkupContent(11, "\r\n        ");
        builder.OpenElement(12, "div");
        builder.AddAttribute(13, "class", "bt-modal-body");
        builder.OpenComponent<ValidationSummary>(14);
        builder.CloseComponent();
        builder.AddMarkupContent(15, "\r\n\r\n            ");

        // Basic information
        builder.OpenElement(16, "fieldset");
        builder.AddAttribute(17, "class", "bt-fieldset");
        builder.OpenElement(18, "legend");
        builder.AddContent(19, L["Basic information"].Value);
        builder.CloseElement();
        builder.AddMarkupContent(20, "\r\n                ");
        builder.OpenElement(21, "div");
        builder.AddAttribute(22, "class", "bt-form-grid");

        builder.OpenElement(23, "div");
        builder.AddAttribute(24, "class", "bt-field bt-field--wide");
        builder.OpenElement(25, "label");
        builder.AddAttribute(26, "for", "competition-name");
        builder.AddContent(27, L["Name"].Value);
        // The asterisk is only a visual marker; this component adds no check of its own, so
        // whether Name is required rests on the model's validation attributes.
        builder.AddContent(28, " *");
        builder.CloseElement();
        builder.AddMarkupContent(29, "\r\n                        ");
        builder.OpenComponent<InputText>(30);
        // "id" is not a declared parameter of InputText; it is captured as an extra attribute and
        // lands on the input, which is what ties it to the label's for attribute.
        builder.AddComponentParameter(31, "id", "competition-name");
        builder.AddComponentParameter(32, "Value", _competition.Name);
        // The callback is created with this component as receiver, so after each change Blazor
        // re-renders this component and any field that depends on the new value updates.
        builder.AddComponentParameter(33, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _competition.Name = value));
        // InputBase needs ValueExpression to know which model field it edits, so validation
        // messages and field state attach to the right property.
        builder.AddComponentParameter(34, "ValueExpression", For(() => _competition.Name));
        builder.CloseComponent();
        builder.AddMarkupContent(35, "\r\n                        ");
        builder.OpenComponent<ValidationMessage<string>>(36);
        // The same expression as the input's ValueExpression, so only messages for that one field
        // are shown here.
        builder.AddComponentParameter(37, "For", For(() => _competition.Name));
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(38, "\r\n                    ");

        builder.OpenElement(39, "div");
        builder.AddAttribute(40, "class", "bt-field bt-field--wide");
        builder.OpenElement(41, "label");
        builder.AddAttribute(42, "for", "competition-description");
        builder.AddContent(43, L["Description"].Value);
        builder.CloseElement();
        builder.AddMarkupContent(44, "\r\n                        ");
        builder.OpenComponent<InputTextArea>(45);
        builder.AddComponentParameter(46, "id", "competition-description");
        // Like "id", rows is passed through as an attribute onto the textarea.
        builder.AddComponentParameter(47, "rows", "2");
        builder.AddComponentParameter(48, "Value", _competition.Description);
        builder.AddComponentParameter(49, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _competition.Description = value));
        builder.AddComponentParameter(50, "ValueExpression", For(() => _competition.Description));
        builder.CloseComponent();
        builder.AddMarkupContent(51, "\r\n                        ");
        builder.OpenElement(52, "span");
        builder.AddAttribute(53, "class", "bt-field-hint");
        builder.AddContent(54, L["Shown on the registration page, e.g. date and venue."].Value);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(55, "\r\n                    ");

        builder.OpenElement(56, "div");
        builder.AddAttribute(57, "class", "bt-field");
        builder.OpenElement(58, "label");
        builder.AddAttribute(59, "for", "competition-start");
        builder.AddContent(60, L["Start date"].Value);
        builder.CloseElement();
        builder.AddMarkupContent(61, "\r\n                        ");
        // A nullable DateOnly lets the date stay empty; clearing the picker stores null rather
        // than a default date.
        builder.OpenComponent<InputDate<DateOnly?>>(62);
        builder.AddComponentParameter(63, "id", "competition-start");
        builder.AddComponentParameter(64, "Value", _competition.StartDate);
        builder.AddComponentParameter(65, "ValueChanged", EventCallback.Factory.Create<DateOnly?>(this, value => _competition.StartDate = value));
        builder.AddComponentParameter(66, "ValueExpression", For(() => _competition.StartDate));
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(67, "\r\n                    ");

        builder.OpenElement(68, "div");
        builder.AddAttribute(69, "class", "bt-field");
        builder.OpenElement(70, "label");
        builder.AddAttribute(71, "for", "competition-end");
        builder.AddContent(72, L["End date"].Value);
        builder.CloseElement();
        builder.AddMarkupContent(73, "\r\n                        ");
        builder.OpenComponent<InputDate<DateOnly?>>(74);
        builder.AddComponentParameter(75, "id", "competition-end");
        builder.AddComponentParameter(76, "Value", _competition.EndDate);
        builder.AddComponentParameter(77, "ValueChanged", EventCallback.Factory.Create<DateOnly?>(this, value => _competition.EndDate = value));
        builder.AddComponentParameter(78, "ValueExpression", For(() => _competition.EndDate));
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(79, "\r\n                    ");

        builder.OpenElement(80, "div");
        builder.AddAttribute(81, "class", "bt-field bt-field--wide");
        builder.OpenElement(82, "label");
        builder.AddAttribute(83, "for", "competition-image");
        builder.AddContent(84, L["Image URL"].Value);
        builder.CloseElement();
        builder.AddMarkupContent(85, "\r\n                        ");
        builder.OpenComponent<InputText>(86);
        builder.AddComponentParameter(87, "id", "competition-image");
        // Passed through as the input's type, so the browser renders a URL field; the bound value
        // is still a plain string.
        builder.AddComponentParameter(88, "type", "url");
        builder.AddComponentParameter(89, "Value", _competition.ImageUrl);
        builder.AddComponentParameter(90, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _competition.ImageUrl = value));
        builder.AddComponentParameter(91, "ValueExpression", For(() => _competition.ImageUrl));
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(92, "\r\n                    ");

        builder.OpenElement(93, "label");
        builder.AddAttribute(94, "class", "bt-check");
        builder.AddAttribute(95, "for", "competition-hidden");
        // The checkbox sits inside its label, so a click on the text also flips the flag.
        builder.OpenComponent<InputCheckbox>(96);
        builder.AddComponentParameter(97, "id", "competition-hidden");
        builder.AddComponentParameter(98, "Value", _competition.IsHidden);
        builder.AddComponentParameter(99, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => _competition.IsHidden = value));
        builder.AddComponentParameter(100, "ValueExpression", For(() => _competition.IsHidden));
        builder.CloseComponent();
        builder.AddMarkupContent(101, "\r\n                        ");
        builder.OpenElement(102, "span");
        builder.AddContent(103, L["Hidden from visitors"].Value);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(104, "\r\n                    ");

        builder.OpenElement(105, "div");
        builder.AddAttribute(106, "class", "bt-field");
        builder.OpenElement(107, "label");
        builder.AddAttribute(108, "for", "competition-language");
        builder.AddContent(109, L["Local language (country code)"].Value);
        builder.CloseElement();
        builder.AddMarkupContent(110, "\r\n                        ");
        builder.OpenComponent<InputSelect<string>>(111);
        builder.AddComponentParameter(112, "id", "competition-language");
        builder.AddComponentParameter(113, "Value", _competition.LocalLanguage);
        builder.AddComponentParameter(114, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _competition.LocalLanguage = value));
        builder.AddComponentParameter(115, "ValueExpression", For(() => _competition.LocalLanguage));
        // The options come from BuildLanguageOptions. If LocalLanguage matches none of their
        // values, the browser's select cannot show it as chosen.
        builder.AddComponentParameter(116, "ChildContent", new RenderFragment(BuildLanguageOptions));
        builder.CloseComponent();
        builder.CloseElement();
        // Sequence jumps from 116 to 123 because 117 to 122 are used inside BuildLanguageOptions.
        builder.AddMarkupContent(123, "\r\n                    ");

        builder.OpenElement(124, "label");
        builder.AddAttribute(125, "class", "bt-check");
        builder.AddAttribute(126, "for", "competition-registration-open");
        builder.OpenComponent<InputCheckbox>(127);
        builder.AddComponentParameter(128, "id", "competition-registration-open");
        builder.AddComponentParameter(129, "Value", _competition.RegistrationOpen);
        builder.AddComponentParameter(130, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => _competition.RegistrationOpen = value));
        builder.AddComponentParameter(131, "ValueExpression", For(() => _competition.RegistrationOpen));
        builder.CloseComponent();
        builder.AddMarkupContent(132, "\r\n                        ");
        builder.OpenElement(133, "span");
        builder.AddContent(134, L["Registration open"].Value);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(135, "\r\n                    ");

        builder.OpenElement(136, "div");
        builder.AddAttribute(137, "class", "bt-field");
        builder.OpenElement(138, "label");
        builder.AddAttribute(139, "for", "competition-max");
        builder.AddContent(140, L["Maximum number of competitors"].Value);
        builder.CloseElement();
        builder.AddMarkupContent(141, "\r\n                        ");
        // A nullable int means an empty box stores null, the "no limit" case in the hint below.
        // Text that does not parse as a number is reported as a validation error by the input, not
        // saved.
        builder.OpenComponent<InputNumber<int?>>(142);
        builder.AddComponentParameter(143, "id", "competition-max");
        builder.AddComponentParameter(144, "Value", _competition.MaxCompetitorCount);
        builder.AddComponentParameter(145, "ValueChanged", EventCallback.Factory.Create<int?>(this, value => _competition.MaxCompetitorCount = value));
        builder.AddComponentParameter(146, "ValueExpression", For(() => _competition.MaxCompetitorCount));
        builder.CloseComponent();
        builder.AddMarkupContent(147, "\r\n                        ");
        builder.OpenElement(148, "span");
        builder.AddAttribute(149, "class", "bt-field-hint");
        builder.AddContent(150, L["Registration closes when the limit is reached. Empty = no limit."].Value);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        // Disciplines are only picked when a competition is created.
        if (_competition.Id == 0 && groups.Count > 0)
        {
            builder.OpenElement(151, "fieldset");
            builder.AddAttribute(152, "class", "bt-fieldset");
            builder.AddAttribute(153, "data-testid", "competition-disciplines");
            builder.OpenElement(154, "legend");
            builder.AddContent(155, L["Disciplines"].Value);
            builder.AddContent(156, " ");
            builder.OpenElement(157, "small");
            builder.AddAttribute(158, "class", "text-caption");
            // The count re-renders after each Toggle because the change callback's receiver is
            // this component. For example, ticking two chips shows 2.
            builder.AddContent(159, selectedDefinitions.Count);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(160, "\r\n                    ");
            builder.OpenElement(161, "span");
            builder.AddAttribute(162, "class", "bt-field-hint mb-3 d-block");
            builder.AddContent(163, L["Pick the disciplines from the catalog. More can be added later on the Disciplines page, also new ones."].Value);
            builder.CloseElement();

            // Groups without definitions are skipped so no heading appears with no chips under it.
            foreach (var group in groups.Where(g => g.Definitions.Count > 0))
            {
                // Sequence numbers repeat on every loop pass because they belong to the same code
                // location. There is no key, so chips are matched to the previous render by
                // position.
                builder.OpenElement(164, "div");
                builder.AddAttribute(165, "class", "bt-chip-group");
                builder.OpenElement(166, "div");
                builder.AddAttribute(167, "class", "bt-eyebrow");
                builder.AddContent(168, group.Name);
                builder.CloseElement();
                builder.AddMarkupContent(169, "\r\n                            ");
                builder.OpenElement(170, "div");
                builder.AddAttribute(171, "class", "bt-chips");

                foreach (var definition in group.Definitions)
                {
                    builder.OpenElement(172, "label");
                    builder.AddAttribute(173, "class", "bt-chip");
                    builder.OpenElement(174, "input");
                    builder.AddAttribute(175, "type", "checkbox");
                    // A plain HTML checkbox, not InputCheckbox: its checked state is read from the
                    // set on each render and is not part of the EditForm model or its validation.
                    builder.AddAttribute(176, "checked", selectedDefinitions.Contains(definition.Id));
                    // Each loop pass has its own definition variable, so every closure toggles its
                    // own id. The event data is ignored and Toggle flips membership, which stays
                    // in step because each change event flips the box once.
                    builder.AddAttribute(177, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, () => Toggle(definition.Id)));
                    builder.CloseElement();
                    builder.AddMarkupContent(178, "\r\n                                        ");
                    builder.AddContent(179, definition.Name);
                    builder.CloseElement();
                }

                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        // Scoring
        builder.OpenElement(180, "fieldset");
        builder.AddAttribute(181, "class", "bt-fieldset");
        builder.OpenElement(182, "legend");
        builder.AddContent(183, L["Scoring"].Value);
        builder.CloseElement();
        builder.AddMarkupContent(184, "\r\n                ");
        builder.OpenElement(185, "label");
        builder.AddAttribute(186, "class", "bt-check");
        builder.AddAttribute(187, "for", "competition-penalty");
        builder.OpenComponent<InputCheckbox>(188);
        builder.AddComponentParameter(189, "id", "competition-penalty");
        builder.AddComponentParameter(190, "Value", _competition.EnableMissingResultPenalty);
        builder.AddComponentParameter(191, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => _competition.EnableMissingResultPenalty = value));
        builder.AddComponentParameter(192, "ValueExpression", For(() => _competition.EnableMissingResultPenalty));
        builder.CloseComponent();
        builder.AddMarkupContent(193, "\r\n                    ");
        builder.OpenElement(194, "span");
        // Only the flag is stored here; this component computes no score from it.
        builder.AddContent(195, L["Apply -10 penalty for missing result"].Value);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(196, "\r\n\r\n            ");

        // Fees
        builder.OpenElement(197, "fieldset");
        builder.AddAttribute(198, "class", "bt-fieldset");
        builder.OpenElement(199, "legend");
        builder.AddContent(200, L["Fees"].Value);
        builder.CloseElement();
        builder.AddMarkupContent(201, "\r\n                ");
        builder.OpenElement(202, "div");
        builder.AddAttribute(203, "class", "bt-form-grid");

        builder.OpenElement(204, "div");
        builder.AddAttribute(205, "class", "bt-field");
        builder.OpenElement(206, "label");
        builder.AddAttribute(207, "for", "competition-price-eur");
        builder.AddContent(208, L["Competition price EUR"].Value);
        builder.CloseElement();
        builder.AddMarkupContent(209, "\r\n                        ");
        // Nullable, so a blank price is stored as null rather than 0.
        builder.OpenComponent<InputNumber<int?>>(210);
        builder.AddComponentParameter(211, "id", "competition-price-eur");
        builder.AddComponentParameter(212, "Value", _competition.CompetitionPriceEUR);
        builder.AddComponentParameter(213, "ValueChanged", EventCallback.Factory.Create<int?>(this, value => _competition.CompetitionPriceEUR = value));
        builder.AddComponentParameter(214, "ValueExpression", For(() => _competition.CompetitionPriceEUR));
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(215, "\r\n                    ");

        builder.OpenElement(216, "div");
        builder.AddAttribute(217, "class", "bt-field");
        builder.OpenElement(218, "label");
        builder.AddAttribute(219, "for", "competition-price-local");
        builder.AddContent(220, L["Competition price LOCAL"].Value);
        builder.CloseElement();
        builder.AddMarkupContent(221, "\r\n                        ");
        builder.OpenComponent<InputNumber<int?>>(222);
        builder.AddComponentParameter(223, "id", "competition-price-local");
        builder.AddComponentParameter(224, "Value", _competition.CompetitionPriceLocal);
        builder.AddComponentParameter(225, "ValueChanged", EventCallback.Factory.Create<int?>(this, value => _competition.CompetitionPriceLocal = value));
        builder.AddComponentParameter(226, "ValueExpression", For(() => _competition.CompetitionPriceLocal));
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(227, "\r\n\r\n            ");

        // Extras
        builder.OpenElement(228, "fieldset");
        builder.AddAttribute(229, "class", "bt-fieldset");
        builder.OpenElement(230, "legend");
        builder.AddContent(231, L["Extras"].Value);
        builder.CloseElement();
        builder.AddMarkupContent(232, "\r\n                ");
        builder.OpenElement(233, "div");
        builder.AddAttribute(234, "class", "bt-form-grid");

        builder.OpenElement(235, "label");
        builder.AddAttribute(236, "class", "bt-check");
        builder.AddAttribute(237, "for", "competition-camping");
        builder.OpenComponent<InputCheckbox>(238);
        builder.AddComponentParameter(239, "id", "competition-camping");
        builder.AddComponentParameter(240, "Value", _competition.CampingOnSiteAvailable);
        builder.AddComponentParameter(241, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => _competition.CampingOnSiteAvailable = value));
        builder.AddComponentParameter(242, "ValueExpression", For(() => _competition.CampingOnSiteAvailable));
        builder.CloseComponent();
        builder.AddMarkupContent(243, "\r\n                        ");
        builder.OpenElement(244, "span");
        builder.OpenComponent<Icon>(245);
        builder.AddComponentParameter(246, "Name", "tent");
        builder.AddComponentParameter(247, "Class", "bt-icon--sm");
        builder.CloseComponent();
        builder.AddContent(248, " ");
        builder.AddContent(249, L["Camping on site available"].Value);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(250, "\r\n                    ");

        builder.OpenElement(251, "label");
        builder.AddAttribute(252, "class", "bt-check");
        builder.AddAttribute(253, "for", "competition-tshirt");
        builder.OpenComponent<InputCheckbox>(254);
        builder.AddComponentParameter(255, "id", "competition-tshirt");
        builder.AddComponentParameter(256, "Value", _competition.TShirtAvailable);
        // Because this callback re-renders the component, ticking the box shows the T-shirt price
        // fields below at once.
        builder.AddComponentParameter(257, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => _competition.TShirtAvailable = value));
        builder.AddComponentParameter(258, "ValueExpression", For(() => _competition.TShirtAvailable));
        builder.CloseComponent();
        builder.AddMarkupContent(259, "\r\n                        ");
        builder.OpenElement(260, "span");
        builder.OpenComponent<Icon>(261);
        builder.AddComponentParameter(262, "Name", "shirt");
        builder.AddComponentParameter(263, "Class", "bt-icon--sm");
        builder.CloseComponent();
        builder.AddContent(264, " ");
        builder.AddContent(265, L["T-Shirt available"].Value);
        builder.CloseElement();
        builder.CloseElement();
        // Closes the checkbox grid; the conditional price grid below is its sibling inside the
        // same fieldset.
        builder.CloseElement();

        // The price and link fields are rendered only while the flag is true. Unticking hides them
        // but does not clear the values already on the model, so those are saved with it.
        if (_competition.TShirtAvailable)
        {
            builder.OpenElement(266, "div");
            builder.AddAttribute(267, "class", "bt-form-grid mt-3");

            builder.OpenElement(268, "div");
            builder.AddAttribute(269, "class", "bt-field");
            builder.OpenElement(270, "label");
            builder.AddAttribute(271, "for", "competition-tshirt-eur");
            builder.AddContent(272, L["T-Shirt price EUR"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(273, "\r\n                            ");
            builder.OpenComponent<InputNumber<int?>>(274);
            builder.AddComponentParameter(275, "id", "competition-tshirt-eur");
            builder.AddComponentParameter(276, "Value", _competition.TShirtPriceEUR);
            builder.AddComponentParameter(277, "ValueChanged", EventCallback.Factory.Create<int?>(this, value => _competition.TShirtPriceEUR = value));
            builder.AddComponentParameter(278, "ValueExpression", For(() => _competition.TShirtPriceEUR));
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(279, "\r\n                        ");

            builder.OpenElement(280, "div");
            builder.AddAttribute(281, "class", "bt-field");
            builder.OpenElement(282, "label");
            builder.AddAttribute(283, "for", "competition-tshirt-local");
            builder.AddContent(284, L["T-Shirt price LOCAL"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(285, "\r\n                            ");
            builder.OpenComponent<InputNumber<int?>>(286);
            builder.AddComponentParameter(287, "id", "competition-tshirt-local");
            builder.AddComponentParameter(288, "Value", _competition.TShirtPriceLocal);
            builder.AddComponentParameter(289, "ValueChanged", EventCallback.Factory.Create<int?>(this, value => _competition.TShirtPriceLocal = value));
            builder.AddComponentParameter(290, "ValueExpression", For(() => _competition.TShirtPriceLocal));
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(291, "\r\n                        ");

            builder.OpenElement(292, "div");
            builder.AddAttribute(293, "class", "bt-field bt-field--wide");
            builder.OpenElement(294, "label");
            builder.AddAttribute(295, "for", "competition-tshirt-link");
            builder.AddContent(296, L["T-Shirt image url (link to picture)"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(297, "\r\n                            ");
            builder.OpenComponent<InputText>(298);
            builder.AddComponentParameter(299, "id", "competition-tshirt-link");
            builder.AddComponentParameter(300, "type", "url");
            builder.AddComponentParameter(301, "Value", _competition.TShirtLink);
            builder.AddComponentParameter(302, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _competition.TShirtLink = value));
            builder.AddComponentParameter(303, "ValueExpression", For(() => _competition.TShirtLink));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
        }

        // Closes the Extras fieldset opened above the checkboxes.
        builder.CloseElement();
        builder.AddMarkupContent(304, "\r\n\r\n            ");

        // Registration e-mail
        builder.OpenElement(305, "fieldset");
        builder.AddAttribute(306, "class", "bt-fieldset");
        builder.OpenElement(307, "legend");
        builder.AddContent(308, L["Registration e-mail"].Value);
        builder.CloseElement();
        builder.AddMarkupContent(309, "\r\n                ");
        builder.OpenElement(310, "div");
        builder.AddAttribute(311, "class", "bt-form-grid");

        builder.OpenElement(312, "div");
        builder.AddAttribute(313, "class", "bt-field");
        builder.OpenElement(314, "label");
        builder.AddAttribute(315, "for", "competition-footer-en");
        builder.AddContent(316, L["Email template footer english"].Value);
        builder.CloseElement();
        builder.AddMarkupContent(317, "\r\n                        ");
        builder.OpenComponent<InputTextArea>(318);
        builder.AddComponentParameter(319, "id", "competition-footer-en");
        builder.AddComponentParameter(320, "rows", "5");
        builder.AddComponentParameter(321, "Value", _competition.EmailTemplateFooter);
        // Stored as free text exactly as typed; this component does no processing of its own on
        // it.
        builder.AddComponentParameter(322, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _competition.EmailTemplateFooter = value));
        builder.AddComponentParameter(323, "ValueExpression", For(() => _competition.EmailTemplateFooter));
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(324, "\r\n                    ");

        builder.OpenElement(325, "div");
        builder.AddAttribute(326, "class", "bt-field");
        builder.OpenElement(327, "label");
        builder.AddAttribute(328, "for", "competition-footer-local");
        builder.AddContent(329, L["Email template footer local"].Value);
        builder.CloseElement();
        builder.AddMarkupContent(330, "\r\n                        ");
        builder.OpenComponent<InputTextArea>(331);
        builder.AddComponentParameter(332, "id", "competition-footer-local");
        builder.AddComponentParameter(333, "rows", "5");
        builder.AddComponentParameter(334, "Value", _competition.EmailTemplateFooterLocal);
        builder.AddComponentParameter(335, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _competition.EmailTemplateFooterLocal = value));
        builder.AddComponentParameter(336, "ValueExpression", For(() => _competition.EmailTemplateFooterLocal));
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        // Closes the modal body. The footer below stays inside the EditForm, so its submit button
        // still submits the form.
        builder.CloseElement();
        builder.AddMarkupContent(337, "\r\n        ");

        // Footer buttons
        builder.OpenElement(338, "div");
        builder.AddAttribute(339, "class", "bt-modal-footer");
        builder.OpenElement(340, "button");
        // The button type keeps Cancel from submitting the form, so it neither runs validation nor
        // saves.
        builder.AddAttribute(341, "type", "button");
        builder.AddAttribute(342, "class", "btn btn-secondary");
        // Close takes no arguments; the factory wraps it as a mouse-event callback, and the event
        // data is dropped.
        builder.AddAttribute(343, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Close));
        builder.AddContent(344, L["Cancel"].Value);
        builder.CloseElement();
        builder.AddMarkupContent(345, "\r\n            ");
        builder.OpenElement(346, "button");
        // Submitting runs EditForm validation, and HandleValidSubmit runs only if that passes.
        builder.AddAttribute(347, "type", "submit");
        builder.AddAttribute(348, "class", "btn btn-primary");
        builder.OpenComponent<Icon>(349);
        builder.AddComponentParameter(350, "Name", "check");
        builder.CloseComponent();
        builder.AddContent(351, " ");
        builder.AddContent(352, L["Save changes"].Value);
        builder.CloseElement();
        builder.CloseElement();
    }

    private void BuildLanguageOptions(RenderTreeBuilder builder)
    {
        // Each option's value is the entry's Key and its text reads "Value (Key)"; for an entry
        // with key "k" and value "Name" the text is "Name (k)". Options appear in the collection's
        // enumeration order.
        foreach (var language in Countries.Languages)
        {
            builder.OpenElement(117, "option");
            builder.AddAttribute(118, "value", language.Key);
            builder.AddContent(119, language.Value);
            builder.AddContent(120, " (");
            builder.AddContent(121, language.Key);
            builder.AddContent(122, ")");
            builder.CloseElement();
        }
    }

    /// <summary>
    /// An identity helper. AddComponentParameter takes object, so a bare lambda has no type there;
    /// passing it through this method makes the compiler build an
    /// Expression&lt;Func&lt;TValue&gt;&gt; with TValue inferred from the property.
    /// </summary>
    private static Expression<Func<TValue>> For<TValue>(Expression<Func<TValue>> expression) => expression;

    /// <summary>
    /// Remove returns false when the id was absent, and only then is it added. For example, {3}
    /// toggled with 3 becomes {}, and toggled with 5 becomes {3, 5}.
    /// </summary>
    private void Toggle(int definitionId)
    {
        if (!selectedDefinitions.Remove(definitionId))
        {
            selectedDefinitions.Add(definitionId);
        }
    }

    /// <summary>
    /// IsOpen is cleared before the awaits, so the dialog is already marked closed when the service
    /// call starts. If the service throws, OnFormSubmit is not raised and the dialog stays closed.
    /// Id 0 adds the competition with the chosen definitions; any other Id updates it and ignores
    /// the selection.
    /// </summary>
    private async Task HandleValidSubmit()
    {
        IsOpen = false;

        if (_competition.Id == 0)
        {
            await CompetitionService.AddCompetitionAsync(_competition, selectedDefinitions);
        }
        else
        {
            await CompetitionService.UpdateCompetitionAsync(_competition);
        }

        await OnFormSubmit.InvokeAsync(true);
    }

    /// <summary>
    /// Called from the parent through a component reference. The catalogue load is awaited before
    /// IsOpen is set, so a new-competition dialog appears only once its groups are loaded.
    /// StateHasChanged is needed because this call does not come from this component's own event
    /// handlers, and Blazor would not re-render it otherwise.
    /// </summary>
    public async Task Open(Competition competition)
    {
        _competition = competition;
        // A fresh set, so ticks from an earlier dialog never carry into the next new competition.
        selectedDefinitions = [];
        // Disciplines are picked from the catalog when a competition is created.
        groups = competition.Id == 0 ? await CatalogService.GetGroupsAsync() : [];
        IsOpen = true;
        StateHasChanged();
    }

    /// <summary>
    /// Leaves _competition and the selection as they are; the next Open replaces both. Blazor
    /// re-renders after it completes because its callbacks are created with this component as
    /// receiver.
    /// </summary>
    private async Task Close()
    {
        IsOpen = false;
        await OnClose.InvokeAsync();
    }
}
