/*
 * Lets an admin or manager choose an account and tick which competitions it may manage and score.
 * OnInitializedAsync finds the signed-in user and fills the account and competition lists
 * according to its role. BuildRenderTree draws a select from those accounts and, once one is
 * chosen, one checkbox per competition. Choosing an account runs OnUserChanged, which loads the
 * competitions that account already manages into assignedCompetitionIds so IsAssigned can tick the
 * boxes. Each checkbox change runs OnAssignmentChanged, which rechecks the caller's role, saves
 * through CompetitionService and then updates the local set.
 */
using CompetitionManager.Components.Shared;
using CompetitionManager.Data;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.Localization;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace CompetitionManager.Components.Pages
{
    [Route("/managers")]
    public class Managers : ComponentBase
    {
        /// <summary>
        /// Accounts offered in the select; filled once on initialization and left empty when no
        /// signed-in user is found.
        /// </summary>
        private List<ApplicationUser> users = new();
        /// <summary>
        /// Account being edited; null until a listed account is chosen, and the checkbox panel
        /// renders only while it is set.
        /// </summary>
        private ApplicationUser selectedUser;
        /// <summary>
        /// Competitions shown as checkboxes; for a non-admin this is also the only set it may
        /// assign from.
        /// </summary>
        private List<Competition> competitions = new();
        private ApplicationUser currentUser;
        /// <summary>
        /// Ids of competitions the selected account already manages, kept as a set so each
        /// checkbox's IsAssigned call during render is a constant-time lookup.
        /// </summary>
        private HashSet<int> assignedCompetitionIds = new();
        /// <summary>
        /// Role flags are computed once on initialization; isAdmin lifts the target-role and
        /// competition checks in OnAssignmentChanged.
        /// </summary>
        private bool isAdmin;
        private bool isManager;

        [Inject] private IStringLocalizer<SharedResource> L { get; set; }
        [Inject] private UserIdStateService UserIdStateService { get; set; }
        [Inject] private UserManager<ApplicationUser> UserManager { get; set; }
        [Inject] private CompetitionService CompetitionService { get; set; }

        /// <summary>
        /// The render tree is built by hand: each sequence number marks one fixed source position
        /// and must stay unique and unchanged, so the numbers inside the loops repeat for every
        /// item by design.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title =>
            {
                title.AddContent(2, L["Managers"].Value);
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(3, "\r\n\r\n");

            builder.OpenComponent<AuthorizeView>(4);
            // AuthorizeView reads the comma-separated list as any-of, so a user in either role
            // sees the Authorized content.
            builder.AddComponentParameter(5, "Roles", "Admin,Manager");
            builder.AddAttribute(6, "Authorized", (RenderFragment<AuthenticationState>)(context => content =>
            {
                content.OpenComponent<PageHeader>(7);
                content.AddComponentParameter(8, "Tag", L["Access"].Value);
                content.AddComponentParameter(9, "Title", L["Competition Manager Assignments"].Value);
                content.AddAttribute(10, "Description", (RenderFragment)(description =>
                {
                    description.AddContent(11, L["Choose an account and tick the competitions it may manage and score."].Value);
                }));
                content.CloseComponent();
                content.AddMarkupContent(12, "\r\n\r\n        ");

                content.OpenElement(13, "div");
                content.AddAttribute(14, "class", "bt-grid bt-grid--2 align-items-start");

                content.OpenElement(15, "div");
                content.AddAttribute(16, "class", "bt-panel bt-cut");
                content.OpenElement(17, "div");
                content.AddAttribute(18, "class", "bt-field mb-0");
                content.OpenElement(19, "label");
                content.AddAttribute(20, "for", "manager-select");
                content.AddContent(21, L["Select manager:"].Value);
                content.CloseElement();
                content.AddMarkupContent(22, "\r\n                    ");
                content.OpenElement(23, "select");
                content.AddAttribute(24, "id", "manager-select");
                // Because the callback targets this component, the page rerenders after
                // OnUserChanged finishes and shows the panel for the new account.
                content.AddAttribute(25, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnUserChanged));
                content.OpenElement(26, "option");
                content.AddAttribute(27, "value");
                content.AddContent(28, L["-- Select Manager --"].Value);
                content.CloseElement();
                foreach (var user in users)
                {
                    content.OpenElement(29, "option");
                    content.AddAttribute(30, "value", user.Id);
                    // A false boolean attribute is left out, so only the option matching
                    // selectedUser is marked selected and the choice survives rerenders.
                    content.AddAttribute(31, "selected", selectedUser?.Id == user.Id);
                    content.AddContent(32, user.UserName);
                    content.CloseElement();
                }
                content.CloseElement();
                content.CloseElement();
                content.CloseElement();

                if (selectedUser != null)
                {
                    content.OpenElement(33, "div");
                    content.AddAttribute(34, "class", "bt-panel bt-panel--flush");
                    content.OpenElement(35, "div");
                    content.AddAttribute(36, "class", "bt-panel-head");
                    content.OpenElement(37, "h2");
                    content.AddAttribute(38, "class", "h4 mb-0");
                    content.AddContent(39, selectedUser.UserName);
                    content.CloseElement();
                    content.CloseElement();
                    content.AddMarkupContent(40, "\r\n                    ");
                    content.OpenElement(41, "div");
                    content.AddAttribute(42, "class", "p-3 pt-0 d-grid gap-2");
                    content.AddAttribute(43, "data-testid", "assignments");
                    foreach (var comp in competitions)
                    {
                        // The shared id ties the label to its checkbox, so clicking the name
                        // toggles it; competition 7 gives assign-7.
                        var inputId = $"assign-{comp.Id}";
                        content.OpenElement(44, "label");
                        content.AddAttribute(45, "class", "bt-check");
                        content.AddAttribute(46, "for", inputId);
                        content.OpenElement(47, "input");
                        content.AddAttribute(48, "type", "checkbox");
                        content.AddAttribute(49, "id", inputId);
                        content.AddAttribute(50, "checked", IsAssigned(comp.Id));
                        // A checkbox change event carries a bool, so the cast yields the new
                        // checked state, which decides between assign and remove.
                        content.AddAttribute(51, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this,
                            e => OnAssignmentChanged(comp.Id, (bool)e.Value)));
                        content.CloseElement();
                        content.AddMarkupContent(52, "\r\n                                ");
                        content.OpenElement(53, "span");
                        content.AddContent(54, comp.Name);
                        content.CloseElement();
                        content.CloseElement();
                    }
                    content.CloseElement();
                    content.CloseElement();
                }

                content.CloseElement();
            }));
            builder.AddAttribute(55, "NotAuthorized", (RenderFragment<AuthenticationState>)(context => content =>
            {
                content.OpenComponent<PageHeader>(56);
                content.AddComponentParameter(57, "Title", L["Managers"].Value);
                content.CloseComponent();
                content.AddMarkupContent(58, "\r\n        ");
                content.OpenComponent<NotSignedIn>(59);
                content.CloseComponent();
            }));
            builder.CloseComponent();
        }

        protected override async Task OnInitializedAsync()
        {
            // Any early return leaves users and competitions empty, so the page shows only the
            // placeholder option.
            var currentUserId = await UserIdStateService.GetUserIdAsync();

            if (string.IsNullOrEmpty(currentUserId)) return;

            currentUser = await UserManager.FindByIdAsync(currentUserId);
            if (currentUser == null) return;

            isAdmin = await UserManager.IsInRoleAsync(currentUser, "Admin");
            isManager = await UserManager.IsInRoleAsync(currentUser, "Manager");

            // Admin is checked first, so an account in both roles gets the full lists; an account
            // in neither role keeps empty lists.
            if (isAdmin)
            {
                users = UserManager.Users.ToList();
                competitions = await CompetitionService.GetAllCompetitionsAsync();
            }
            else if (isManager)
            {
                // A manager sees only accounts in the User role, excluding itself, and only the
                // competitions it manages itself.
                var allUsers = await UserManager.GetUsersInRoleAsync("User");
                users = allUsers.Where(u => u.Id != currentUserId).ToList();
                competitions = await CompetitionService.GetCompetitionsForManagerAsync(currentUserId);
            }
        }

        private async Task OnUserChanged(ChangeEventArgs e)
        {
            var userId = e.Value?.ToString();
            // The lookup searches only the loaded users, so a value that matches none of them sets
            // selectedUser to null and hides the panel.
            selectedUser = users.FirstOrDefault(u => u.Id == userId);

            if (selectedUser != null)
            {
                var managed = await CompetitionService.GetCompetitionsForManagerAsync(selectedUser.Id);
                assignedCompetitionIds = managed.Select(c => c.Id).ToHashSet();
            }
        }

        private bool IsAssigned(int competitionId) => assignedCompetitionIds.Contains(competitionId);

        private async Task OnAssignmentChanged(int competitionId, bool assign)
        {
            // Changes are ignored until both the account being edited and the signed-in user are
            // known.
            if (selectedUser == null || currentUser == null) return;

            // Guard server-side, not just in the UI.
            if (!isAdmin)
            {
                // A non-admin may not change an admin, a manager or its own account; such changes
                // return without saving anything.
                var targetRoles = await UserManager.GetRolesAsync(selectedUser);
                if (targetRoles.Contains("Admin") || targetRoles.Contains("Manager") ||
                    selectedUser.Id == currentUser.Id)
                {
                    return;
                }
            }

            if (assign)
            {
                // Non-admins may assign only competitions from their own list; for example, a
                // manager of competitions 3 and 5 cannot assign 8.
                if (!isAdmin && !competitions.Any(c => c.Id == competitionId)) return;

                await CompetitionService.AssignManagerToCompetitionAsync(
                    selectedUser.Id, competitionId);
                // The local set changes only after the service call returns, so a call that throws
                // leaves IsAssigned as it was.
                assignedCompetitionIds.Add(competitionId);
            }
            else
            {
                await CompetitionService.RemoveManagerFromCompetitionAsync(
                    selectedUser.Id, competitionId);
                assignedCompetitionIds.Remove(competitionId);
            }
        }
    }
}
