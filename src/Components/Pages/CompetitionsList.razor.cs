/*
 * Renders the competitions management page by building its render tree by hand, and loads the list
 * through the competition service for the signed-in user. OnInitializedAsync and each modal close,
 * modal submit or confirmed delete go through LoadData, which replaces the whole competitions list
 * so the next render shows fresh data. The authorized branch lays out the header, the edit modal
 * and the confirmation dialog, then either a loading indicator, an empty state or a table built
 * one row per competition. The row and header buttons call AddNew, EditCompetition or
 * DeleteCompetition, which reach the modal and dialog through component references captured during
 * rendering, so they can only open them after an authorized render has set those references.
 */
namespace CompetitionManager.Components.Pages
{
    using CompetitionManager.Components.Shared;
    using CompetitionManager.Data;
    using Microsoft.AspNetCore.Components;
    using Microsoft.AspNetCore.Components.Authorization;
    using Microsoft.AspNetCore.Components.Rendering;
    using Microsoft.AspNetCore.Components.Web;
    using Microsoft.Extensions.Localization;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    [Route ("/competitions")]
    public class CompetitionsList : 
        ComponentBase
    {
        /// <summary>
        /// Every visible string is looked up by its English text as the key, and .Value yields the
        /// text for the current culture.
        /// </summary>
        [Inject]
        private IStringLocalizer<SharedResource> L { get; set; } = null!;

        /// <summary>
        /// Only SelectedCompetitionId is read here, to mark the matching row as the selected
        /// competition.
        /// </summary>
        [Inject]
        private CompetitionStateService CompetitionState { get; set; } = null!;

        [Inject]
        private AuthenticationStateProvider AuthenticationStateProvider { get; set; } = null!;

        /// <summary>
        /// Supplies the user id that becomes the manager of a newly created competition in AddNew.
        /// </summary>
        [Inject]
        private UserIdStateService UserIdStateService { get; set; } = null!;

        [Inject]
        private CompetitionService CompetitionService { get; set; } = null!;

        /// <summary>
        /// Holds the competition last handed to the edit modal; AddNew and EditCompetition replace
        /// it before each Open call.
        /// </summary>
        private Competition currentCompetition = new Competition();

        /// <summary>
        /// Both references stay null until the component reference captures in BuildAuthorized run,
        /// which is why every handler checks them before use.
        /// </summary>
        private CompetitionEditModal? competitionEditModal;
        private ConfirmationDialog? confirmationDialog;

        /// <summary>
        /// Null means the first load has not finished and shows the loading indicator, while an
        /// empty list shows the empty state instead of a table.
        /// </summary>
        private List<Competition>? competitions;

        /// <summary>
        /// Sequence numbers are fixed literals per source position so the renderer can match frames
        /// between renders; helpers called in a loop reuse the same numbers for each repetition.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, this.L["Competitions"].Value)));
            builder.CloseComponent();

            // Manager-only page: visitors and other users see a "not signed in" message instead.
            builder.OpenComponent<AuthorizeView>(3);
            // The roles value is a comma-separated list, and a user in any one of the listed roles
            // gets the Authorized content.
            builder.AddComponentParameter(4, "Roles", "Admin, Manager");
            // The authentication state passed as context is not used; each lambda just returns the
            // builder method as the fragment to render.
            builder.AddAttribute(5, "Authorized", (RenderFragment<AuthenticationState>)(context => this.BuildAuthorized));
            builder.AddAttribute(6, "NotAuthorized", (RenderFragment<AuthenticationState>)(context => this.BuildNotAuthorized));
            builder.CloseComponent();
        }

        private void BuildAuthorized(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageHeader>(10);
            builder.AddComponentParameter(11, "Tag", this.L["Management"].Value);
            builder.AddComponentParameter(12, "Title", this.L["Competitions"].Value);
            builder.AddAttribute(13, "Description", (RenderFragment)(description =>
                description.AddContent(14, this.L["Competitions you manage. New competitions get default e-mail translations for their local language."].Value)));
            builder.AddAttribute(15, "Actions", (RenderFragment)(actions =>
            {
                actions.OpenElement(16, "button");
                actions.AddAttribute(17, "class", "btn btn-primary");
                // Passing this as the receiver makes the component re-render after AddNew
                // completes.
                actions.AddAttribute(18, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, this.AddNew));
                actions.OpenComponent<Icon>(19);
                actions.AddComponentParameter(20, "Name", "plus");
                actions.CloseComponent();
                actions.AddContent(21, " ");
                actions.AddContent(22, this.L["Add New Competition"].Value);
                actions.CloseElement();
            }));
            builder.CloseComponent();

            // The modal and dialog are rendered before the loading and empty-state early returns,
            // so their references are captured in every state, for example AddNew still works when
            // no competitions exist yet.
            builder.OpenComponent<CompetitionEditModal>(23);
            // Both closing and submitting reload the list, so the table is refetched whether the
            // modal is dismissed or saved.
            builder.AddComponentParameter(24, "OnClose", EventCallback.Factory.Create(this, this.LoadData));
            builder.AddComponentParameter(25, "OnFormSubmit", EventCallback.Factory.Create(this, this.LoadData));
            builder.AddComponentReferenceCapture(26, value => this.competitionEditModal = (CompetitionEditModal)value);
            builder.CloseComponent();

            builder.OpenComponent<ConfirmationDialog>(27);
            builder.AddComponentReferenceCapture(28, value => this.confirmationDialog = (ConfirmationDialog)value);
            builder.CloseComponent();

            // The loading indicator is shown until LoadData assigns the list, and nothing after it
            // is rendered.
            if (this.competitions == null)
            {
                builder.OpenComponent<Loading>(29);
                builder.CloseComponent();
                return;
            }

            // An empty list from the service ends rendering here with the trophy empty state, so
            // no table headers appear.
            if (!this.competitions.Any())
            {
                builder.OpenComponent<EmptyState>(30);
                builder.AddComponentParameter(31, "IconName", "trophy");
                builder.AddComponentParameter(32, "Title", this.L["No competitions found."].Value);
                builder.CloseComponent();
                return;
            }

            builder.OpenElement(33, "div");
            builder.AddAttribute(34, "class", "table-responsive");
            builder.OpenElement(35, "table");
            builder.AddAttribute(36, "class", "table");
            builder.AddAttribute(37, "data-testid", "competitions-table");

            builder.OpenElement(38, "thead");
            builder.OpenElement(39, "tr");
            // Header keys are passed untranslated and localized inside BuildHeaderCell; only the
            // Actions column gets a CSS class.
            this.BuildHeaderCell(builder, "Name", null);
            this.BuildHeaderCell(builder, "Language", null);
            this.BuildHeaderCell(builder, "Capacity", null);
            this.BuildHeaderCell(builder, "Fees", null);
            this.BuildHeaderCell(builder, "Extras", null);
            this.BuildHeaderCell(builder, "Missing result penalty", null);
            this.BuildHeaderCell(builder, "Actions", "text-end bt-actions-col");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(40, "tbody");
            // Rows appear in the order the service returned them; no sorting happens here.
            foreach (var competition in this.competitions)
            {
                this.BuildCompetitionRow(builder, competition);
            }
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Adds one localized th cell; the class attribute is emitted only when cssClass is not
        /// null, so plain columns carry no class at all.
        /// </summary>
        private void BuildHeaderCell(RenderTreeBuilder builder, string key, string? cssClass)
        {
            builder.OpenElement(50, "th");
            builder.AddAttribute(51, "scope", "col");
            if (cssClass != null)
            {
                builder.AddAttribute(52, "class", cssClass);
            }
            builder.AddContent(53, this.L[key].Value);
            builder.CloseElement();
        }

        /// <summary>
        /// Emits one table row with seven cells matching the seven header cells, in the same column
        /// order.
        /// </summary>
        private void BuildCompetitionRow(RenderTreeBuilder builder, Competition competition)
        {
            builder.OpenElement(60, "tr");

            builder.OpenElement(61, "td");
            builder.OpenElement(62, "span");
            builder.AddAttribute(63, "class", "bt-person");
            builder.OpenElement(64, "strong");
            builder.AddContent(65, competition.Name);
            builder.CloseElement();
            // Compares against the shared selection state, so only the competition whose Id equals
            // SelectedCompetitionId gets the red marker.
            if (competition.Id == this.CompetitionState.SelectedCompetitionId)
            {
                builder.OpenElement(66, "small");
                builder.AddAttribute(67, "class", "text-red");
                builder.AddContent(68, this.L["Selected competition"].Value);
                builder.CloseElement();
            }
            // Dates are shown only when StartDate has a value; with start 1 May and end 3 May the
            // text is the start plus " – " and the end in short date format, while an equal or
            // missing end shows the start alone.
            if (competition.StartDate is { } startDate)
            {
                builder.OpenElement(69, "small");
                builder.AddAttribute(70, "class", "num");
                builder.AddAttribute(71, "data-testid", "competition-dates");
                builder.AddContent(72, startDate.ToString("d"));
                builder.AddContent(73, competition.EndDate is { } endDate && endDate != startDate ? $" – {endDate:d}" : "");
                builder.CloseElement();
            }
            // Hidden competitions get a badge here but are still listed for managers.
            if (competition.IsHidden)
            {
                builder.OpenElement(74, "small");
                builder.OpenElement(75, "span");
                builder.AddAttribute(76, "class", "bt-badge");
                builder.AddAttribute(77, "data-testid", "competition-hidden");
                builder.AddContent(78, this.L["Hidden from visitors"].Value);
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.OpenElement(79, "small");
            builder.AddContent(80, competition.Description);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(81, "td");
            builder.OpenElement(82, "span");
            builder.AddAttribute(83, "class", "bt-nat");
            builder.OpenComponent<Flag>(84);
            builder.AddComponentParameter(85, "Code", competition.LocalLanguage);
            builder.CloseComponent();
            builder.AddContent(86, " ");
            builder.AddContent(87, competition.LocalLanguage);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(88, "td");
            builder.OpenElement(89, "span");
            builder.AddAttribute(90, "class", "num fs-5");
            // A null maximum shows the infinity sign, so unlimited capacity is distinguishable
            // from a number, for example 120 renders as "120".
            builder.AddContent(91, competition.MaxCompetitorCount?.ToString() ?? "∞");
            builder.CloseElement();
            // Exactly one of the two badges is rendered, open with a test id or closed without
            // one.
            if (competition.RegistrationOpen)
            {
                builder.OpenElement(92, "span");
                builder.AddAttribute(93, "class", "bt-badge bt-badge--ok ms-1");
                builder.AddAttribute(94, "data-testid", "registration-open");
                builder.AddContent(95, this.L["Registration open"].Value);
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(96, "span");
                builder.AddAttribute(97, "class", "bt-badge ms-1");
                builder.AddContent(98, this.L["Registration closed"].Value);
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.OpenElement(99, "td");
            builder.AddAttribute(100, "class", "text-nowrap");
            // Each missing price falls back to a dash independently, so a 50 EUR price with no
            // local price renders as "50 € / —".
            builder.AddContent(101, competition.CompetitionPriceEUR?.ToString() ?? "—");
            builder.AddContent(102, " € ");
            builder.OpenElement(103, "span");
            builder.AddAttribute(104, "class", "text-caption");
            builder.AddContent(105, " / ");
            builder.AddContent(106, competition.CompetitionPriceLocal?.ToString() ?? "—");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(107, "td");
            builder.OpenElement(108, "div");
            builder.AddAttribute(109, "class", "d-flex gap-1 flex-wrap");
            // When neither camping nor a T-shirt is offered the cell still contains the empty flex
            // container.
            if (competition.CampingOnSiteAvailable)
            {
                builder.OpenElement(110, "span");
                builder.AddAttribute(111, "class", "bt-badge");
                builder.OpenComponent<Icon>(112);
                builder.AddComponentParameter(113, "Name", "tent");
                builder.AddComponentParameter(114, "Class", "bt-icon--sm");
                builder.CloseComponent();
                builder.AddContent(115, " ");
                builder.AddContent(116, this.L["Camping"].Value);
                builder.CloseElement();
            }
            if (competition.TShirtAvailable)
            {
                builder.OpenElement(117, "span");
                builder.AddAttribute(118, "class", "bt-badge");
                builder.OpenComponent<Icon>(119);
                builder.AddComponentParameter(120, "Name", "shirt");
                builder.AddComponentParameter(121, "Class", "bt-icon--sm");
                builder.CloseComponent();
                builder.AddContent(122, " ");
                builder.AddContent(123, this.L["T-Shirt"].Value);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(124, "td");
            // Both branches insert fixed raw HTML through AddMarkupContent, so the markup is not
            // escaped and must stay a constant.
            if (competition.EnableMissingResultPenalty)
            {
                builder.AddMarkupContent(125, "<span class=\"bt-badge bt-badge--ok\">−10</span>");
            }
            else
            {
                builder.AddMarkupContent(126, "<span class=\"text-steel\">—</span>");
            }
            builder.CloseElement();

            builder.OpenElement(127, "td");
            builder.AddAttribute(128, "class", "bt-actions-col");
            builder.OpenElement(129, "div");
            builder.AddAttribute(130, "class", "bt-row-actions");

            builder.OpenElement(131, "a");
            builder.AddAttribute(132, "class", "btn btn-secondary btn-icon btn-sm");
            // The relative link opens the competition's public registration page in a new tab, and
            // noopener keeps that tab from reaching this window.
            builder.AddAttribute(133, "href", $"register/{competition.Id}");
            builder.AddAttribute(134, "target", "_blank");
            builder.AddAttribute(135, "rel", "noopener");
            builder.AddAttribute(136, "title", this.L["Registration page"].Value);
            builder.AddAttribute(137, "aria-label", this.L["Registration page"].Value + " " + competition.Name);
            builder.OpenComponent<Icon>(138);
            builder.AddComponentParameter(139, "Name", "user-plus");
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(140, "button");
            builder.AddAttribute(141, "class", "btn btn-secondary btn-icon btn-sm");
            // The foreach variable is a fresh variable per iteration, so each row's lambda closes
            // over its own competition object.
            builder.AddAttribute(142, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => this.EditCompetition(competition)));
            builder.AddAttribute(143, "title", this.L["Edit"].Value);
            builder.AddAttribute(144, "aria-label", this.L["Edit"].Value + " " + competition.Name);
            builder.OpenComponent<Icon>(145);
            builder.AddComponentParameter(146, "Name", "edit");
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(147, "button");
            builder.AddAttribute(148, "class", "btn btn-outline-danger btn-icon btn-sm");
            // Only the Id is captured, since deletion and the following reload need nothing else
            // from the row.
            builder.AddAttribute(149, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => this.DeleteCompetition(competition.Id)));
            builder.AddAttribute(150, "title", this.L["Delete"].Value);
            builder.AddAttribute(151, "aria-label", this.L["Delete"].Value + " " + competition.Name);
            builder.OpenComponent<Icon>(152);
            builder.AddComponentParameter(153, "Name", "trash");
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>
        /// Signed-out users and users in neither role get the page title header without tag,
        /// description or actions, followed by the sign-in message.
        /// </summary>
        private void BuildNotAuthorized(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageHeader>(160);
            builder.AddComponentParameter(161, "Title", this.L["Competitions"].Value);
            builder.CloseComponent();

            builder.OpenComponent<NotSignedIn>(162);
            builder.CloseComponent();
        }

        /// <summary>
        /// The first load runs once at initialization; the framework renders the Loading state
        /// while it is pending and re-renders when it completes.
        /// </summary>
        protected override Task OnInitializedAsync() =>
            this.LoadData();

        private async Task LoadData()
        {
            // The current principal is fetched on every call, so reloads use whatever user is
            // signed in at that moment.
            var authState = await this.AuthenticationStateProvider.GetAuthenticationStateAsync();
            var user = authState.User;

            // The service receives the user and decides which competitions come back, and the
            // result replaces the list wholesale rather than being merged.
            this.competitions = await this.CompetitionService.GetVisibleCompetitionsAsync(user);
        }

        private async Task AddNew()
        {
            // A new unsaved competition is built with the current user as its single manager, the
            // missing-result penalty enabled and local language "CZ" as defaults.
            this.currentCompetition = new Competition
            {
                ManagerAssignments =
                [
                    new ManagerAssignment
                    {
                        // The user id is awaited inside the initializer, so the modal opens only
                        // after the id has been obtained.
                        ManagerId = await this.UserIdStateService.GetUserIdAsync()
                    }
                ],
                EnableMissingResultPenalty = true,
                LocalLanguage = "CZ"
            };

            // If the modal has not been rendered yet the new competition is built but nothing is
            // shown.
            if (this.competitionEditModal != null)
            {
                await this.competitionEditModal.Open(this.currentCompetition);
            }
        }

        private async Task EditCompetition(Competition competition)
        {
            // The row's own competition object is passed to the modal; after closing or saving,
            // LoadData refetches the list from the service.
            this.currentCompetition = competition;

            if (this.competitionEditModal != null)
            {
                await this.competitionEditModal.Open(this.currentCompetition);
            }
        }

        private async Task DeleteCompetition(int competitionId)
        {
            // Without a rendered dialog there is no way to confirm, so the method returns without
            // deleting anything.
            if (this.confirmationDialog == null)
            {
                return;
            }

            var result = await this.confirmationDialog.ShowAsync(
                this.L["Confirmation"].Value,
                this.L["Are you sure you want to delete this competition?"].Value,
                this.L["Yes"].Value,
                this.L["Cancel"].Value);

            // Only a true result deletes; cancelling leaves the list untouched and skips the
            // reload.
            if (result)
            {
                await this.CompetitionService.DeleteCompetitionAsync(competitionId);

                // Reloading after the delete awaits completes makes the removed row disappear on
                // the next render.
                await this.LoadData();
            }
        }
    }
}
