/*
 * Serves one page with two modes: a searchable list of all throwers, and a detail view of one
 * thrower picked by the numeric route segment. Whether ThrowerId has a value decides both which
 * data LoadAsync fetches and which of RenderList or RenderDetail draws it. OnParametersSetAsync
 * clears the detail fields and reloads. The search box, the edit modal's close and submit
 * callbacks, and Delete each call LoadAsync again. The fields throwers, detail, history, bests and
 * loaded hold the fetched data between renders. Null in these fields means "not fetched yet", and
 * the render methods show a Loading component for it.
 */
using CompetitionManager.Constants;
using CompetitionManager.Data;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using System.Security.Claims;
using CompetitionManager.Components.Shared;

namespace CompetitionManager.Components.Pages;

/// <summary>
/// With the bare route ThrowerId stays null and the page shows the list. The int constraint means a
/// non-numeric segment does not match this page at all.
/// </summary>
[Route("/thrower-database")]
[Route("/thrower-database/{ThrowerId:int}")]
public class ThrowerDatabase : ComponentBase
{
    /// <summary>
    /// Filled in by the reference capture in RenderAuthorized once the modal has rendered. The
    /// click handlers dereference it with ! because a button can only be clicked after that render.
    /// </summary>
    private ThrowerPersonModal? personModal;
    /// <summary>
    /// Captured the same way as personModal. Delete returns without doing anything while this is
    /// still null.
    /// </summary>
    private ConfirmationDialog? confirmationDialog;

    /// <summary>
    /// Results of the last search in list mode. Null shows the Loading component, and an empty list
    /// shows the "No thrower found." state.
    /// </summary>
    private List<ThrowerSummary>? throwers;
    /// <summary>
    /// Null together with loaded == false means the fetch is still running. Null with loaded ==
    /// true means GetByIdAsync found no thrower for ThrowerId.
    /// </summary>
    private Thrower? detail;
    /// <summary>
    /// Stays null when detail is null, because LoadAsync skips the history query for a missing
    /// thrower.
    /// </summary>
    private List<ThrowerHistoryEntry>? history;
    /// <summary>
    /// Fetched from the discipline catalog service, not the thrower service. When it is null or
    /// empty, the personal bests section is left out entirely.
    /// </summary>
    private List<ThrowerDisciplineBest>? bests;
    /// <summary>
    /// Set by Delete when the service refuses, and cleared by the next successful delete. Until
    /// then it keeps showing above the list, even while the search text changes.
    /// </summary>
    private string? deleteError;
    /// <summary>
    /// Lets RenderDetail tell "still loading" apart from "not found". It is reset in
    /// OnParametersSetAsync and set at the end of LoadAsync.
    /// </summary>
    private bool loaded;

    /// <summary>
    /// Bound from the {ThrowerId:int} route segment. Null selects list mode, and any value selects
    /// detail mode.
    /// </summary>
    [Parameter] public int? ThrowerId { get; set; }

    [Inject] private IStringLocalizer<SharedResource> L { get; set; } = default!;
    [Inject] private DisciplineCatalogService CatalogService { get; set; } = default!;
    [Inject] private ThrowerService ThrowerService { get; set; } = default!;

    /// <summary>
    /// Current text of the search box, passed as is to SearchAsync. It starts empty, so the first
    /// list load uses an empty search string.
    /// </summary>
    private string search = "";

    /// <summary>
    /// Awaited with ! in LoadAsync, so the page needs a cascading authentication state above it.
    /// Without one, LoadAsync fails.
    /// </summary>
    [CascadingParameter] private Task<AuthenticationState>? AuthenticationState { get; set; }

    /// <summary>
    /// Every builder call carries a sequence number that Blazor's diffing uses to match frames
    /// between renders. Each call site keeps its own constant number, and the numbers rise in
    /// source order. That is why NotAuthorized uses 330, which comes after the 7–329 range used by
    /// the authorized content.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, L["Thrower database"].Value)));
        builder.CloseComponent();
        builder.AddMarkupContent(3, "\r\n\r\n");
        builder.OpenComponent<AuthorizeView>(4);
        // AuthorizeView splits this comma-separated list, so a user in either role gets the
        // Authorized content.
        builder.AddComponentParameter(5, "Roles", "Admin, Manager");
        // The authentication state passed to the fragment is ignored. The method group itself
        // serves as the RenderFragment, and it reads the component's own fields.
        builder.AddAttribute(6, "Authorized", (RenderFragment<AuthenticationState>)(context => RenderAuthorized));
        builder.AddAttribute(330, "NotAuthorized", (RenderFragment<AuthenticationState>)(context => RenderNotAuthorized));
        builder.CloseComponent();
    }

    private void RenderAuthorized(RenderTreeBuilder builder)
    {
        builder.OpenComponent<ThrowerPersonModal>(7);
        // Both closing and submitting the modal reload the current mode. The list or detail then
        // shows any changes saved by the modal.
        builder.AddComponentParameter(8, "OnClose", EventCallback.Factory.Create(this, LoadAsync));
        builder.AddComponentParameter(9, "OnFormSubmit", EventCallback.Factory.Create(this, LoadAsync));
        // Runs after the modal renders and stores the instance used by AddNew and the edit
        // buttons.
        builder.AddComponentReferenceCapture(10, value => personModal = (ThrowerPersonModal)value);
        builder.CloseComponent();
        builder.AddMarkupContent(11, "\r\n        ");
        builder.OpenComponent<ConfirmationDialog>(12);
        builder.AddComponentReferenceCapture(13, value => confirmationDialog = (ConfirmationDialog)value);
        builder.CloseComponent();

        // Both modes share the modal and the dialog rendered above. Only the page body differs
        // between them.
        if (ThrowerId.HasValue)
        {
            RenderDetail(builder);
        }
        else
        {
            RenderList(builder);
        }
    }

    private void RenderDetail(RenderTreeBuilder builder)
    {
        // When detail is missing, there are two possible states. If loaded is false, the fetch has
        // not finished and Loading is shown. If loaded is true, the id matched no thrower and an
        // empty state with a link back to the list is shown.
        if (detail is null)
        {
            if (loaded)
            {
                builder.OpenComponent<EmptyState>(14);
                builder.AddComponentParameter(15, "IconName", "user");
                builder.AddComponentParameter(16, "Title", L["Thrower not found."].Value);
                builder.AddAttribute(17, "ChildContent", (RenderFragment)(content =>
                {
                    content.OpenElement(18, "a");
                    content.AddAttribute(19, "class", "btn btn-light mt-2");
                    content.AddAttribute(20, "href", "thrower-database");
                    content.AddContent(21, L["Thrower database"].Value);
                    content.CloseElement();
                }));
                builder.CloseComponent();
                return;
            }
            builder.OpenComponent<Loading>(22);
            builder.CloseComponent();
            return;
        }

        builder.OpenComponent<PageHeader>(23);
        builder.AddComponentParameter(24, "Tag", detail.Code);
        builder.AddComponentParameter(25, "Title", detail.FullName);
        builder.AddAttribute(26, "Description", (RenderFragment)(description =>
        {
            description.OpenElement(27, "span");
            // Maps the nationality code to a display name. When the code is not in the dictionary,
            // the code itself is shown.
            description.AddContent(28, Countries.Names.GetValueOrDefault(detail!.Nationality, detail.Nationality));
            description.CloseElement();
            // Nickname, club and e-mail each appear only when they hold non-whitespace text. Each
            // one is joined with a " · " separator, so nothing is left dangling when a field is
            // blank.
            if (!string.IsNullOrWhiteSpace(detail.Nickname))
            {
                description.OpenElement(29, "span");
                description.AddMarkupContent(30, " · „");
                description.AddContent(31, detail.Nickname);
                description.AddMarkupContent(32, "“");
                description.CloseElement();
            }
            if (!string.IsNullOrWhiteSpace(detail.ClubName))
            {
                description.OpenElement(33, "span");
                description.AddMarkupContent(34, " · ");
                description.AddContent(35, detail.ClubName);
                description.CloseElement();
            }
            if (!string.IsNullOrWhiteSpace(detail.Email))
            {
                description.OpenElement(36, "span");
                description.AddMarkupContent(37, " · ");
                description.AddContent(38, detail.Email);
                description.CloseElement();
            }
        }));
        builder.AddAttribute(39, "Actions", (RenderFragment)(actions =>
        {
            actions.OpenElement(40, "a");
            actions.AddAttribute(41, "class", "btn btn-secondary");
            actions.AddAttribute(42, "href", "thrower-database");
            actions.OpenComponent<Icon>(43);
            actions.AddComponentParameter(44, "Name", "list");
            actions.CloseComponent();
            actions.AddContent(45, " ");
            actions.AddContent(46, L["Thrower database"].Value);
            actions.CloseElement();
            actions.AddMarkupContent(47, "\r\n                        ");
            actions.OpenElement(48, "button");
            actions.AddAttribute(49, "class", "btn btn-light");
            // Opens the modal on the loaded thrower. detail! is safe to use here because this
            // fragment is only built when detail is not null.
            actions.AddAttribute(50, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => personModal!.Open(detail!)));
            actions.OpenComponent<Icon>(51);
            actions.AddComponentParameter(52, "Name", "edit");
            actions.CloseComponent();
            actions.AddContent(53, " ");
            actions.AddContent(54, L["Edit"].Value);
            actions.CloseElement();
        }));
        builder.CloseComponent();

        builder.OpenElement(55, "h2");
        builder.AddAttribute(56, "class", "bt-section-title");
        builder.AddContent(57, L["Competitions"].Value);
        builder.CloseElement();

        // History can still be null while detail is already set, if the page renders while the
        // history query is running. In that case only this section shows Loading.
        if (history is null)
        {
            builder.OpenComponent<Loading>(58);
            builder.CloseComponent();
        }
        else if (history.Count == 0)
        {
            builder.OpenComponent<EmptyState>(59);
            builder.AddComponentParameter(60, "IconName", "trophy");
            builder.AddComponentParameter(61, "Title", L["Has not taken part in any competition yet."].Value);
            builder.CloseComponent();
        }
        else
        {
            builder.OpenElement(62, "div");
            builder.AddAttribute(63, "class", "table-responsive");
            builder.OpenElement(64, "table");
            builder.AddAttribute(65, "class", "table");
            builder.AddAttribute(66, "data-testid", "thrower-history");
            builder.OpenElement(67, "thead");
            builder.OpenElement(68, "tr");
            builder.OpenElement(69, "th");
            builder.AddAttribute(70, "scope", "col");
            builder.AddContent(71, L["Competition"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(72, "\r\n                                    ");
            builder.OpenElement(73, "th");
            builder.AddAttribute(74, "scope", "col");
            builder.AddContent(75, L["Category"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(76, "\r\n                                    ");
            builder.AddMarkupContent(77, "<th scope=\"col\">#</th>\r\n                                    ");
            builder.OpenElement(78, "th");
            builder.AddAttribute(79, "scope", "col");
            builder.AddContent(80, L["Overall"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(81, "\r\n                                    ");
            builder.OpenElement(82, "th");
            builder.AddAttribute(83, "scope", "col");
            builder.AddAttribute(84, "class", "text-end");
            builder.AddContent(85, L["Points"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(86, "\r\n                                    ");
            builder.OpenElement(87, "th");
            builder.AddAttribute(88, "scope", "col");
            builder.AddAttribute(89, "class", "text-end");
            builder.AddContent(90, L["Results"].Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(91, "\r\n                            ");
            builder.OpenElement(92, "tbody");
            foreach (var entry in history)
            {
                builder.OpenElement(93, "tr");
                builder.OpenElement(94, "td");
                builder.OpenElement(95, "strong");
                builder.AddContent(96, entry.CompetitionName);
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(97, "\r\n                                        ");
                builder.OpenElement(98, "td");
                builder.AddContent(99, entry.CategoryName);
                builder.CloseElement();
                builder.AddMarkupContent(100, "\r\n                                        ");
                builder.OpenElement(101, "td");
                builder.OpenElement(102, "span");
                builder.AddAttribute(103, "class", "bt-startno");
                // D3 pads to at least three digits, so 7 becomes "007" and 42 becomes "042", while
                // 1234 stays "1234".
                builder.AddContent(104, entry.StartingNumber.ToString("D3"));
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(105, "\r\n                                        ");
                builder.OpenElement(106, "td");
                // A placing is shown only when the thrower has at least one result and
                // OverallPosition has a value. Otherwise the cell gets a dash.
                if (entry.ResultCount > 0 && entry.OverallPosition is int position)
                {
                    builder.OpenElement(107, "span");
                    // Places 1–3 get an extra rank class: position 2 gives "num fs-5 rank-2".
                    // Position 5 concatenates null, which gives "num fs-5 " with a trailing space.
                    builder.AddAttribute(108, "class", "num fs-5 " + (position <= 3 ? $"rank-{position}" : null));
                    builder.AddContent(109, position);
                    builder.AddContent(110, ".");
                    builder.CloseElement();
                    builder.AddMarkupContent(111, "\r\n                                                ");
                    builder.OpenElement(112, "small");
                    builder.AddAttribute(113, "class", "text-caption");
                    builder.AddContent(114, " / ");
                    builder.AddContent(115, entry.ThrowerCount);
                    builder.CloseElement();
                }
                else
                {
                    builder.AddMarkupContent(116, "<span class=\"text-steel\">—</span>");
                }
                builder.CloseElement();
                builder.AddMarkupContent(117, "\r\n                                        ");
                builder.OpenElement(118, "td");
                builder.AddAttribute(119, "class", "text-end num");
                // Points go through PointsFormat.Show only for entries with results. Entries
                // without any result show a dash, which matches the placing column.
                builder.AddContent(120, entry.ResultCount > 0 ? PointsFormat.Show(entry.OverallPoints) : "—");
                builder.CloseElement();
                builder.AddMarkupContent(121, "\r\n                                        ");
                builder.OpenElement(122, "td");
                builder.AddAttribute(123, "class", "text-end num");
                builder.AddContent(124, entry.ResultCount);
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        // With the null-conditional, a null bests gives null > 0, which is false. The whole
        // section is therefore hidden while loading and when there are no bests, with no
        // empty-state message.
        if (bests?.Count > 0)
        {
            builder.OpenElement(125, "h2");
            builder.AddAttribute(126, "class", "bt-section-title");
            builder.AddContent(127, L["Personal bests"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(128, "\r\n                    ");
            builder.OpenElement(129, "div");
            builder.AddAttribute(130, "class", "table-responsive");
            builder.OpenElement(131, "table");
            builder.AddAttribute(132, "class", "table");
            builder.AddAttribute(133, "data-testid", "thrower-bests");
            builder.OpenElement(134, "thead");
            builder.OpenElement(135, "tr");
            builder.OpenElement(136, "th");
            builder.AddAttribute(137, "scope", "col");
            builder.AddContent(138, L["Discipline"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(139, "\r\n                                    ");
            builder.OpenElement(140, "th");
            builder.AddAttribute(141, "scope", "col");
            builder.AddAttribute(142, "class", "text-end");
            builder.AddContent(143, L["Best"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(144, "\r\n                                    ");
            builder.OpenElement(145, "th");
            builder.AddAttribute(146, "scope", "col");
            builder.AddContent(147, L["Competition"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(148, "\r\n                                    ");
            builder.OpenElement(149, "th");
            builder.AddAttribute(150, "scope", "col");
            builder.AddAttribute(151, "class", "text-end");
            builder.AddContent(152, L["Starts"].Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(153, "\r\n                            ");
            builder.OpenElement(154, "tbody");
            foreach (var best in bests)
            {
                builder.OpenElement(155, "tr");
                builder.OpenElement(156, "td");
                builder.OpenElement(157, "a");
                // Links the discipline name to that discipline's catalog page, using DefinitionId
                // as the path segment.
                builder.AddAttribute(158, "href", "discipline-catalog/" + best.DefinitionId);
                builder.OpenElement(159, "strong");
                builder.AddContent(160, best.DefinitionName);
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(161, "\r\n                                            ");
                builder.OpenElement(162, "small");
                builder.AddAttribute(163, "class", "text-caption d-block");
                builder.AddContent(164, best.GroupName);
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(165, "\r\n                                        ");
                builder.OpenElement(166, "td");
                builder.AddAttribute(167, "class", "text-end");
                builder.OpenElement(168, "span");
                builder.AddAttribute(169, "class", "num fs-5");
                builder.AddContent(170, PointsFormat.Show(best.Best));
                builder.CloseElement();
                // The bullseye note appears only when the count has a value and is positive. A
                // count of 3 renders " · 3× " followed by a small target icon.
                if (best.BestBullseyeCount is int bullseyes && bullseyes > 0)
                {
                    builder.OpenElement(171, "small");
                    builder.AddAttribute(172, "class", "text-caption");
                    builder.AddMarkupContent(173, " · ");
                    builder.AddContent(174, bullseyes);
                    builder.AddMarkupContent(175, "× ");
                    builder.OpenComponent<Icon>(176);
                    builder.AddComponentParameter(177, "Name", "target");
                    builder.AddComponentParameter(178, "Class", "bt-icon--sm");
                    builder.CloseComponent();
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.AddMarkupContent(179, "\r\n                                        ");
                builder.OpenElement(180, "td");
                builder.AddContent(181, best.CompetitionName);
                builder.CloseElement();
                builder.AddMarkupContent(182, "\r\n                                        ");
                builder.OpenElement(183, "td");
                builder.AddAttribute(184, "class", "text-end num");
                builder.AddContent(185, best.Starts);
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
    }

    /// <summary>
    /// Renders the header with the add button, any delete error, the search toolbar with a result
    /// count, and then one of three things: Loading, an empty state, or the table.
    /// </summary>
    private void RenderList(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageHeader>(186);
        builder.AddComponentParameter(187, "Tag", L["Management"].Value);
        builder.AddComponentParameter(188, "Title", L["Thrower database"].Value);
        builder.AddAttribute(189, "Description", (RenderFragment)(description =>
            description.AddContent(190, L["Every thrower once, with a code that stays the same in all competitions. Throwers are added to a competition on its Throwers page."].Value)));
        builder.AddAttribute(191, "Actions", (RenderFragment)(actions =>
        {
            actions.OpenElement(192, "button");
            actions.AddAttribute(193, "class", "btn btn-primary");
            actions.AddAttribute(194, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AddNew));
            actions.OpenComponent<Icon>(195);
            actions.AddComponentParameter(196, "Name", "user-plus");
            actions.CloseComponent();
            actions.AddContent(197, " ");
            actions.AddContent(198, L["Add New Thrower"].Value);
            actions.CloseElement();
        }));
        builder.CloseComponent();

        // Shown only after a refused delete, between the header and the search toolbar.
        if (deleteError != null)
        {
            builder.OpenElement(199, "div");
            builder.AddAttribute(200, "class", "alert alert-danger");
            builder.AddAttribute(201, "role", "alert");
            builder.AddAttribute(202, "data-testid", "thrower-error");
            builder.OpenComponent<Icon>(203);
            builder.AddComponentParameter(204, "Name", "alert");
            builder.CloseComponent();
            builder.AddContent(205, " ");
            builder.OpenElement(206, "span");
            builder.AddContent(207, deleteError);
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.OpenElement(208, "div");
        builder.AddAttribute(209, "class", "bt-toolbar");
        builder.OpenElement(210, "div");
        builder.AddAttribute(211, "class", "bt-search");
        builder.OpenComponent<Icon>(212);
        builder.AddComponentParameter(213, "Name", "search");
        builder.CloseComponent();
        builder.AddMarkupContent(214, "\r\n                    ");
        builder.OpenElement(215, "label");
        builder.AddAttribute(216, "for", "database-search");
        builder.AddAttribute(217, "class", "visually-hidden");
        builder.AddContent(218, L["Search"].Value);
        builder.CloseElement();
        builder.AddMarkupContent(219, "\r\n                    ");
        builder.OpenElement(220, "input");
        builder.AddAttribute(221, "id", "database-search");
        builder.AddAttribute(222, "type", "search");
        builder.AddAttribute(223, "placeholder", L["Name, surname, e-mail or code"].Value);
        builder.AddAttribute(224, "autocomplete", "off");
        // Two-way binding by hand. The value attribute shows search, and the binder writes the
        // typed text back.
        builder.AddAttribute(225, "value", BindConverter.FormatValue(search));
        // Fires on every keystroke. Each character sets search, with null treated as empty, and
        // runs a new SearchAsync through LoadAsync.
        builder.AddAttribute(226, "oninput", EventCallback.Factory.CreateBinder(this, async (string? value) =>
        {
            search = value ?? "";
            await LoadAsync();
        }, search));
        // Tells the renderer that the browser itself updates the value attribute. Without it,
        // diffing could overwrite what the user is typing.
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();
        // The count appears only once a search has returned, and it reflects the filtered results
        // rather than the whole register.
        if (throwers != null)
        {
            builder.OpenElement(227, "span");
            builder.AddAttribute(228, "class", "text-caption");
            builder.AddAttribute(229, "data-testid", "database-count");
            builder.AddContent(230, throwers.Count);
            builder.CloseElement();
        }
        builder.CloseElement();

        // Returns early so the table code below never sees a null list.
        if (throwers is null)
        {
            builder.OpenComponent<Loading>(231);
            builder.CloseComponent();
            return;
        }
        if (throwers.Count == 0)
        {
            builder.OpenComponent<EmptyState>(232);
            builder.AddComponentParameter(233, "IconName", "users");
            builder.AddComponentParameter(234, "Title", L["No thrower found."].Value);
            builder.CloseComponent();
            return;
        }

        builder.OpenElement(235, "div");
        builder.AddAttribute(236, "class", "table-responsive");
        builder.OpenElement(237, "table");
        builder.AddAttribute(238, "class", "table");
        builder.AddAttribute(239, "data-testid", "database-table");
        builder.OpenElement(240, "thead");
        builder.OpenElement(241, "tr");
        builder.OpenElement(242, "th");
        builder.AddAttribute(243, "scope", "col");
        builder.AddContent(244, L["Code"].Value);
        builder.CloseElement();
        builder.AddMarkupContent(245, "\r\n                                ");
        builder.OpenElement(246, "th");
        builder.AddAttribute(247, "scope", "col");
        builder.AddContent(248, L["Thrower"].Value);
        builder.CloseElement();
        builder.AddMarkupContent(249, "\r\n                                ");
        builder.OpenElement(250, "th");
        builder.AddAttribute(251, "scope", "col");
        builder.AddContent(252, L["Nationality"].Value);
        builder.CloseElement();
        builder.AddMarkupContent(253, "\r\n                                ");
        builder.OpenElement(254, "th");
        builder.AddAttribute(255, "scope", "col");
        builder.AddContent(256, L["Club Name"].Value);
        builder.CloseElement();
        builder.AddMarkupContent(257, "\r\n                                ");
        builder.OpenElement(258, "th");
        builder.AddAttribute(259, "scope", "col");
        builder.AddAttribute(260, "class", "text-end");
        builder.AddContent(261, L["Competitions"].Value);
        builder.CloseElement();
        builder.AddMarkupContent(262, "\r\n                                ");
        builder.OpenElement(263, "th");
        builder.AddAttribute(264, "scope", "col");
        builder.AddAttribute(265, "class", "text-end bt-actions-col");
        builder.AddContent(266, L["Actions"].Value);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(267, "\r\n                        ");
        builder.OpenElement(268, "tbody");
        foreach (var summary in throwers)
        {
            var thrower = summary.Thrower;
            builder.OpenElement(269, "tr");
            builder.OpenElement(270, "td");
            builder.OpenElement(271, "a");
            builder.AddAttribute(272, "class", "num");
            // The code links to the detail route of the same page. Navigating there sets ThrowerId
            // and triggers OnParametersSetAsync.
            builder.AddAttribute(273, "href", $"thrower-database/{thrower.Id}");
            builder.AddContent(274, thrower.Code);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(275, "\r\n                                    ");
            builder.OpenElement(276, "td");
            builder.OpenElement(277, "span");
            builder.AddAttribute(278, "class", "bt-person");
            builder.OpenElement(279, "strong");
            builder.AddContent(280, thrower.FullName);
            builder.CloseElement();
            if (!string.IsNullOrEmpty(thrower.Nickname))
            {
                builder.OpenElement(281, "small");
                builder.AddMarkupContent(282, "„");
                builder.AddContent(283, thrower.Nickname);
                builder.AddMarkupContent(284, "“");
                builder.CloseElement();
            }
            if (!string.IsNullOrEmpty(thrower.Email))
            {
                builder.OpenElement(285, "small");
                builder.AddContent(286, thrower.Email);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(287, "\r\n                                    ");
            builder.OpenElement(288, "td");
            builder.OpenElement(289, "span");
            builder.AddAttribute(290, "class", "bt-nat");
            builder.OpenComponent<Flag>(291);
            builder.AddComponentParameter(292, "Code", thrower.Nationality);
            builder.CloseComponent();
            builder.AddContent(293, " ");
            builder.AddContent(294, thrower.Nationality);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(295, "\r\n                                    ");
            builder.OpenElement(296, "td");
            builder.AddContent(297, thrower.ClubName);
            builder.CloseElement();
            builder.AddMarkupContent(298, "\r\n                                    ");
            builder.OpenElement(299, "td");
            builder.AddAttribute(300, "class", "text-end num");
            builder.AddContent(301, summary.CompetitionCount);
            builder.CloseElement();
            builder.AddMarkupContent(302, "\r\n                                    ");
            builder.OpenElement(303, "td");
            builder.AddAttribute(304, "class", "bt-actions-col");
            builder.OpenElement(305, "div");
            builder.AddAttribute(306, "class", "bt-row-actions");
            builder.OpenElement(307, "a");
            builder.AddAttribute(308, "class", "btn btn-secondary btn-icon btn-sm");
            builder.AddAttribute(309, "href", $"thrower-database/{thrower.Id}");
            builder.AddAttribute(310, "title", L["Detail"].Value);
            builder.AddAttribute(311, "aria-label", L["Detail"].Value + " " + thrower.FullName);
            builder.OpenComponent<Icon>(312);
            builder.AddComponentParameter(313, "Name", "eye");
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(314, "\r\n                                            ");
            builder.OpenElement(315, "button");
            builder.AddAttribute(316, "class", "btn btn-secondary btn-icon btn-sm");
            // The foreach variable is a fresh variable on each pass, so every row's lambda
            // captures its own thrower and the button edits that row's thrower.
            builder.AddAttribute(317, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => personModal!.Open(thrower)));
            builder.AddAttribute(318, "title", L["Edit"].Value);
            builder.AddAttribute(319, "aria-label", L["Edit"].Value + " " + thrower.FullName);
            builder.OpenComponent<Icon>(320);
            builder.AddComponentParameter(321, "Name", "edit");
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(322, "\r\n                                            ");
            builder.OpenElement(323, "button");
            builder.AddAttribute(324, "class", "btn btn-outline-danger btn-icon btn-sm");
            // Routes through Delete, which asks for confirmation before anything is removed.
            builder.AddAttribute(325, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Delete(thrower)));
            builder.AddAttribute(326, "title", L["Delete"].Value);
            builder.AddAttribute(327, "aria-label", L["Delete"].Value + " " + thrower.FullName);
            builder.OpenComponent<Icon>(328);
            builder.AddComponentParameter(329, "Name", "trash");
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Shown to users outside both roles: just the page title and a NotSignedIn component.
    /// </summary>
    private void RenderNotAuthorized(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageHeader>(331);
        builder.AddComponentParameter(332, "Title", L["Thrower database"].Value);
        builder.CloseComponent();
        builder.AddMarkupContent(333, "\r\n        ");
        builder.OpenComponent<NotSignedIn>(334);
        builder.CloseComponent();
    }

    /// <summary>
    /// Runs on first load and again whenever the route parameter changes. throwers and search are
    /// not reset here, so when the list comes back it shows the previous rows and filter until the
    /// new search returns.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        // Re-fetch data on every route param change so /thrower-database and
        // /thrower-database/{id} don't share stale fields.
        loaded = false;
        detail = null;
        history = null;
        bests = null;
        await LoadAsync();
    }

    // Only Admin and Manager may use the database at all.
    private async Task LoadAsync()
    {
        // Reads the current user from the cascading authentication state.
        var state = await AuthenticationState!;
        var user = state.User;
        // Returns before loaded is set. Users without the roles see only the NotAuthorized
        // content, so the never-set flag is not visible to them.
        if (!user.IsInRole("Admin") && !user.IsInRole("Manager")) return;

        // Detail mode runs three queries one after another. When no thrower matches the id,
        // history and bests stay null and only the not-found state renders.
        if (ThrowerId is int id)
        {
            detail = await ThrowerService.GetByIdAsync(id);
            history = detail is null ? null : await ThrowerService.GetHistoryAsync(id);
            bests = detail is null ? null : await CatalogService.GetThrowerBestsAsync(id);
        }
        else
        {
            // List mode uses the current search text, which is empty on first load. A search whose
            // text has changed meanwhile is dropped, so a slower older one cannot replace the list.
            var text = search;
            var found = await ThrowerService.SearchAsync(text);
            if (text == search)
                throwers = found;
        }
        // Set after either branch has finished, so RenderDetail can now treat a null detail as
        // "not found".
        loaded = true;
    }

    private void AddNew()
    {
        // Opens the modal on a new, unsaved Thrower with Nationality preset to "CZ". The
        // null-conditional makes this a no-op if the modal has not been captured yet.
        personModal?.Open(new Thrower { Nationality = "CZ" });
    }

    private async Task Delete(Thrower thrower)
    {
        if (confirmationDialog == null) return;
        // Waits for the user's answer in the dialog. The message is filled with the thrower's full
        // name for {0} and code for {1}.
        var confirmed = await confirmationDialog.ShowAsync(
            L["Confirmation"].Value,
            string.Format(L["Delete thrower {0} ({1})?"].Value, thrower.FullName, thrower.Code),
            L["Yes"].Value,
            L["Cancel"].Value);
        if (confirmed)
        {
            // A false result from DeleteAsync sets the localized refusal message. A true result
            // clears any earlier error.
            var ok = await ThrowerService.DeleteAsync(thrower.Id);
            deleteError = ok ? null : L["A thrower who took part in a competition cannot be deleted."].Value;
            // Reloads after either outcome, so the list and count match the register again.
            await LoadAsync();
        }
    }
}
