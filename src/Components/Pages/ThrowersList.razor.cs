/*
 * Lists the entries of the selected competition for users in the Admin or Manager role. LoadAsync
 * fetches the list once and stores every summary figure in fields, while search, payment filter,
 * sort order and the "To Be Paid" column are worked out again on each render from that in-memory
 * list through VisibleThrowers, ApplySort and GetDisplayedDifference. The sort choice is read
 * through JavaScript after the first interactive render and written back on every header click.
 * Each delete or e-mail action asks the shared confirmation dialog first, and RunEmailAsync
 * reports every mail result through that same dialog.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using CompetitionManager.Components.Shared;
using CompetitionManager.Data;

namespace CompetitionManager.Components.Pages;

/// <summary>
/// Served at /throwers. Every query and every new entry uses SelectedCompetitionId from
/// CompetitionPageBase, so the page always shows the one competition the base page has selected.
/// </summary>
[Route("/throwers")]
public class ThrowersList : CompetitionPageBase {
    [Inject] private IStringLocalizer<SharedResource> L { get; set; } = default!;
    [Inject] private IJSRuntime JSRuntime { get; set; } = default!;
    /// <summary>
    /// Used only by AddNew, to read the selected competition's LocalLanguage as the default
    /// nationality for a new entry.
    /// </summary>
    [Inject] private CompetitionService CompetitionService { get; set; } = default!;
    [Inject] private CategoryService CategoryService { get; set; } = default!;
    /// <summary>
    /// Supplies the list, deletion, each kind of e-mail and the EmailEnabled flag. When that flag
    /// is false, every mail button is left out of the markup and an informational notice is shown
    /// instead.
    /// </summary>
    [Inject] private CompetitionThrowerService CompetitionThrowerService { get; set; } = default!;
    /// <summary>
    /// Starts as an entry with an empty Thrower so it is never null. AddNew and EditThrower replace
    /// it before they open the edit modal.
    /// </summary>
    private CompetitionThrower selectedThrower = new () { Thrower = new Thrower() };
    /// <summary>
    /// The three component references are filled only when the authorized content renders, so they
    /// are null before the first render and for users without the roles. That is why the
    /// dialog-based handlers check confirmationDialog and return quietly.
    /// </summary>
    private ThrowerEditModal? throwerEditModal;
    private GeneralEmailModal? generalEmailModal;
    private ConfirmationDialog? confirmationDialog;
    /// <summary>
    /// Null means not loaded yet. The page then shows the Loading component, and throwersCount and
    /// paymentsCount fall back to 0 instead of throwing.
    /// </summary>
    private List<CompetitionThrower>? throwers;
    /// <summary>
    /// LoadSortPreferenceAsync may overwrite this with the stored direction. SortByColumnAsync
    /// flips it on a repeat click and sets it back to true whenever a different column is chosen.
    /// </summary>
    private bool SortAscending { get; set; } = true; // Default to ascending
    /// <summary>
    /// Bound to the search box on every input event, so each keystroke re-renders the table.
    /// VisibleThrowers trims the text before it matches.
    /// </summary>
    private string filter = "";
    /// <summary>
    /// Maps category name to the number of entries in it, including categories with no entries
    /// (count 0). LoadAsync rebuilds it from scratch on each load.
    /// </summary>
    private Dictionary<string, int> categoriesDict = [];
    /// <summary>
    /// Nationality string mapped to its entry count. The country panel lists it with the largest
    /// count first.
    /// </summary>
    private Dictionary<string, int> countryParticipants = [];
    private List<string> countryFlags = [];
    /// <summary>
    /// Keys have the form "&lt;category name&gt; - &lt;size&gt;" and values are entry counts. The
    /// T-shirt panel is left out entirely while this is empty.
    /// </summary>
    private Dictionary<string, int> tshirtDict = [];
    /// <summary>
    /// The same key goes to both the JavaScript getter and setter, so load and save refer to one
    /// stored entry.
    /// </summary>
    private const string SortPreferenceCookieName = "throwers-list-sort";
    /// <summary>
    /// Set only after the first-render load attempt has finished, whether it succeeded or not.
    /// Until then SaveSortPreferenceAsync writes nothing, so an early header click cannot overwrite
    /// the stored choice before it has been read.
    /// </summary>
    private bool sortPreferenceLoaded;
    /// <summary>
    /// Changed directly by the three filter chips. No reload is needed, because VisibleThrowers
    /// reads it on every render.
    /// </summary>
    private PaymentFilter paymentFilter = PaymentFilter.All;
    private int countryCount;
    /// <summary>
    /// Counts only entries whose IsCampingOnSite is true; LoadAsync sets it.
    /// </summary>
    private int campersCount;
    /// <summary>
    /// Sum of GetOutstandingAmount over all entries, so differences within the tolerance add
    /// nothing. The "Missing payments" tile turns red as soon as this is above zero.
    /// </summary>
    private decimal totalDifference;
    /// <summary>
    /// Builds the page as a title plus an AuthorizeView. The authorized branch renders the header,
    /// the three modals, then either Loading or the tiles, toolbar, table and summary panels. The
    /// other branch renders only a header and NotSignedIn. The integer passed with each builder
    /// call is the sequence number Blazor's diff uses to match positions between renders, so each
    /// one must stay fixed for its place in the code.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<PageTitle>(0);
        __builder.AddAttribute(1, "ChildContent", (RenderFragment)((__builder2) =>
        {
            __builder2.AddContent(2, L["Throwers"]);
        }));
        __builder.CloseComponent();
        __builder.AddMarkupContent(3, "\r\n\r\n");
        __builder.OpenComponent<AuthorizeView>(4);
        // AuthorizeView treats this as a comma-separated role list: a user in either role sees the
        // Authorized content.
        __builder.AddComponentParameter(5, "Roles", "Admin, Manager");
        __builder.AddAttribute(6, "Authorized", (RenderFragment<AuthenticationState>)((context) => (__builder2) =>
        {
            __builder2.OpenComponent<PageHeader>(7);
            __builder2.AddComponentParameter(8, "Tag", L["Management"].Value);
            __builder2.AddComponentParameter(9, "Title", L["Throwers"].Value);
            // The header's action slot holds the add button, which calls AddNew to open the edit
            // modal with a blank entry.
            __builder2.AddAttribute(10, "Actions", (RenderFragment)((__builder3) =>
            {
                __builder3.OpenElement(11, "button");
                __builder3.AddAttribute(12, "class", "btn btn-primary");
                __builder3.AddAttribute(13, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AddNew));
                __builder3.OpenComponent<Icon>(14);
                __builder3.AddComponentParameter(15, "Name", "user-plus");
                __builder3.CloseComponent();
                __builder3.AddContent(16, " ");
                __builder3.AddContent(17, L["Add New Thrower"]);
                __builder3.CloseElement();
            }));
            __builder2.CloseComponent();
            __builder2.AddMarkupContent(18, "\r\n\r\n        ");
            __builder2.OpenComponent<GeneralEmailModal>(19);
            // Sending from the general e-mail modal passes its content to HandleSendGeneralEmails.
            // That handler hands both message texts to SendEmails, which asks for confirmation
            // before mailing everyone in the list.
            __builder2.AddComponentParameter(20, "OnSend", EventCallback.Factory.Create<GeneralEmailModal.GeneralEmailContent>(this, HandleSendGeneralEmails));
            __builder2.AddComponentReferenceCapture(21, __value => generalEmailModal = (GeneralEmailModal)__value);
            __builder2.CloseComponent();
            __builder2.AddMarkupContent(22, "\r\n        ");
            __builder2.OpenComponent<ThrowerEditModal>(23);
            // Closing and submitting the edit modal both invoke ReloadAsync, the same callback
            // DeleteThrower uses after a removal. The counts, dictionaries and totals are stored
            // fields rather than computed on render, so they only change when a load runs.
            __builder2.AddComponentParameter(24, "OnClose", EventCallback.Factory.Create(this, ReloadAsync));
            __builder2.AddComponentParameter(25, "OnFormSubmit", EventCallback.Factory.Create(this, ReloadAsync));
            __builder2.AddComponentReferenceCapture(26, __value => throwerEditModal = (ThrowerEditModal)__value);
            __builder2.CloseComponent();
            __builder2.AddMarkupContent(27, "\r\n        ");
            // Takes no parameters. It is driven only through ShowAsync on the captured reference,
            // which returns whether the user confirmed.
            __builder2.OpenComponent<ConfirmationDialog>(28);
            __builder2.AddComponentReferenceCapture(29, __value => confirmationDialog = (ConfirmationDialog)__value);
            __builder2.CloseComponent();

            // Until LoadAsync has assigned the list, only the Loading component renders below the
            // modals.
            if (throwers == null)
            {
                __builder2.OpenComponent<Loading>(30);
                __builder2.CloseComponent();
            }
            else
            {
                __builder2.OpenElement(31, "div");
                __builder2.AddAttribute(32, "class", "bt-grid bt-grid--stats mb-4");
                __builder2.OpenElement(33, "div");
                __builder2.AddAttribute(34, "class", "bt-stat bt-stat--accent");
                __builder2.OpenElement(35, "span");
                __builder2.AddAttribute(36, "class", "bt-stat-label");
                __builder2.AddContent(37, L["Throwers"]);
                __builder2.CloseElement();
                __builder2.AddMarkupContent(38, "\r\n                    ");
                __builder2.OpenElement(39, "span");
                __builder2.AddAttribute(40, "class", "bt-stat-value");
                __builder2.AddAttribute(41, "data-testid", "throwers-count");
                // Total number of entries. Like the other tiles it ignores the search text and the
                // payment filter.
                __builder2.AddContent(42, throwersCount);
                __builder2.CloseElement();
                __builder2.CloseElement();
                __builder2.AddMarkupContent(43, "\r\n                ");
                __builder2.OpenElement(44, "div");
                __builder2.AddAttribute(45, "class", "bt-stat");
                __builder2.OpenElement(46, "span");
                __builder2.AddAttribute(47, "class", "bt-stat-label");
                __builder2.AddContent(48, L["Paid"]);
                __builder2.CloseElement();
                __builder2.AddMarkupContent(49, "\r\n                    ");
                __builder2.OpenElement(50, "span");
                __builder2.AddAttribute(51, "class", "bt-stat-value");
                // Shows "paid / total", both counted over the whole loaded list.
                __builder2.AddContent(52, paymentsCount);
                __builder2.OpenElement(53, "small");
                __builder2.AddContent(54, " / ");
                __builder2.AddContent(55, throwersCount);
                __builder2.CloseElement();
                __builder2.CloseElement();
                __builder2.CloseElement();
                __builder2.AddMarkupContent(56, "\r\n                ");
                __builder2.OpenElement(57, "div");
                __builder2.AddAttribute(58, "class", "bt-stat");
                __builder2.OpenElement(59, "span");
                __builder2.AddAttribute(60, "class", "bt-stat-label");
                __builder2.AddContent(61, L["Missing payments"]);
                __builder2.CloseElement();
                __builder2.AddMarkupContent(62, "\r\n                    ");
                __builder2.OpenElement(63, "span");
                // The red class applies only when totalDifference is positive. The "0.##" format drops
                // trailing zeros, so 15.50 displays as "15.5" and 15.00 as "15".
                __builder2.AddAttribute(64, "class", "bt-stat-value " + (totalDifference > 0 ? "text-red" : null));
                __builder2.AddContent(65, $"{totalDifference:0.##}");
                __builder2.CloseElement();
                __builder2.CloseElement();
                __builder2.AddMarkupContent(66, "\r\n                ");
                __builder2.OpenElement(67, "div");
                __builder2.AddAttribute(68, "class", "bt-stat");
                __builder2.OpenElement(69, "span");
                __builder2.AddAttribute(70, "class", "bt-stat-label");
                __builder2.AddContent(71, L["Countries"]);
                __builder2.CloseElement();
                __builder2.AddMarkupContent(72, "\r\n                    ");
                __builder2.OpenElement(73, "span");
                __builder2.AddAttribute(74, "class", "bt-stat-value");
                // Number of distinct Nationality strings, as computed in LoadAsync.
                __builder2.AddContent(75, countryCount);
                __builder2.CloseElement();
                __builder2.CloseElement();
                __builder2.AddMarkupContent(76, "\r\n                ");
                __builder2.OpenElement(77, "div");
                __builder2.AddAttribute(78, "class", "bt-stat");
                __builder2.OpenElement(79, "span");
                __builder2.AddAttribute(80, "class", "bt-stat-label");
                __builder2.AddContent(81, L["Campers"]);
                __builder2.CloseElement();
                __builder2.AddMarkupContent(82, "\r\n                    ");
                __builder2.OpenElement(83, "span");
                __builder2.AddAttribute(84, "class", "bt-stat-value");
                __builder2.AddContent(85, campersCount);
                __builder2.CloseElement();
                __builder2.CloseElement();
                __builder2.CloseElement();
                __builder2.OpenElement(86, "div");
                __builder2.AddAttribute(87, "class", "bt-toolbar");
                __builder2.OpenElement(88, "div");
                __builder2.AddAttribute(89, "class", "bt-search");
                __builder2.OpenComponent<Icon>(90);
                __builder2.AddComponentParameter(91, "Name", "search");
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(92, "\r\n                    ");
                __builder2.OpenElement(93, "label");
                __builder2.AddAttribute(94, "for", "throwers-search");
                __builder2.AddAttribute(95, "class", "visually-hidden");
                __builder2.AddContent(96, L["Search"]);
                __builder2.CloseElement();
                __builder2.AddMarkupContent(97, "\r\n                    ");
                __builder2.OpenElement(98, "input");
                __builder2.AddAttribute(99, "id", "throwers-search");
                __builder2.AddAttribute(100, "type", "search");
                __builder2.AddAttribute(101, "placeholder", L["Search by name, club or e-mail"]);
                __builder2.AddAttribute(102, "autocomplete", "off");
                // The value and oninput pair is a two-way binding that updates filter on each input
                // event rather than on change.
                __builder2.AddAttribute(103, "value", BindConverter.FormatValue(filter));
                __builder2.AddAttribute(104, "oninput", EventCallback.Factory.CreateBinder(this, __value => filter = __value, filter));
                __builder2.SetUpdatesAttributeName("value");
                __builder2.CloseElement();
                __builder2.CloseElement();
                __builder2.AddMarkupContent(105, "\r\n                ");
                __builder2.OpenElement(106, "div");
                __builder2.AddAttribute(107, "class", "bt-chips mb-0");
                __builder2.AddAttribute(108, "role", "group");
                __builder2.AddAttribute(109, "aria-label", L["Filter"]);
                __builder2.OpenElement(110, "button");
                __builder2.AddAttribute(111, "type", "button");
                __builder2.AddAttribute(112, "class", "bt-chip");
                __builder2.AddAttribute(113, "data-testid", "filter-all");
                // The bool is rendered as a lowercase "true" or "false", the form that aria-pressed
                // expects.
                __builder2.AddAttribute(114, "aria-pressed", (paymentFilter == PaymentFilter.All).ToString().ToLowerInvariant());
                // Clicking a chip only sets paymentFilter. The re-render that follows the event
                // re-evaluates VisibleThrowers with the new value.
                __builder2.AddAttribute(115, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => paymentFilter = PaymentFilter.All));
                __builder2.AddContent(116, L["All"]);
                __builder2.CloseElement();
                __builder2.AddMarkupContent(117, "\r\n                    ");
                __builder2.OpenElement(118, "button");
                __builder2.AddAttribute(119, "type", "button");
                __builder2.AddAttribute(120, "class", "bt-chip");
                __builder2.AddAttribute(121, "data-testid", "filter-unpaid");
                __builder2.AddAttribute(122, "aria-pressed", (paymentFilter == PaymentFilter.Unpaid).ToString().ToLowerInvariant());
                __builder2.AddAttribute(123, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => paymentFilter = PaymentFilter.Unpaid));
                __builder2.AddContent(124, L["Unpaid"]);
                __builder2.AddContent(125, " ");
                __builder2.OpenElement(126, "small");
                // The unpaid count is throwersCount minus paymentsCount over the whole list, not over
                // the rows currently visible.
                __builder2.AddContent(127, throwersCount - paymentsCount);
                __builder2.CloseElement();
                __builder2.CloseElement();
                __builder2.AddMarkupContent(128, "\r\n                    ");
                __builder2.OpenElement(129, "button");
                __builder2.AddAttribute(130, "type", "button");
                __builder2.AddAttribute(131, "class", "bt-chip");
                __builder2.AddAttribute(132, "data-testid", "filter-paid");
                __builder2.AddAttribute(133, "aria-pressed", (paymentFilter == PaymentFilter.Paid).ToString().ToLowerInvariant());
                __builder2.AddAttribute(134, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => paymentFilter = PaymentFilter.Paid));
                __builder2.AddContent(135, L["Paid"]);
                __builder2.AddContent(136, " ");
                __builder2.OpenElement(137, "small");
                __builder2.AddContent(138, paymentsCount);
                __builder2.CloseElement();
                __builder2.CloseElement();
                __builder2.CloseElement();

                // The bulk mail buttons appear only when the service reports e-mail as enabled;
                // otherwise the notice below is shown in their place.
                if (CompetitionThrowerService.EmailEnabled)
                {
                    __builder2.OpenElement(139, "div");
                    __builder2.AddAttribute(140, "class", "bt-actions ms-lg-auto");
                    __builder2.OpenElement(141, "button");
                    __builder2.AddAttribute(142, "class", "btn btn-secondary btn-sm");
                    // Sends the unpaid-fee e-mail to every unpaid entry after one confirmation.
                    __builder2.AddAttribute(143, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SendEmailsToUnpaid));
                    __builder2.OpenComponent<Icon>(144);
                    __builder2.AddComponentParameter(145, "Name", "coins");
                    __builder2.CloseComponent();
                    __builder2.AddContent(146, " ");
                    __builder2.AddContent(147, L["Send Emails to Unpaid Throwers"]);
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(148, "\r\n                        ");
                    __builder2.OpenElement(149, "button");
                    __builder2.AddAttribute(150, "class", "btn btn-secondary btn-sm");
                    // Only opens the general e-mail modal; the actual sending starts from that modal's
                    // OnSend callback.
                    __builder2.AddAttribute(151, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenGeneralEmailModal));
                    __builder2.OpenComponent<Icon>(152);
                    __builder2.AddComponentParameter(153, "Name", "mail");
                    __builder2.CloseComponent();
                    __builder2.AddContent(154, " ");
                    __builder2.AddContent(155, L["Send Emails"]);
                    __builder2.CloseElement();
                    __builder2.CloseElement();
                }

                __builder2.CloseElement();

                if (!CompetitionThrowerService.EmailEnabled)
                {
                    __builder2.OpenElement(156, "div");
                    __builder2.AddAttribute(157, "class", "alert alert-info");
                    __builder2.AddAttribute(158, "role", "status");
                    __builder2.AddAttribute(159, "data-testid", "emails-disabled");
                    __builder2.OpenComponent<Icon>(160);
                    __builder2.AddComponentParameter(161, "Name", "mail");
                    __builder2.CloseComponent();
                    __builder2.AddContent(162, " ");
                    __builder2.OpenElement(163, "span");
                    __builder2.AddContent(164, L["E-mails are turned off in the configuration (SmtpSettings:Enabled). Registrations work, but no e-mails are sent."]);
                    __builder2.CloseElement();
                    __builder2.CloseElement();
                }

                // An empty list shows the EmptyState in place of the table. The category, T-shirt and
                // country panels after this branch still render, so the category names appear with a
                // count of 0.
                if (throwers.Count == 0)
                {
                    __builder2.OpenComponent<EmptyState>(165);
                    __builder2.AddComponentParameter(166, "IconName", "users");
                    __builder2.AddComponentParameter(167, "Title", L["No throwers registered yet."].Value);
                    __builder2.CloseComponent();
                }
                else
                {
                    __builder2.OpenElement(168, "div");
                    __builder2.AddAttribute(169, "class", "table-responsive");
                    __builder2.OpenElement(170, "table");
                    __builder2.AddAttribute(171, "class", "table");
                    __builder2.AddAttribute(172, "data-testid", "throwers-table");
                    __builder2.OpenElement(173, "thead");
                    __builder2.OpenElement(174, "tr");
                    __builder2.OpenElement(175, "th");
                    __builder2.AddAttribute(176, "scope", "col");
                    // Each header cell renders through SortButton. The first argument is the column that
                    // ApplySort uses, and the second is the header text.
                    __builder2.AddContent(177, SortButton(SortColumn.StartNumber, "#"));
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(178, "\r\n                                ");
                    __builder2.OpenElement(179, "th");
                    __builder2.AddAttribute(180, "scope", "col");
                    // The "Thrower" header sorts by surname, with first name as the tie-break, even though
                    // the cell shows first name first.
                    __builder2.AddContent(181, SortButton(SortColumn.Surname, L["Thrower"]));
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(182, "\r\n                                ");
                    __builder2.OpenElement(183, "th");
                    __builder2.AddAttribute(184, "scope", "col");
                    __builder2.AddContent(185, SortButton(SortColumn.Nationality, L["Nationality"]));
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(186, "\r\n                                ");
                    __builder2.OpenElement(187, "th");
                    __builder2.AddAttribute(188, "scope", "col");
                    __builder2.AddContent(189, SortButton(SortColumn.ClubName, L["Club Name"]));
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(190, "\r\n                                ");
                    __builder2.OpenElement(191, "th");
                    __builder2.AddAttribute(192, "scope", "col");
                    __builder2.AddContent(193, SortButton(SortColumn.CampingOnSite, L["Camping"]));
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(194, "\r\n                                ");
                    __builder2.OpenElement(195, "th");
                    __builder2.AddAttribute(196, "scope", "col");
                    __builder2.AddContent(197, SortButton(SortColumn.TShirt, L["T-Shirt"]));
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(198, "\r\n                                ");
                    __builder2.OpenElement(199, "th");
                    __builder2.AddAttribute(200, "scope", "col");
                    __builder2.AddContent(201, SortButton(SortColumn.Payment, L["Is paid (amount)"]));
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(202, "\r\n                                ");
                    __builder2.OpenElement(203, "th");
                    __builder2.AddAttribute(204, "scope", "col");
                    __builder2.AddAttribute(205, "class", "text-end");
                    // This header sorts by GetDisplayedDifference, the same value shown in the cells of
                    // its column.
                    __builder2.AddContent(206, SortButton(SortColumn.ToBePaid, L["To Be Paid"]));
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(207, "\r\n                                ");
                    __builder2.OpenElement(208, "th");
                    __builder2.AddAttribute(209, "scope", "col");
                    __builder2.AddContent(210, SortButton(SortColumn.Note, L["Note"]));
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(211, "\r\n                                ");
                    __builder2.OpenElement(212, "th");
                    __builder2.AddAttribute(213, "scope", "col");
                    __builder2.AddAttribute(214, "class", "text-end bt-actions-col");
                    __builder2.AddContent(215, L["Actions"]);
                    __builder2.CloseElement();
                    __builder2.CloseElement();
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(216, "\r\n                        ");
                    __builder2.OpenElement(217, "tbody");

                    // Rows come from VisibleThrowers, which applies filter, search and sort on
                    // each render. The difference and its highlight flag are computed once per
                    // row and reused for both the cell text and its class.
                    foreach (var thrower in VisibleThrowers)
                    {
                        var displayedDifference = GetDisplayedDifference(thrower);
                        var highlightDifference = ShouldHighlightDifference(thrower, displayedDifference);

                        __builder2.OpenElement(218, "tr");
                        __builder2.AddAttribute(219, "data-testid", "thrower-row-" + thrower.StartingNumber);
                        __builder2.OpenElement(220, "td");
                        __builder2.OpenElement(221, "span");
                        __builder2.AddAttribute(222, "class", "bt-startno");
                        // "D3" pads the start number to at least three digits: 7 becomes "007", while 1234
                        // stays "1234".
                        __builder2.AddContent(223, thrower.StartingNumber.ToString("D3"));
                        __builder2.CloseElement();
                        __builder2.CloseElement();
                        __builder2.AddMarkupContent(224, "\r\n                                    ");
                        __builder2.OpenElement(225, "td");
                        __builder2.OpenElement(226, "span");
                        __builder2.AddAttribute(227, "class", "bt-person");
                        __builder2.OpenElement(228, "strong");
                        __builder2.AddContent(229, thrower.Thrower.Name);
                        __builder2.AddContent(230, " ");
                        __builder2.AddContent(231, thrower.Thrower.Surname);
                        __builder2.CloseElement();
                        __builder2.AddMarkupContent(232, "\r\n                                            ");
                        __builder2.OpenElement(233, "small");
                        __builder2.OpenElement(234, "a");
                        __builder2.AddAttribute(235, "class", "num");
                        // Links to the person's record by ThrowerId and shows the person's Code as the link
                        // text.
                        __builder2.AddAttribute(236, "href", $"thrower-database/{thrower.ThrowerId}");
                        __builder2.AddAttribute(237, "data-testid", "thrower-code");
                        __builder2.AddContent(238, thrower.Thrower.Code);
                        __builder2.CloseElement();
                        __builder2.CloseElement();

                        // The nickname line is rendered only for a non-empty
                        // nickname, wrapped in low and high quotation marks.
                        if (!string.IsNullOrEmpty(thrower.Thrower.Nickname))
                        {
                            __builder2.OpenElement(239, "small");
                            __builder2.AddMarkupContent(240, "„");
                            __builder2.AddContent(241, thrower.Thrower.Nickname);
                            __builder2.AddMarkupContent(242, "“");
                            __builder2.CloseElement();
                        }

                        // The e-mail line is left out when the address is
                        // null or empty.
                        if (!string.IsNullOrEmpty(thrower.Thrower.Email))
                        {
                            __builder2.OpenElement(243, "small");
                            __builder2.AddContent(244, thrower.Thrower.Email);
                            __builder2.CloseElement();
                        }

                        // A missing category renders an empty small element instead of throwing, thanks to the
                        // null-conditional access.
                        __builder2.OpenElement(245, "small");
                        __builder2.AddContent(246, thrower.Category?.Name);
                        __builder2.CloseElement();
                        __builder2.CloseElement();
                        __builder2.CloseElement();
                        __builder2.AddMarkupContent(247, "\r\n                                    ");
                        __builder2.OpenElement(248, "td");
                        __builder2.OpenElement(249, "span");
                        __builder2.AddAttribute(250, "class", "bt-nat");
                        __builder2.OpenComponent<Flag>(251);
                        // The same nationality string feeds the Flag component and the visible text beside it.
                        __builder2.AddComponentParameter(252, "Code", thrower.Thrower.Nationality);
                        __builder2.CloseComponent();
                        __builder2.AddContent(253, " ");
                        __builder2.AddContent(254, thrower.Thrower.Nationality);
                        __builder2.CloseElement();
                        __builder2.CloseElement();
                        __builder2.AddMarkupContent(255, "\r\n                                    ");
                        __builder2.OpenElement(256, "td");
                        __builder2.AddContent(257, thrower.Thrower.ClubName);
                        __builder2.CloseElement();
                        __builder2.AddMarkupContent(258, "\r\n                                    ");
                        __builder2.OpenElement(259, "td");

                        // Camping shows a localized "Yes" badge, otherwise a
                        // dash.
                        if (thrower.IsCampingOnSite)
                        {
                            __builder2.OpenElement(260, "span");
                            __builder2.AddAttribute(261, "class", "bt-badge bt-badge--ok");
                            __builder2.AddContent(262, L["Yes"]);
                            __builder2.CloseElement();
                        }
                        else
                        {
                            __builder2.AddMarkupContent(263, "<span class=\"text-steel\">—</span>");
                        }

                        __builder2.CloseElement();
                        __builder2.AddMarkupContent(264, "\r\n                                    ");
                        __builder2.OpenElement(265, "td");

                        if (thrower.WantTShirt)
                        {
                            __builder2.OpenElement(266, "span");
                            __builder2.AddAttribute(267, "class", "bt-badge bt-badge--ok");
                            // Shows the chosen size when there is one, and a localized "Yes" when a T-shirt is
                            // wanted without a size.
                            __builder2.AddContent(268, thrower.TShirtSize ?? L["Yes"]);
                            __builder2.CloseElement();
                        }
                        else
                        {
                            __builder2.AddMarkupContent(269, "<span class=\"text-steel\">—</span>");
                        }

                        __builder2.CloseElement();
                        __builder2.AddMarkupContent(270, "\r\n                                    ");
                        __builder2.OpenElement(271, "td");

                        // The badge reflects only the PaymentDone flag,
                        // independent of the amount.
                        if (thrower.PaymentDone)
                        {
                            __builder2.OpenElement(272, "span");
                            __builder2.AddAttribute(273, "class", "bt-badge bt-badge--ok");
                            __builder2.OpenComponent<Icon>(274);
                            __builder2.AddComponentParameter(275, "Name", "check");
                            __builder2.AddComponentParameter(276, "Class", "bt-icon--sm");
                            __builder2.CloseComponent();
                            __builder2.AddContent(277, " ");
                            __builder2.AddContent(278, L["Yes"]);
                            __builder2.CloseElement();
                        }
                        else
                        {
                            __builder2.OpenElement(279, "span");
                            __builder2.AddAttribute(280, "class", "bt-badge bt-badge--red");
                            __builder2.AddContent(281, L["No"]);
                            __builder2.CloseElement();
                        }

                        // The paid amount is shown whenever it has a value, even
                        // when PaymentDone is false.
                        if (thrower.Payment.HasValue)
                        {
                            __builder2.OpenElement(282, "span");
                            __builder2.AddAttribute(283, "class", "num ms-1");
                            __builder2.AddContent(284, thrower.Payment);
                            __builder2.CloseElement();
                        }

                        __builder2.CloseElement();
                        __builder2.AddMarkupContent(285, "\r\n                                    ");
                        __builder2.OpenElement(286, "td");
                        // Red only when the difference exceeds the tolerance for this payment, otherwise
                        // steel. A paid entry with Payment 30 and a difference of 1.5 stays steel, because the
                        // tolerance below 200 is 2.
                        __builder2.AddAttribute(287, "class", "text-end num fs-5 " + (highlightDifference ? "text-red" : "text-steel"));
                        __builder2.AddContent(288, $"{displayedDifference:0.##}");
                        __builder2.CloseElement();
                        __builder2.AddMarkupContent(289, "\r\n                                    ");
                        __builder2.OpenElement(290, "td");

                        // Only a marker is shown in the cell; the full note text
                        // is the hover title.
                        if (!string.IsNullOrEmpty(thrower.Note))
                        {
                            __builder2.OpenElement(291, "span");
                            __builder2.AddAttribute(292, "class", "bt-note-indicator");
                            __builder2.AddAttribute(293, "title", thrower.Note);
                            __builder2.OpenComponent<Icon>(294);
                            __builder2.AddComponentParameter(295, "Name", "note");
                            __builder2.AddComponentParameter(296, "Title", thrower.Note);
                            __builder2.CloseComponent();
                            __builder2.CloseElement();
                        }

                        __builder2.CloseElement();
                        __builder2.AddMarkupContent(297, "\r\n                                    ");
                        __builder2.OpenElement(298, "td");
                        __builder2.AddAttribute(299, "class", "bt-actions-col");
                        __builder2.OpenElement(300, "div");
                        __builder2.AddAttribute(301, "class", "bt-row-actions");
                        __builder2.OpenElement(302, "button");
                        __builder2.AddAttribute(303, "class", "btn btn-secondary btn-icon btn-sm");
                        // Each loop iteration has its own thrower variable, so every row's buttons act on that
                        // row's entry.
                        __builder2.AddAttribute(304, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => EditThrower(thrower)));
                        __builder2.AddAttribute(305, "title", L["Edit"]);
                        __builder2.AddAttribute(306, "aria-label", L["Edit"] + " " + thrower.Thrower.Name + " " + thrower.Thrower.Surname);
                        __builder2.OpenComponent<Icon>(307);
                        __builder2.AddComponentParameter(308, "Name", "edit");
                        __builder2.CloseComponent();
                        __builder2.CloseElement();

                        if (CompetitionThrowerService.EmailEnabled)
                        {
                            __builder2.OpenElement(309, "button");
                            __builder2.AddAttribute(310, "class", "btn btn-secondary btn-icon btn-sm");
                            __builder2.AddAttribute(311, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SendEmail(thrower)));
                            __builder2.AddAttribute(312, "title", L["Send registration email"]);
                            __builder2.AddAttribute(313, "aria-label", L["Send registration email"]);
                            __builder2.OpenComponent<Icon>(314);
                            __builder2.AddComponentParameter(315, "Name", "mail");
                            __builder2.CloseComponent();
                            __builder2.CloseElement();
                        }

                        // The per-row unpaid e-mail button appears only when
                        // e-mail is enabled and the entry is not marked as
                        // paid.
                        if (CompetitionThrowerService.EmailEnabled && !thrower.PaymentDone)
                        {
                            __builder2.OpenElement(316, "button");
                            __builder2.AddAttribute(317, "class", "btn btn-secondary btn-icon btn-sm");
                            __builder2.AddAttribute(318, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SendUnpaidEmail(thrower)));
                            __builder2.AddAttribute(319, "title", L["Send unpaid email"]);
                            __builder2.AddAttribute(320, "aria-label", L["Send unpaid email"]);
                            __builder2.OpenComponent<Icon>(321);
                            __builder2.AddComponentParameter(322, "Name", "coins");
                            __builder2.CloseComponent();
                            __builder2.CloseElement();
                        }

                        __builder2.OpenElement(323, "button");
                        __builder2.AddAttribute(324, "class", "btn btn-outline-danger btn-icon btn-sm");
                        // Only the Id is passed; DeleteThrower asks for confirmation before anything is
                        // removed.
                        __builder2.AddAttribute(325, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DeleteThrower(thrower.Id)));
                        __builder2.AddAttribute(326, "title", L["Delete"]);
                        __builder2.AddAttribute(327, "aria-label", L["Delete"] + " " + thrower.Thrower.Name + " " + thrower.Thrower.Surname);
                        __builder2.OpenComponent<Icon>(328);
                        __builder2.AddComponentParameter(329, "Name", "trash");
                        __builder2.CloseComponent();
                        __builder2.CloseElement();
                        __builder2.CloseElement();
                        __builder2.CloseElement();
                        __builder2.CloseElement();
                    }

                    __builder2.CloseElement();
                    __builder2.CloseElement();
                    __builder2.CloseElement();
                }
                // The summary panels render whether or not the list is empty.
                __builder2.OpenElement(330, "div");
                __builder2.AddAttribute(331, "class", "bt-grid bt-grid--2");
                __builder2.OpenElement(332, "div");
                __builder2.AddAttribute(333, "class", "bt-panel bt-cut");
                __builder2.OpenElement(334, "h3");
                __builder2.AddContent(335, L["Categories"]);
                __builder2.CloseElement();
                __builder2.AddMarkupContent(336, "\r\n                        ");
                __builder2.OpenElement(337, "ul");
                __builder2.AddAttribute(338, "class", "bt-list");

                // Lists every category with its count in the order the dictionary yields,
                // which for a freshly filled dictionary with no removals is the order
                // CategoryService returned.
                foreach (var category in categoriesDict)
                {
                    __builder2.OpenElement(339, "li");
                    __builder2.OpenElement(340, "span");
                    __builder2.AddContent(341, category.Key);
                    __builder2.CloseElement();
                    __builder2.AddContent(342, " ");
                    __builder2.OpenElement(343, "strong");
                    __builder2.AddContent(344, category.Value);
                    __builder2.CloseElement();
                    __builder2.CloseElement();
                }

                __builder2.CloseElement();

                // The T-shirt panel is shown only when at least one entry has a size. It
                // is ordered by key, so sizes group under their category name.
                if (tshirtDict.Count > 0)
                {
                    __builder2.OpenElement(345, "h3");
                    __builder2.AddAttribute(346, "class", "mt-4");
                    __builder2.AddContent(347, L["T-shirts:"]);
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(348, "\r\n                            ");
                    __builder2.OpenElement(349, "ul");
                    __builder2.AddAttribute(350, "class", "bt-list");

                    foreach (var tshirt in tshirtDict.OrderBy(t => t.Key))
                    {
                        __builder2.OpenElement(351, "li");
                        __builder2.OpenElement(352, "span");
                        __builder2.AddContent(353, tshirt.Key);
                        __builder2.CloseElement();
                        __builder2.AddContent(354, " ");
                        __builder2.OpenElement(355, "strong");
                        __builder2.AddContent(356, tshirt.Value);
                        __builder2.CloseElement();
                        __builder2.CloseElement();
                    }

                    __builder2.CloseElement();
                }

                __builder2.CloseElement();
                __builder2.AddMarkupContent(357, "\r\n                    ");
                __builder2.OpenElement(358, "div");
                __builder2.AddAttribute(359, "class", "bt-panel bt-cut");
                __builder2.OpenElement(360, "h3");
                __builder2.AddContent(361, L["Throwers by country:"]);
                __builder2.CloseElement();
                __builder2.AddMarkupContent(362, "\r\n                        ");
                __builder2.OpenElement(363, "ul");
                __builder2.AddAttribute(364, "class", "bt-list");

                // Countries are ordered from most to fewest entries.
                foreach (var item in countryParticipants.OrderByDescending(p => p.Value))
                {
                    __builder2.OpenElement(365, "li");
                    __builder2.OpenElement(366, "span");
                    __builder2.AddAttribute(367, "class", "bt-nat");
                    __builder2.OpenComponent<Flag>(368);
                    __builder2.AddComponentParameter(369, "Code", item.Key);
                    __builder2.CloseComponent();
                    __builder2.AddContent(370, " ");
                    __builder2.AddContent(371, item.Key);
                    __builder2.CloseElement();
                    __builder2.AddContent(372, " ");
                    __builder2.OpenElement(373, "strong");
                    __builder2.AddContent(374, item.Value);
                    __builder2.CloseElement();
                    __builder2.CloseElement();
                }

                __builder2.CloseElement();
                __builder2.CloseElement();
                __builder2.CloseElement();
            }
        }));
        // Users without either role see the page title, a header and the NotSignedIn component,
        // with none of the list.
        __builder.AddAttribute(375, "NotAuthorized", (RenderFragment<AuthenticationState>)((context) => (__builder2) =>
        {
            __builder2.OpenComponent<PageHeader>(376);
            __builder2.AddComponentParameter(377, "Title", L["Throwers"].Value);
            __builder2.CloseComponent();
            __builder2.AddMarkupContent(378, "\r\n        ");
            __builder2.OpenComponent<NotSignedIn>(379);
            __builder2.CloseComponent();
        }));
        __builder.CloseComponent();
    }
    /// <summary>
    /// An auto-property whose default is StartNumber, the first member of SortColumn. ApplySort's
    /// fallback arm sorts by start number.
    /// </summary>
    private SortColumn CurrentSortColumn
    {
        get;
        set;
    }

    /// <summary>
    /// Treats a not-yet-loaded list as empty so that sorting never meets null.
    /// </summary>
    private IEnumerable<CompetitionThrower> SortedThrowers
    {
        get
        {
            var source = throwers ?? [];
            return ApplySort(source);
        }
    }
    /// <summary>
    /// The payment test works by comparing flags. With Paid, (true == PaymentDone) keeps paid
    /// entries. With Unpaid, (false == PaymentDone) keeps unpaid ones. With All, every entry
    /// passes. The search then matches the padded start number as plain text, so "07" finds 007,
    /// 070 and 107. It also matches name, surname, nickname, club and e-mail joined with spaces,
    /// ignoring case. This runs lazily, once per render.
    /// </summary>
    private IEnumerable<CompetitionThrower> VisibleThrowers => SortedThrowers.Where(t => {
        if (paymentFilter == PaymentFilter.All
            || (paymentFilter == PaymentFilter.Paid) == t.PaymentDone) {
            return string.IsNullOrWhiteSpace(filter)
                   || t.StartingNumber.ToString("D3").Contains(filter.Trim())
                   || $"{t.Thrower.Name} {t.Thrower.Surname} {t.Thrower.Nickname} {t.Thrower.ClubName} {t.Thrower.Email}"
                       .Contains(filter.Trim(), StringComparison.OrdinalIgnoreCase);
        }
        return false;
    });

    /// <summary>
    /// Returns a fragment that renders a SortHeader marked active when the column is the current
    /// one. Its click calls SortByColumnAsync for that column. The fixed sequence numbers are fine
    /// because each fragment renders separately inside its own header cell.
    /// </summary>
    private RenderFragment SortButton(SortColumn column, string text)
    {
        return __builder =>
        {
            __builder.OpenComponent<SortHeader>(380);
            __builder.AddComponentParameter(381, "Text", text);
            __builder.AddComponentParameter(382, "Active", CurrentSortColumn == column);
            __builder.AddComponentParameter(383, "Ascending", SortAscending);
            __builder.AddComponentParameter(384, "OnClick", EventCallback.Factory.Create(this, () => SortByColumnAsync(column)));
            __builder.CloseComponent();
        };
    }

    /// <summary>
    /// Both counts read 0 while the list is null, so the tiles and chips can render before loading.
    /// </summary>
    int throwersCount => throwers?.Count ?? 0;
    int paymentsCount => throwers?.Count(t => t.PaymentDone) ?? 0;

    /// <summary>
    /// The stored sort choice is read through JavaScript interop, which is only available once the
    /// component has rendered interactively, so it is done on the first render. StateHasChanged is
    /// then needed to redraw the table in the restored order.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            await LoadSortPreferenceAsync();
            sortPreferenceLoaded = true;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Fetches all entries of the selected competition and derives every stored figure from that
    /// one list, so they stay consistent with each other. Nothing here depends on the search text,
    /// the filter or the sort.
    /// </summary>
    protected override async Task LoadAsync()
    {
        throwers = await CompetitionThrowerService.GetAllAsync(SelectedCompetitionId);
        // Counts only entries whose camping flag is true.
        campersCount = throwers.Count(t => t.IsCampingOnSite == true);
        List<Data.Category> categories = await CategoryService.GetAllCategoriesAsync(SelectedCompetitionId);
        categoriesDict = [];
        foreach (Data.Category category in categories)
        {
            // Category names must be unique within a competition: Dictionary.Add throws on a
            // second category with the same name, and the load then fails.
            categoriesDict.Add(category.Name, throwers.Count(t => t.CategoryId == category.Id));
        }
        // Groups by size and category together. Only TShirtSize decides inclusion: any entry with
        // a non-null size is counted, under the key "<category name> - <size>". For example, three
        // entries in category "Men" with size "L" give "Men - L" → 3.
        tshirtDict = throwers
            .GroupBy(t => new { t.TShirtSize, t.Category })
            .Where(g => g.Key.TShirtSize != null)
            .ToDictionary(g => g.Key.Category.Name + " - " + g.Key.TShirtSize, g => g.Count());

        // Nationalities are grouped with exact string equality, so "AB" and "ab" count as two
        // countries here. countryFlags lowercases before Distinct and would merge them.
        countryCount = throwers.GroupBy(t => t.Thrower.Nationality).Count();
        countryFlags = throwers.GroupBy(t => t.Thrower.Nationality).Select(g => g.Key.ToLowerInvariant()).Distinct().ToList();
        countryParticipants = throwers.GroupBy(t => t.Thrower.Nationality).ToDictionary(g => g.Key, g => g.Count());
        // Adds only the amounts that GetOutstandingAmount lets through, that is, differences above
        // the tolerance.
        totalDifference = throwers.Sum(t => GetOutstandingAmount(t));
    }

    /// <summary>
    /// Prepares a blank entry for the selected competition and opens the edit modal with it. The
    /// modal reference is expected to exist, because the add button is rendered in the same
    /// authorized content as the modal.
    /// </summary>
    private async Task AddNew()
    {
        Competition? selectedCompetition = await CompetitionService.GetCompetitionByIdAsync(SelectedCompetitionId);

        selectedThrower = new CompetitionThrower
        {
            CompetitionId = SelectedCompetitionId,
            Thrower = new Thrower
            {
                Nationality = selectedCompetition?.LocalLanguage ?? "",
            },
        };
        await throwerEditModal!.Open(selectedThrower);
    }

    /// <summary>
    /// Hands the listed entry itself to the modal. Closing or submitting then triggers ReloadAsync
    /// through the modal's callbacks.
    /// </summary>
    private async Task EditThrower(CompetitionThrower thrower)
    {
        selectedThrower = thrower;
        await throwerEditModal!.Open(thrower);
    }

    /// <summary>
    /// Resends the registration e-mail to one entry after confirmation. Declining does nothing, and
    /// RunEmailAsync shows either the success text or the failure message.
    /// </summary>
    private async Task SendEmail(CompetitionThrower thrower)
    {
        if (confirmationDialog is null)
        {
            return;
        }

        bool confirmed = await confirmationDialog.ShowAsync(
            L["Confirmation"].Value,
            L["Are you sure you want to send registration email to this thrower?"].Value,
            L["Yes"].Value,
            L["Cancel"].Value);

        if (confirmed)
        {
            await RunEmailAsync(
                () => CompetitionThrowerService.ResendEmailAsync(thrower),
                L["E-mail sent."]);
        }
    }

    /// <summary>
    /// Same flow as SendEmail, but sends the unpaid-fee e-mail for one entry.
    /// </summary>
    private async Task SendUnpaidEmail(CompetitionThrower thrower)
    {
        if (confirmationDialog is null)
        {
            return;
        }

        bool confirmed = await confirmationDialog.ShowAsync(
            L["Confirmation"].Value,
            L["Are you sure you want to send unpaid email to this thrower?"].Value,
            L["Yes"].Value,
            L["Cancel"].Value);

        if (confirmed)
        {
            await RunEmailAsync(
                () => CompetitionThrowerService.SendUnpaidEmail(thrower),
                L["E-mail sent."]);
        }
    }

    /// <summary>
    /// Asks once for all unpaid entries and then sends to them one after another. When there are
    /// none, it shows an information dialog instead of a confirmation.
    /// </summary>
    private async Task SendEmailsToUnpaid()
    {
        if (confirmationDialog is null)
        {
            return;
        }

        // The unpaid entries are copied into a list before the dialog opens, so the count in the
        // question and the recipients are the same set even if the list is reloaded while the
        // dialog is open.
        List<CompetitionThrower> unpaidThrowers = (throwers ?? []).Where(t => t.PaymentDone == false).ToList();
        if (unpaidThrowers.Any())
        {
            bool confirmed = await confirmationDialog.ShowAsync(
                L["Confirmation"].Value,
                L["Are you sure you want to send emails to {0} unpaid throwers?", unpaidThrowers.Count].Value,
                L["Yes"].Value,
                L["Cancel"].Value);

            if (confirmed)
            {
                await RunEmailAsync(
                    async () =>
                    {
                        // Sends run in sequence inside RunEmailAsync's try. If one throws, the
                        // remaining entries are not sent to, and the dialog shows that failure
                        // instead of the success text.
                        foreach (CompetitionThrower thrower in unpaidThrowers)
                        {
                            await CompetitionThrowerService.SendUnpaidEmail(thrower);
                        }
                    },
                    L["Emails sent to unpaid throwers."]);
            }
        }
        else
        {
            // A null cancel text is passed, so the dialog is used as a plain notice with only OK.
            await confirmationDialog.ShowAsync(
                L["Information"].Value,
                L["No unpaid throwers to send emails to."].Value,
                L["OK"].Value,
                null);
        }
    }

    /// <summary>
    /// Sends the general message pair to every loaded entry, paid or not, after confirming the
    /// count. The list is copied first for the same reason as in SendEmailsToUnpaid.
    /// </summary>
    private async Task SendEmails(string localMessage, string englishMessage)
    {
        if (confirmationDialog is null)
        {
            return;
        }

        List<CompetitionThrower> allThrowers = (throwers ?? []).ToList();

        if (allThrowers.Any())
        {
            bool confirmed = await confirmationDialog.ShowAsync(
                L["Confirmation"].Value,
                L["Are you sure you want to send emails to {0} throwers?", allThrowers.Count].Value,
                L["Yes"].Value,
                L["Cancel"].Value);

            if (confirmed)
            {
                await RunEmailAsync(
                    () =>
                    {
                        foreach (CompetitionThrower thrower in allThrowers)
                        {
                            CompetitionThrowerService.SendGeneralEmail(thrower, localMessage, englishMessage);
                        }

                        return Task.CompletedTask;
                    },
                    L["Emails sent to throwers."]);
            }
        }
        else
        {
            await confirmationDialog.ShowAsync(
                L["Information"].Value,
                L["No throwers to send emails to."].Value,
                L["OK"].Value,
                null);
        }
    }

    /// <summary>
    /// Removes an entry by Id after confirmation and then calls ReloadAsync so the table and every
    /// stored figure reflect the removal.
    /// </summary>
    private async Task DeleteThrower(int id)
    {
        if (confirmationDialog is null)
        {
            return;
        }

        bool confirmed = await confirmationDialog.ShowAsync(
            L["Confirmation"].Value,
            L["Are you sure you want to delete this thrower?"].Value,
            L["Yes"].Value,
            L["Cancel"].Value);

        if (confirmed)
        {
            await CompetitionThrowerService.DeleteAsync(id);
            await ReloadAsync();
        }
    }

    /// <summary>
    /// Wraps any send operation so that success and failure both end in one information dialog. Any
    /// exception is caught, so a mail error never escapes the event handler.
    /// </summary>
    private async Task RunEmailAsync(Func<Task> send, string successMessage)
    {
        string message;

        try
        {
            await send();
            message = successMessage;
        }
        catch (Exception exception)
        {
            // GetBaseException returns the innermost exception, so a failure wrapped by several
            // layers shows its root cause in the message.
            message = L["Sending e-mail failed: {0}", exception.GetBaseException().Message];
        }

        // If the dialog reference is not set, the result is not shown anywhere.
        if (confirmationDialog is not null)
        {
            await confirmationDialog.ShowAsync(
                L["Information"].Value,
                message,
                L["OK"].Value,
                null);
        }
    }

    /// <summary>
    /// Works out what an entry marked as paid should have paid: the competition price plus the
    /// T-shirt price when a T-shirt is wanted. Missing competition prices count as 0.
    /// </summary>
    private decimal CalculateTargetPayment(CompetitionThrower thrower)
    {
        if (thrower.PaymentDone)
        {
            Competition? competition = thrower.Competition;

            // The currency set is chosen by the amount itself. A payment below 200 uses the EUR
            // prices; 200 or more, or no amount at all (a null comparison is false), uses the
            // local prices. For example, Payment 30 with EUR price 35 and T-shirt 10 gives a
            // target of 45.
            return thrower.Payment < 200
                ? (competition?.CompetitionPriceEUR ?? 0) + (thrower.WantTShirt ? competition?.TShirtPriceEUR ?? 0 : 0)
                : (competition?.CompetitionPriceLocal ?? 0) + (thrower.WantTShirt ? competition?.TShirtPriceLocal ?? 0 : 0);
        }

        // Entries not marked as paid get a target of 0, so their difference clamps to 0. They show
        // 0 in "To Be Paid" and add nothing to totalDifference.
        return 0;
    }

    /// <summary>
    /// How far the displayed difference may go before it counts: 2 for payments below 200, 50 for
    /// larger ones, and 0 when no amount is recorded. These mirror the same 200 split as
    /// CalculateTargetPayment.
    /// </summary>
    private decimal GetTolerance(double? payment)
        => payment switch
        {
            null => 0,
            < 200 => 2,
            _ => 50
        };

    /// <summary>
    /// Picks the primary key from CurrentSortColumn and adds a secondary key so ties have a fixed
    /// order. Descending reverses both keys. Text keys compare ordinally, ignoring case, and
    /// nullable text is coalesced to an empty string, so entries without a value come first when
    /// ascending. For bool keys, false sorts before true when ascending. Any other value, including
    /// StartNumber, falls to ordering by start number.
    /// </summary>
    private IEnumerable<CompetitionThrower> ApplySort(IEnumerable<CompetitionThrower> source)
    {
        return CurrentSortColumn switch
        {
            SortColumn.Name => SortAscending
                ? source.OrderBy(t => t.Thrower.Name, StringComparer.OrdinalIgnoreCase)
                    .ThenBy(t => t.Thrower.Surname, StringComparer.OrdinalIgnoreCase)
                : source.OrderByDescending(t => t.Thrower.Name, StringComparer.OrdinalIgnoreCase)
                    .ThenByDescending(t => t.Thrower.Surname, StringComparer.OrdinalIgnoreCase),
            SortColumn.Surname => SortAscending
                ? source.OrderBy(t => t.Thrower.Surname, StringComparer.OrdinalIgnoreCase)
                    .ThenBy(t => t.Thrower.Name, StringComparer.OrdinalIgnoreCase)
                : source.OrderByDescending(t => t.Thrower.Surname, StringComparer.OrdinalIgnoreCase)
                    .ThenByDescending(t => t.Thrower.Name, StringComparer.OrdinalIgnoreCase),
            SortColumn.Nickname => SortAscending
                ? source.OrderBy(t => t.Thrower.Nickname ?? string.Empty, StringComparer.OrdinalIgnoreCase)
                    .ThenBy(t => t.Thrower.Surname, StringComparer.OrdinalIgnoreCase)
                : source.OrderByDescending(t => t.Thrower.Nickname ?? string.Empty, StringComparer.OrdinalIgnoreCase)
                    .ThenByDescending(t => t.Thrower.Surname, StringComparer.OrdinalIgnoreCase),
            SortColumn.Nationality => SortAscending
                ? source.OrderBy(t => t.Thrower.Nationality, StringComparer.OrdinalIgnoreCase)
                    .ThenBy(t => t.Thrower.Surname, StringComparer.OrdinalIgnoreCase)
                : source.OrderByDescending(t => t.Thrower.Nationality, StringComparer.OrdinalIgnoreCase)
                    .ThenByDescending(t => t.Thrower.Surname, StringComparer.OrdinalIgnoreCase),
            SortColumn.ClubName => SortAscending
                ? source.OrderBy(t => t.Thrower.ClubName ?? string.Empty, StringComparer.OrdinalIgnoreCase)
                    .ThenBy(t => t.Thrower.Surname, StringComparer.OrdinalIgnoreCase)
                : source.OrderByDescending(t => t.Thrower.ClubName ?? string.Empty, StringComparer.OrdinalIgnoreCase)
                    .ThenByDescending(t => t.Thrower.Surname, StringComparer.OrdinalIgnoreCase),
            SortColumn.Email => SortAscending
                ? source.OrderBy(t => t.Thrower.Email ?? string.Empty, StringComparer.OrdinalIgnoreCase)
                    .ThenBy(t => t.Thrower.Surname, StringComparer.OrdinalIgnoreCase)
                : source.OrderByDescending(t => t.Thrower.Email ?? string.Empty, StringComparer.OrdinalIgnoreCase)
                    .ThenByDescending(t => t.Thrower.Surname, StringComparer.OrdinalIgnoreCase),
            SortColumn.CampingOnSite => SortAscending
                ? source.OrderBy(t => t.IsCampingOnSite).ThenBy(t => t.StartingNumber)
                : source.OrderByDescending(t => t.IsCampingOnSite).ThenByDescending(t => t.StartingNumber),
            SortColumn.TShirt => SortAscending
                ? source.OrderBy(t => t.WantTShirt).ThenBy(t => t.TShirtSize ?? string.Empty, StringComparer.OrdinalIgnoreCase)
                : source.OrderByDescending(t => t.WantTShirt).ThenByDescending(t => t.TShirtSize ?? string.Empty, StringComparer.OrdinalIgnoreCase),
            SortColumn.Payment => SortAscending
                ? source.OrderBy(t => t.PaymentDone).ThenBy(t => t.Payment ?? 0)
                : source.OrderByDescending(t => t.PaymentDone).ThenByDescending(t => t.Payment ?? 0),
            SortColumn.ToBePaid => SortAscending
                ? source.OrderBy(GetDisplayedDifference)
                    .ThenBy(t => t.StartingNumber)
                : source.OrderByDescending(GetDisplayedDifference)
                    .ThenByDescending(t => t.StartingNumber),
            SortColumn.Note => SortAscending
                ? source.OrderBy(t => t.Note ?? string.Empty, StringComparer.OrdinalIgnoreCase)
                    .ThenBy(t => t.Thrower.Surname, StringComparer.OrdinalIgnoreCase)
                : source.OrderByDescending(t => t.Note ?? string.Empty, StringComparer.OrdinalIgnoreCase)
                    .ThenByDescending(t => t.Thrower.Surname, StringComparer.OrdinalIgnoreCase),
            _ => SortAscending ? source.OrderBy(t => t.StartingNumber) : source.OrderByDescending(t => t.StartingNumber),
        };
    }

    /// <summary>
    /// Clicking the active column flips the direction, and any other column starts ascending. For
    /// example, with StartNumber active, clicking Surname gives Surname ascending, and clicking it
    /// again gives Surname descending. The new choice is then saved; the re-render after the click
    /// applies it.
    /// </summary>
    private async Task SortByColumnAsync(SortColumn column)
    {
        if (CurrentSortColumn == column)
        {
            SortAscending = !SortAscending;
        }
        else
        {
            CurrentSortColumn = column;
            SortAscending = true;
        }

        await SaveSortPreferenceAsync();
    }

    /// <summary>
    /// Returns ▲ or ▼ for the active column and an empty string for every other column.
    /// </summary>
    private string GetSortIndicator(SortColumn column)
    {
        if (CurrentSortColumn == column)
        {
            return SortAscending ? "▲" : "▼";
        }

        return string.Empty;
    }

    /// <summary>
    /// Reads a value of the form "&lt;column name&gt;|asc" or "&lt;column name&gt;|desc". An empty
    /// value, or a first part that does not parse as a SortColumn, leaves the current column and
    /// direction unchanged. A value with no second part changes only the column.
    /// </summary>
    private async Task LoadSortPreferenceAsync()
    {
        try
        {
            string? value = await JSRuntime.InvokeAsync<string>("throwersList.getSortPreference", SortPreferenceCookieName);
            if (!string.IsNullOrEmpty(value))
            {
                string[] parts = value.Split('|');
                // Enum.TryParse matches member names case-sensitively, and it also accepts a
                // numeric string; a number outside the enum reaches ApplySort's start-number
                // fallback.
                if (parts.Length >= 1 && Enum.TryParse<SortColumn>(parts[0], out SortColumn column))
                {
                    CurrentSortColumn = column;
                    if (parts.Length >= 2)
                    {
                        // Only "desc", in any letter case, selects descending: "Surname|DESC"
                        // sorts descending, while "Surname|x" sorts ascending.
                        SortAscending = !string.Equals(parts[1], "desc", StringComparison.OrdinalIgnoreCase);
                    }
                }
            }
        }
        catch (JSException)
        {
        }
    }

    /// <summary>
    /// Writes the current choice in the same "&lt;column&gt;|asc" or "&lt;column&gt;|desc" form
    /// that LoadSortPreferenceAsync parses. The column is written by enum name, so "ToBePaid|desc"
    /// round-trips. A JavaScript error is swallowed, so sorting still works in memory without the
    /// stored preference.
    /// </summary>
    private async Task SaveSortPreferenceAsync()
    {
        if (!sortPreferenceLoaded)
        {
            return;
        }

        try
        {
            string value = $"{CurrentSortColumn}|{(SortAscending ? "asc" : "desc")}";
            await JSRuntime.InvokeVoidAsync("throwersList.setSortPreference", SortPreferenceCookieName, value, 365);
        }
        catch (JSException)
        {
        }
    }

    /// <summary>
    /// Subtracts the recorded payment (0 when there is none) from CalculateTargetPayment and clamps
    /// the result at 0, so overpayments show 0. For example, target 45 and payment 30 give 15,
    /// while target 45 and payment 50 give 0.
    /// </summary>
    private decimal GetDisplayedDifference(CompetitionThrower thrower)
    {
        decimal targetPayment = CalculateTargetPayment(thrower);
        decimal paidAmount = thrower.Payment.HasValue ? Convert.ToDecimal(thrower.Payment.Value) : 0;
        decimal difference = targetPayment - paidAmount;
        return difference < 0 ? 0 : difference;
    }

    /// <summary>
    /// Strictly greater than the tolerance. With payment 30, a difference of 2 stays plain and 2.5
    /// is highlighted. With payment 1280 against a target of 1300, the difference of 20 is within
    /// 50 and stays plain.
    /// </summary>
    private bool ShouldHighlightDifference(CompetitionThrower thrower, decimal displayedDifference)
    {
        return displayedDifference > GetTolerance(thrower.Payment);
    }

    /// <summary>
    /// Returns the difference only when it would be highlighted, so totalDifference and the red
    /// cells always agree. For example, 15 with payment 30 counts as 15, and 1 with payment 44
    /// counts as 0.
    /// </summary>
    private decimal GetOutstandingAmount(CompetitionThrower thrower)
    {
        decimal difference = GetDisplayedDifference(thrower);
        return ShouldHighlightDifference(thrower, difference) ? difference : 0;
    }

    private void OpenGeneralEmailModal()
    {
        // Assumes the modal has rendered, which holds because this button sits in the same
        // authorized content.
        generalEmailModal!.Open();
    }

    /// <summary>
    /// Passes the local and English texts from the modal straight to SendEmails.
    /// </summary>
    private async Task HandleSendGeneralEmails(GeneralEmailModal.GeneralEmailContent content)
    {
        await SendEmails(content.LocalMessage, content.EnglishMessage);
    }

    /// <summary>
    /// Drives both the row filter in VisibleThrowers and the aria-pressed state of the three chips.
    /// </summary>
    private enum PaymentFilter { All, Unpaid, Paid }

    /// <summary>
    /// Member names are written into the stored sort preference and parsed back by name. Renaming a
    /// member makes stored values for it fail to parse, so the current column is kept instead.
    /// StartNumber must stay first for the default order to remain by start number.
    /// </summary>
    private enum SortColumn
    {
        StartNumber,
        Name,
        Surname,
        Nickname,
        Nationality,
        ClubName,
        Email,
        CampingOnSite,
        TShirt,
        Payment,
        ToBePaid,
        Note
    }
}
