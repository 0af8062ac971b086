/*
 * Renders a user-administration page by hand with RenderTreeBuilder and lets signed-in users list,
 * add, edit and delete ASP.NET Core Identity accounts according to their roles. On initialization
 * it reads the authentication state, picks the roles the current user may assign and loads the
 * visible accounts through GetUsers. Admins see every account, managers see the non-admin managers
 * of the competition selected in CompetitionState, and plain users see only their own account.
 * AddNewUser and EditUser fill the shared objUser, password, strError and CurrentUserRole fields
 * and open the modal, then SaveUser or DeleteUser writes through UserManager, closes the modal and
 * reloads the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.Localization;
using Microsoft.EntityFrameworkCore;
using CompetitionManager.Components.Shared;
using CompetitionManager.Data;
using Microsoft.JSInterop;
using System.Security.Claims;
using Microsoft.AspNetCore.Authorization;

namespace CompetitionManager.Components.Pages
{
    /// <summary>
    /// Routable component whose markup is built in code. Each render reads the fields below, so any
    /// handler that changes them shows its result on the next render.
    /// </summary>
    [Route("/administration")]
    public class Administration : ComponentBase
    {
        /// <summary>
        /// Every visible text goes through this localizer, keyed by the English text, and .Value
        /// yields the localized string.
        /// </summary>
        [Inject] private IStringLocalizer<SharedResource> L { get; set; } = null!;
        /// <summary>
        /// Supplies SelectedCompetitionId, which scopes the manager list and decides which
        /// competition a newly created account is assigned to.
        /// </summary>
        [Inject] private CompetitionStateService CompetitionState { get; set; } = null!;
        [Inject] private CompetitionService CompetitionService { get; set; } = null!;
        [Inject] private AuthenticationStateProvider AuthenticationStateProvider { get; set; } = null!;
        /// <summary>
        /// Role names are compared against both the claims principal and the identity store, so
        /// they must match the stored role names exactly. The same text also serves as the option
        /// label and value in the role select.
        /// </summary>
        string ADMINISTRATION_ROLE = "Admin";
        string MANAGER_ROLE = "Manager";
        string USER_ROLE = "User";
        [Inject] private UserManager<ApplicationUser> _UserManager { get; set; } = null!;
        /// <summary>
        /// Rows of the table. GetUsers replaces this with a new list on each call, and an empty
        /// list shows the empty state instead of the table.
        /// </summary>
        List<ApplicationUser> ColUsers = new();
        /// <summary>
        /// Working copy edited by the modal form. An empty Id means create mode: it switches the
        /// title, shows the user name field, hides the delete button and makes SaveUser create an
        /// account instead of updating one.
        /// </summary>
        ApplicationUser objUser = new ApplicationUser();
        /// <summary>
        /// Roles the current user may assign, set once in OnInitializedAsync. SaveUser refuses any
        /// other non-empty role, and the list stays empty for an anonymous visitor.
        /// </summary>
        List<string> Options = new();
        /// <summary>
        /// Holds an empty principal with no roles until OnInitializedAsync replaces it, so a
        /// GetUsers call made before that would load nothing.
        /// </summary>
        ClaimsPrincipal CurrentUser = new();
        private bool ShowPopup = false;
        /// <summary>
        /// Role bound to the select. AddNewUser does not reset it, so a new account starts with the
        /// role left by the last dialog, or User on first use.
        /// </summary>
        private string? CurrentUserRole { get; set; } = "User";
        /// <summary>
        /// Message shown in the form's alert. It is cleared at the start of each action and set by
        /// SaveUser on any failure.
        /// </summary>
        string strError = "";
        /// <summary>
        /// Password typed into the form. On edit, an empty value means the stored password is kept,
        /// and AddNewUser and EditUser clear it before opening the dialog.
        /// </summary>
        string password = "";
        /// <summary>
        /// Account of the signed-in user, looked up by name; its DomainName is copied onto the
        /// accounts this page creates.
        /// </summary>
        private ApplicationUser? CurrentApplicationUser;
        /// <summary>
        /// Authentication state cascaded from an ancestor component; it is awaited once, during
        /// initialization.
        /// </summary>
        [CascadingParameter] private Task<AuthenticationState> authenticationStateTask { get; set; } = null!;

        /// <summary>
        /// Sequence numbers passed to the builder identify source positions for Blazor's diffing.
        /// Each number must stay fixed for its call site, so new calls need fresh numbers rather
        /// than a renumbering of existing ones.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(titleBuilder => titleBuilder.AddContent(2, L["Users"].Value)));
            builder.CloseComponent();
            builder.OpenComponent<AuthorizeView>(4);
            // AuthorizeView shows Authorized to a user in any of the listed roles, and
            // NotAuthorized to everyone else, anonymous visitors included.
            builder.AddComponentParameter(5, "Roles", "Admin, Manager, User");
            // The authentication context is passed on so that the header can branch on the
            // viewer's roles.
            builder.AddAttribute(6, "Authorized", (RenderFragment<AuthenticationState>)(context => authorizedBuilder => RenderAuthorized(authorizedBuilder, context)));
            builder.AddAttribute(177, "NotAuthorized", (RenderFragment<AuthenticationState>)(context => notAuthorizedBuilder => RenderNotAuthorized(notAuthorizedBuilder)));
            builder.CloseComponent();
        }

        private void RenderAuthorized(RenderTreeBuilder builder, AuthenticationState context)
        {
            builder.OpenComponent<PageHeader>(7);
            builder.AddComponentParameter(8, "Tag", L["Access"].Value);
            builder.AddComponentParameter(9, "Title", L["Users"].Value);
            builder.AddAttribute(10, "Description", (RenderFragment)(descriptionBuilder =>
            {
                // The checks run in priority order, so an account holding both Admin and User sees
                // the admin text.
                if (context.User.IsInRole(ADMINISTRATION_ROLE))
                    descriptionBuilder.AddContent(11, L["All accounts. New accounts are assigned to the selected competition."].Value);
                else if (context.User.IsInRole(MANAGER_ROLE))
                    descriptionBuilder.AddContent(12, L["Accounts that manage the selected competition."].Value);
                else
                    descriptionBuilder.AddContent(13, L["Your account: change your e-mail or password."].Value);
            }));
            builder.AddAttribute(14, "Actions", (RenderFragment)(actionsBuilder =>
            {
                // Only admins and managers get the add button; a plain user can only edit their
                // own row.
                if (context.User.IsInRole(ADMINISTRATION_ROLE) || context.User.IsInRole(MANAGER_ROLE))
                {
                    actionsBuilder.OpenElement(15, "button");
                    actionsBuilder.AddAttribute(16, "class", "btn btn-primary");
                    actionsBuilder.AddAttribute(17, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AddNewUser));
                    actionsBuilder.OpenComponent<Icon>(18);
                    actionsBuilder.AddComponentParameter(19, "Name", "user-plus");
                    actionsBuilder.CloseComponent();
                    actionsBuilder.AddContent(20, " ");
                    actionsBuilder.AddContent(21, L["Add User"].Value);
                    actionsBuilder.CloseElement();
                }
            }));
            builder.CloseComponent();

            // With no visible accounts, for example right after an anonymous render or an empty
            // manager list, the empty state replaces the table.
            if (ColUsers.Count == 0)
            {
                builder.OpenComponent<EmptyState>(22);
                builder.AddComponentParameter(23, "IconName", "key");
                builder.AddComponentParameter(24, "Title", L["No users."].Value);
                builder.CloseComponent();
            }
            else
            {
                RenderUserTable(builder);
            }

            // The modal is always part of the tree, and ShowPopup alone decides whether it is
            // open. Its content reads objUser, so AddNewUser or EditUser must set objUser before
            // ShowPopup becomes true.
            builder.OpenComponent<Modal>(76);
            builder.AddComponentParameter(77, "IsOpen", ShowPopup);
            // An empty Id selects the add title. The eyebrow shows the name being edited, which is
            // null for a new account until one is typed.
            builder.AddComponentParameter(78, "Title", string.IsNullOrEmpty(objUser.Id) ? L["Add User"].Value : L["Edit User"].Value);
            builder.AddComponentParameter(79, "Eyebrow", objUser.UserName);
            builder.AddComponentParameter(80, "OnClose", EventCallback.Factory.Create(this, ClosePopup));
            builder.AddAttribute(81, "ChildContent", (RenderFragment)RenderUserForm);
            builder.CloseComponent();
        }

        private void RenderUserTable(RenderTreeBuilder builder)
        {
            builder.OpenElement(25, "div");
            builder.AddAttribute(26, "class", "table-responsive");
            builder.OpenElement(27, "table");
            builder.AddAttribute(28, "class", "table");
            builder.AddAttribute(29, "data-testid", "users-table");

            builder.OpenElement(30, "thead");
            builder.OpenElement(31, "tr");
            builder.OpenElement(32, "th");
            builder.AddAttribute(33, "scope", "col");
            builder.AddContent(34, L["User Name"].Value);
            builder.CloseElement();
            builder.OpenElement(36, "th");
            builder.AddAttribute(37, "scope", "col");
            builder.AddContent(38, L["Email"].Value);
            builder.CloseElement();
            builder.OpenElement(40, "th");
            builder.AddAttribute(41, "scope", "col");
            builder.AddContent(42, L["Id"].Value);
            builder.CloseElement();
            builder.OpenElement(44, "th");
            builder.AddAttribute(45, "scope", "col");
            builder.AddAttribute(46, "class", "text-end bt-actions-col");
            builder.AddContent(47, L["Actions"].Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(49, "tbody");
            // Each row's edit handler closes over that iteration's user, so clicking a row edits
            // that account. The sequence numbers inside the loop repeat for every row.
            foreach (var user in ColUsers)
            {
                builder.OpenElement(50, "tr");
                builder.OpenElement(51, "td");
                builder.OpenElement(52, "strong");
                builder.AddContent(53, user.UserName);
                builder.CloseElement();
                builder.CloseElement();
                builder.OpenElement(55, "td");
                builder.AddContent(56, user.Email);
                builder.CloseElement();
                builder.OpenElement(58, "td");
                builder.AddAttribute(59, "class", "text-caption");
                builder.OpenElement(60, "code");
                builder.AddAttribute(61, "class", "text-caption");
                // Shows at most the first eight characters of the Id, always followed by an
                // ellipsis. A 36-character GUID string shows its first eight characters; a
                // five-character Id shows all five.
                builder.AddContent(62, user.Id.Substring(0, Math.Min(8, user.Id.Length)));
                builder.AddMarkupContent(63, "…");
                builder.CloseElement();
                builder.CloseElement();
                builder.OpenElement(65, "td");
                builder.AddAttribute(66, "class", "bt-actions-col");
                builder.OpenElement(67, "div");
                builder.AddAttribute(68, "class", "bt-row-actions");
                builder.OpenElement(69, "button");
                builder.AddAttribute(70, "class", "btn btn-secondary btn-icon btn-sm");
                builder.AddAttribute(71, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => EditUser(user)));
                builder.AddAttribute(72, "title", L["Edit"].Value);
                builder.AddAttribute(73, "aria-label", L["Edit"].Value + " " + user.UserName);
                builder.OpenComponent<Icon>(74);
                builder.AddComponentParameter(75, "Name", "edit");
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

        private void RenderUserForm(RenderTreeBuilder builder)
        {
            builder.OpenElement(82, "form");
            // Submitting runs SaveUser. The prevent-default flag keeps the browser from performing
            // a normal form post and page reload.
            builder.AddAttribute(83, "onsubmit", EventCallback.Factory.Create<EventArgs>(this, SaveUser));
            builder.AddEventPreventDefaultAttribute(84, "onsubmit", true);

            builder.OpenElement(85, "div");
            builder.AddAttribute(86, "class", "bt-modal-body");
            // A user name can only be typed when creating. An existing account's name appears only
            // in the modal eyebrow, and SaveUser never changes it.
            if (string.IsNullOrEmpty(objUser.Id))
            {
                builder.OpenElement(87, "div");
                builder.AddAttribute(88, "class", "bt-field");
                builder.OpenElement(89, "label");
                builder.AddAttribute(90, "for", "user-name");
                builder.AddContent(91, L["User Name"].Value);
                builder.CloseElement();
                builder.OpenElement(93, "input");
                builder.AddAttribute(94, "id", "user-name");
                builder.AddAttribute(95, "type", "text");
                builder.AddAttribute(96, "autocomplete", "off");
                // The value attribute, the change binder and SetUpdatesAttributeName together give
                // two-way binding: the field is written on change, and the renderer knows the
                // browser has already updated value itself.
                builder.AddAttribute(97, "value", BindConverter.FormatValue(objUser.UserName));
                builder.AddAttribute(98, "onchange", EventCallback.Factory.CreateBinder(this, (string? value) => objUser.UserName = value, objUser.UserName));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.OpenElement(100, "span");
                builder.AddAttribute(101, "class", "bt-field-hint");
                builder.AddContent(102, L["Usually the e-mail address; used to log in."].Value);
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.OpenElement(103, "div");
            builder.AddAttribute(104, "class", "bt-field");
            builder.OpenElement(105, "label");
            builder.AddAttribute(106, "for", "user-email");
            builder.AddContent(107, L["Email"].Value);
            builder.CloseElement();
            builder.OpenElement(109, "input");
            builder.AddAttribute(110, "id", "user-email");
            builder.AddAttribute(111, "type", "email");
            builder.AddAttribute(112, "autocomplete", "off");
            builder.AddAttribute(113, "value", BindConverter.FormatValue(objUser.Email));
            builder.AddAttribute(114, "onchange", EventCallback.Factory.CreateBinder(this, (string? value) => objUser.Email = value, objUser.Email));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(116, "div");
            builder.AddAttribute(117, "class", "bt-field");
            builder.OpenElement(118, "label");
            builder.AddAttribute(119, "for", "user-password");
            builder.AddContent(120, L["Password"].Value);
            builder.CloseElement();
            builder.OpenElement(122, "input");
            builder.AddAttribute(123, "id", "user-password");
            builder.AddAttribute(124, "type", "password");
            builder.AddAttribute(125, "autocomplete", "new-password");
            builder.AddAttribute(126, "value", BindConverter.FormatValue(password));
            // A cleared box stores an empty string, never null, so SaveUser's empty check reads it
            // as keep the current password.
            builder.AddAttribute(127, "onchange", EventCallback.Factory.CreateBinder(this, (string? value) => password = value ?? "", password));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            // The keep-password hint appears only when editing, because creating an account always
            // passes the typed password to CreateAsync.
            if (!string.IsNullOrEmpty(objUser.Id))
            {
                builder.OpenElement(128, "span");
                builder.AddAttribute(129, "class", "bt-field-hint");
                builder.AddContent(130, L["Leave empty to keep the current password."].Value);
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.OpenElement(132, "div");
            builder.AddAttribute(133, "class", "bt-field");
            builder.OpenElement(134, "label");
            builder.AddAttribute(135, "for", "user-role");
            builder.AddContent(136, L["Role"].Value);
            builder.CloseElement();
            // The select lists only Options. If CurrentUserRole holds a role outside them,
            // SaveUser refuses it with Role not allowed.
            builder.OpenElement(138, "select");
            builder.AddAttribute(139, "id", "user-role");
            builder.AddAttribute(140, "value", BindConverter.FormatValue(CurrentUserRole));
            builder.AddAttribute(141, "onchange", EventCallback.Factory.CreateBinder(this, (string? value) => CurrentUserRole = value, CurrentUserRole));
            builder.SetUpdatesAttributeName("value");
            foreach (var option in Options)
            {
                builder.OpenElement(142, "option");
                builder.AddAttribute(143, "value", option);
                builder.AddContent(144, option);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();

            // The alert is rendered only while strError is non-empty, so clearing it at the start
            // of an action hides a stale message.
            if (!string.IsNullOrEmpty(strError))
            {
                builder.OpenElement(145, "div");
                builder.AddAttribute(146, "class", "alert alert-danger");
                builder.AddAttribute(147, "role", "alert");
                builder.OpenComponent<Icon>(148);
                builder.AddComponentParameter(149, "Name", "alert");
                builder.CloseComponent();
                builder.AddContent(150, " ");
                builder.OpenElement(151, "span");
                builder.AddContent(152, strError);
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.OpenElement(154, "div");
            builder.AddAttribute(155, "class", "bt-modal-footer");
            // Delete appears only for an existing account; it is a plain button, so clicking it
            // never submits the form.
            if (!string.IsNullOrEmpty(objUser.Id))
            {
                builder.OpenElement(156, "button");
                builder.AddAttribute(157, "type", "button");
                builder.AddAttribute(158, "class", "btn btn-outline-danger me-auto");
                builder.AddAttribute(159, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, DeleteUser));
                builder.OpenComponent<Icon>(160);
                builder.AddComponentParameter(161, "Name", "trash");
                builder.CloseComponent();
                builder.AddContent(162, " ");
                builder.AddContent(163, L["Delete"].Value);
                builder.CloseElement();
            }
            // Cancel is type button, so it closes the dialog without triggering SaveUser.
            builder.OpenElement(164, "button");
            builder.AddAttribute(165, "type", "button");
            builder.AddAttribute(166, "class", "btn btn-secondary");
            builder.AddAttribute(167, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClosePopup));
            builder.AddContent(168, L["Cancel"].Value);
            builder.CloseElement();
            builder.OpenElement(170, "button");
            builder.AddAttribute(171, "type", "submit");
            builder.AddAttribute(172, "class", "btn btn-primary");
            builder.OpenComponent<Icon>(173);
            builder.AddComponentParameter(174, "Name", "check");
            builder.CloseComponent();
            builder.AddContent(175, " ");
            builder.AddContent(176, L["Save"].Value);
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>
        /// Anonymous visitors and accounts outside the three roles get only a title and the sign-in
        /// notice.
        /// </summary>
        private void RenderNotAuthorized(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageHeader>(178);
            builder.AddComponentParameter(179, "Title", L["Users"].Value);
            builder.CloseComponent();
            builder.OpenComponent<NotSignedIn>(181);
            builder.CloseComponent();
        }

        /// <summary>
        /// Runs only after the cascaded state is available. It stores the principal and returns
        /// early for anonymous users, leaving Options and ColUsers empty; otherwise it loads the
        /// current account, the assignable roles and the list.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            var state = await authenticationStateTask;
            this.CurrentUser = state.User;
            if (CurrentUser.Identity?.IsAuthenticated != true) return;
            this.CurrentApplicationUser = await _UserManager.FindByNameAsync(CurrentUser.Identity!.Name!);
            // The three checks are not exclusive and run in order, so the last matching role
            // decides. An account in both Admin and User ends with only User in Options.
            if (CurrentUser.IsInRole(ADMINISTRATION_ROLE))
                Options = new List<string> { USER_ROLE, MANAGER_ROLE, ADMINISTRATION_ROLE };
            if (CurrentUser.IsInRole(MANAGER_ROLE))
                Options = new List<string> { USER_ROLE, MANAGER_ROLE };
            if (CurrentUser.IsInRole(USER_ROLE))
                Options = new List<string> { USER_ROLE };
            await GetUsers();
        }

        // Nacteni uzivatelu
        public async Task GetUsers()
        {
            // Rebuilds ColUsers from scratch. The role branches add their rows in turn, so an
            // account holding several roles gets each branch's rows appended, and the same account
            // can appear more than once.
            strError = "";
            ColUsers = new List<ApplicationUser>();
            if (CurrentUser.IsInRole(ADMINISTRATION_ROLE))
            {
                // Projects only the Id, name and email, and fills PasswordHash with a fixed
                // asterisk string, so no stored hash is loaded into the page's objects.
                var fUsers = await _UserManager.Users
                    .Select(x => new ApplicationUser
                    {
                        Id = x.Id,
                        UserName = x.UserName,
                        Email = x.Email,
                        PasswordHash = "*****"
                    })
                    .ToListAsync();
                ColUsers.AddRange(fUsers);
            }
            if (CurrentUser.IsInRole(MANAGER_ROLE))
            {
                // Managers see the managers of the selected competition minus every admin; admin
                // Ids are collected into a set and skipped. Example: for managers A and B plus
                // admin C, the table lists A and B.
                var fAllAdmins = await _UserManager.GetUsersInRoleAsync(ADMINISTRATION_ROLE);
                var fFoundIds = fAllAdmins.Select(a => a.Id).ToHashSet();
                var fCompetitionManagers = await CompetitionService.GetManagersForCompetitionAsync(CompetitionState.SelectedCompetitionId);
                foreach (var cf in fCompetitionManagers)
                {
                    if (!fFoundIds.Contains(cf.Id))
                    {
                        ColUsers.Add(new ApplicationUser
                        {
                            Id = cf.Id,
                            UserName = cf.UserName,
                            Email = cf.Email,
                            PasswordHash = "*****"
                        });
                    }
                }
            }
            // Plain users get only the account whose name equals the signed-in name; EF Core runs
            // the query in the database.
            if (CurrentUser.IsInRole(USER_ROLE))
            {
                var fUsers = await _UserManager.Users
                    .Where(u => u.UserName == CurrentUser.Identity!.Name)
                    .Select(x => new ApplicationUser
                    {
                        Id = x.Id,
                        UserName = x.UserName,
                        Email = x.Email,
                        PasswordHash = "*****"
                     })
                    .ToListAsync();
                ColUsers.AddRange(fUsers);
            }
        }

        // Novy uzivatel
        private void AddNewUser()
        {
            // A fresh object with an explicit empty Id puts the form into create mode. Clearing
            // the password and error keeps leftovers from the previous dialog out.
            objUser = new ApplicationUser();
            password = "";
            strError = "";
            objUser.Id = "";
            ShowPopup = true;
        }
        /// <summary>
        /// Runs on form submit. Any failure sets strError and returns with the dialog still open,
        /// and only full success closes it and reloads the list. Exceptions from the identity store
        /// or the competition service are caught and shown by their innermost message.
        /// </summary>
        private async Task SaveUser()
        {
            try
            {
                strError = "";
                // An empty role skips both this check and the later role assignment. Any other
                // role must be one the current user may grant; for example, a manager choosing
                // Admin is refused.
                if (!string.IsNullOrEmpty(CurrentUserRole) && !Options.Contains(CurrentUserRole))
                {
                    strError = "Role not allowed.";
                    return;
                }
                ApplicationUser fUser;
                if (!string.IsNullOrEmpty(objUser.Id))
                {
                    // The account is reloaded from the store, because objUser is only a detached
                    // copy holding the Id, name and email.
                    fUser = await _UserManager.FindByIdAsync(objUser.Id);
                    if (fUser is null)
                    {
                        strError = "User not found.";
                        return;
                    }
                    // Only the email changes on the stored account. It is saved before the
                    // password step, so a rejected password still leaves the new email in place.
                    fUser.Email = objUser.Email;
                    var updateResult = await _UserManager.UpdateAsync(fUser);
                    if (!updateResult.Succeeded)
                    {
                        strError = updateResult.Errors.FirstOrDefault()?.Description ?? "User update failed.";
                        return;
                    }
                    if (!string.IsNullOrEmpty(password))
                    {
                        // A reset token lets the password be replaced without the old one. The
                        // password validators still apply, and their first error is shown.
                        var token = await _UserManager.GeneratePasswordResetTokenAsync(fUser);
                        var result = await _UserManager.ResetPasswordAsync(fUser, token, password);
                        if (!result.Succeeded)
                        {
                            strError = result.Errors.FirstOrDefault()?.Description ?? "Password error";
                            return;
                        }
                    }
                    // All current roles are removed and the chosen one is added, so the account
                    // ends with exactly one role, or with none if the selected role is empty.
                    var roles = await _UserManager.GetRolesAsync(fUser);
                    await _UserManager.RemoveFromRolesAsync(fUser, roles);
                    if (!string.IsNullOrEmpty(CurrentUserRole))
                        await _UserManager.AddToRoleAsync(fUser, CurrentUserRole!);
                }
                else
                {
                    // New accounts are marked as having a confirmed email and take the creator's
                    // DomainName, falling back to a fixed domain when the creator's record was not
                    // found.
                    ApplicationUser fNewUser = new ApplicationUser();
                    fNewUser.UserName = objUser.UserName;
                    fNewUser.Email = objUser.Email;
                    fNewUser.EmailConfirmed = true;
                    fNewUser.DomainName = CurrentApplicationUser?.DomainName ?? "competition.example";
                    fUser = fNewUser;
                    // CreateAsync hashes the password and runs the user and password validators;
                    // on failure, no role or competition link is added.
                    IdentityResult result = await _UserManager.CreateAsync(fUser, password);
                    if (!result.Succeeded)
                    {
                        strError = result.Errors.FirstOrDefault()?.Description ?? "User creation failed.";
                        return;
                    }
                    if (!string.IsNullOrEmpty(CurrentUserRole))
                        await _UserManager.AddToRoleAsync(fUser, CurrentUserRole!);
                    // Accounts created by an admin or a manager are linked as managers of the
                    // selected competition.
                    if (CurrentUser.IsInRole(ADMINISTRATION_ROLE) || CurrentUser.IsInRole(MANAGER_ROLE))
                        await CompetitionService.AssignManagerToCompetitionAsync(fUser.Id, CompetitionState.SelectedCompetitionId);
                }
                // The popup is closed before the reload, so the next render shows the refreshed
                // table without the dialog.
                ShowPopup = false;
                await GetUsers();
            }
            catch (Exception ex)
            {
                // GetBaseException yields the innermost exception, for example a database error
                // wrapped in EF Core's update exception.
                strError = ex.GetBaseException().Message;
            }
        }
        // Editace uzivatele
        async Task EditUser(ApplicationUser _ApplicationUser)
        {
            // Copies only the Id, name and email into a new object, so edits in the form do not
            // touch the table row until they are saved.
            objUser = new ApplicationUser { Id = _ApplicationUser.Id, UserName = _ApplicationUser.UserName, Email = _ApplicationUser.Email };
            password = "";
            strError = "";
            // The role shown in the select comes from the store. The checks run in order, so the
            // last role held wins, and an account in none of them keeps the previous selection.
            var user = await _UserManager.FindByIdAsync(objUser.Id);
            if (user is not null)
            {
                if (await _UserManager.IsInRoleAsync(user, ADMINISTRATION_ROLE))
                    CurrentUserRole = ADMINISTRATION_ROLE;
                if (await _UserManager.IsInRoleAsync(user, MANAGER_ROLE))
                    CurrentUserRole = MANAGER_ROLE;
                if (await _UserManager.IsInRoleAsync(user, USER_ROLE))
                    CurrentUserRole = USER_ROLE;
            }
            ShowPopup = true;
        }
        // Delete
        private async Task DeleteUser()
        {
            // Closes the dialog first, then deletes the account found by objUser.Id if it still
            // exists and reloads the list. When the account is already gone, it only reloads.
            ShowPopup = false;
            var fUser = await _UserManager.FindByIdAsync(objUser.Id);
            if (fUser != null)
                await _UserManager.DeleteAsync(fUser);
            await GetUsers();
        }
        // Zavreni popup
        private void ClosePopup()
        {
            // Only hides the modal; objUser and the other fields keep their values until the next
            // AddNewUser or EditUser resets them.
            ShowPopup = false;
        }
    }
}
