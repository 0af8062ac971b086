/*
 * Checks the first-run setup and the competition service against a real program instance per test,
 * each built by TestApp on its own database file. The setup tests check what a completed run
 * leaves behind: the admin in the Admin role, one Standard category, a manager assignment and the
 * completed flag. They also check that a refused run leaves nothing. The later tests start from
 * SetUpAsync and then drive the competition service, the Administration page rendered through
 * bUnit, and the backup and restore calls, reading results back through fresh database contexts.
 */
using System.Security.Claims;
using Bunit;
using CompetitionManager.Components.Pages;
using CompetitionManager.Data;
using CompetitionManager.Setup;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace CompetitionManager.Tests;

public class CompetitionTests
{
    /// <summary>
    /// Builds the principal passed to the visibility query. With a null role the identity has no
    /// claims and no authentication type, so it counts as anonymous. Otherwise the "test" type
    /// makes it authenticated and the id goes into the name identifier claim, left empty where only
    /// the role matters.
    /// </summary>
    private static ClaimsPrincipal User(string? role, string id = "") =>
        new(new ClaimsIdentity(
            role == null ? [] : [new Claim(ClaimTypes.Role, role), new Claim(ClaimTypes.NameIdentifier, id)],
            role == null ? null : "test"));

    [Fact]
    public async Task Setup_makes_the_admin_and_the_competition_once()
    {
        using var app = new TestApp();
        var (admin, competition) = await app.SetUpAsync();

        var users = app.Get<UserManager<ApplicationUser>>();
        // The admin is looked up by the address SetUpAsync uses and must hold the Admin role.
        Assert.True(await users.IsInRoleAsync((await users.FindByEmailAsync("admin@example.com"))!, "Admin"));
        await using var db = app.Db();
        Assert.Equal(["Standard"], await db.Categories.Select(c => c.Name).ToListAsync());
        // Setup also makes the admin a manager of the competition it creates.
        Assert.True(await db.ManagerAssignments.AnyAsync(m => m.ManagerId == admin.Id && m.CompetitionId == competition.Id));
        Assert.True(await app.Get<SetupState>().IsCompletedAsync());

        // A second run with different data must be refused with the message below and must create
        // no admin.
        var (errors, again) = await app.Get<SetupService>().CompleteAsync(new SetupRequest { Email = "b@example.com", Password = "Secret1!", CompetitionName = "X" });
        Assert.Null(again);
        Assert.Contains("The setup has already been completed.", errors);
    }

    /// <summary>
    /// One case has an empty email, the other a password of only three characters.
    /// </summary>
    [Theory]
    [InlineData("", "Secret1!")]
    [InlineData("admin@example.com", "abc")]
    public async Task Setup_refuses_an_invalid_account_and_leaves_nothing(string email, string password)
    {
        using var app = new TestApp();

        var (errors, admin) = await app.Get<SetupService>().CompleteAsync(new SetupRequest { Email = email, Password = password, CompetitionName = "Cup" });

        Assert.Null(admin);
        Assert.NotEmpty(errors);
        await using var db = app.Db();
        // Nothing from the refused run may remain: there is no competition, and setup still counts
        // as not completed, so it can be run again.
        Assert.False(await db.Competitions.AnyAsync());
        Assert.False(await app.Get<SetupState>().IsCompletedAsync());
    }

    [Fact]
    public async Task Competitions_are_added_edited_listed_per_user_and_deleted()
    {
        using var app = new TestApp();
        var (_, first) = await app.SetUpAsync();
        var service = app.Get<CompetitionService>();
        var changes = 0;
        // Counts every change notification raised by this one service instance over the calls
        // below.
        service.OnCompetitionsChanged += () => changes++;

        var hidden = new Competition { Name = "Closed training", IsHidden = true, LocalLanguage = "CZ" };
        await service.AddCompetitionAsync(hidden, []);
        hidden.Name = "Closed training 2";
        await service.UpdateCompetitionAsync(hidden);
        Assert.Equal("Closed training 2", (await service.GetCompetitionByIdAsync(hidden.Id))!.Name);
        // Adding a competition with an empty list still gives it a Standard category.
        Assert.Equal(["Standard"], (await app.Get<CategoryService>().GetAllCategoriesAsync(hidden.Id)).Select(c => c.Name));

        var managers = app.Get<UserManager<ApplicationUser>>();
        var manager = new ApplicationUser { UserName = "m@example.com", Email = "m@example.com" };
        await managers.CreateAsync(manager, "Secret1!");
        await service.AssignManagerToCompetitionAsync(manager.Id, hidden.Id);
        // The same manager is assigned twice, yet the manager must still be listed only once
        // below.
        await service.AssignManagerToCompetitionAsync(manager.Id, hidden.Id);

        // The admin sees both competitions, including the hidden one. The manager sees only the
        // one assigned, and an anonymous user sees only the visible first one.
        Assert.Equal(2, (await service.GetVisibleCompetitionsAsync(User("Admin"))).Count);
        Assert.Equal([hidden.Id], (await service.GetVisibleCompetitionsAsync(User("Manager", manager.Id))).Select(c => c.Id));
        Assert.Equal([first.Id], (await service.GetVisibleCompetitionsAsync(User(null))).Select(c => c.Id));
        Assert.Equal(["m@example.com"], (await service.GetManagersForCompetitionAsync(hidden.Id)).Select(m => m.Email));

        await service.RemoveManagerFromCompetitionAsync(manager.Id, hidden.Id);
        Assert.Empty(await service.GetCompetitionsForManagerAsync(manager.Id));

        await service.DeleteCompetitionAsync(hidden.Id);
        Assert.Null(await service.GetCompetitionByIdAsync(hidden.Id));
        // Six changing calls were made above, and exactly five notifications are expected.
        Assert.Equal(5, changes);
    }

    [Fact]
    public async Task Account_added_by_a_manager_manages_the_competition_and_stays_in_the_list()
    {
        using var app = new TestApp();
        var (_, competition) = await app.SetUpAsync();
        var users = app.Get<UserManager<ApplicationUser>>();
        var manager = new ApplicationUser { UserName = "m@example.com", Email = "m@example.com" };
        await users.CreateAsync(manager, "Secret1!");
        await users.AddToRoleAsync(manager, "Manager");
        await app.Get<CompetitionService>().AssignManagerToCompetitionAsync(manager.Id, competition.Id);
        using var components = app.Components();
        // The rendered page sees a signed-in user in the Manager role, matching the account
        // created above.
        components.AddAuthorization().SetAuthorized("m@example.com").SetRoles("Manager");
        // The page works on the competition chosen in this state service, as a circuit would after
        // a selection.
        components.Services.GetRequiredService<CompetitionStateService>().SelectedCompetitionId = competition.Id;
        var page = components.Render<Administration>();

        page.FindAll("button").Single(b => b.TextContent.Contains("Add User")).Click();
        page.Find("#user-name").Change("helper@example.com");
        page.Find("#user-email").Change("helper@example.com");
        page.Find("#user-password").Change("Secret1!");
        await page.Find("form").SubmitAsync();

        // The table refreshes only after the form is handled, so the assertion is retried until it
        // holds or times out.
        page.WaitForAssertion(() => Assert.Contains("helper@example.com", page.Find("[data-testid=users-table]").TextContent));
        var helper = (await users.FindByNameAsync("helper@example.com"))!;
        // The new account is made a manager of the competition that was selected when it was
        // added.
        Assert.Equal([competition.Id], (await app.Get<CompetitionService>().GetCompetitionsForManagerAsync(helper.Id)).Select(c => c.Id));
    }

    [Fact]
    public async Task Backups_restore_into_an_empty_database()
    {
        using var source = new TestApp();
        var (_, competition) = await source.SetUpAsync();
        var whole = await source.Get<CompetitionService>().BackupAllAsync();
        var one = await source.Get<CompetitionService>().BackupCompetitionAsync(competition.Id);

        using var target = new TestApp();
        // The target database is empty, so the whole backup brings in both the competition and the
        // admin account.
        await target.Get<CompetitionService>().RestoreAllAsync(whole);
        await using (var db = target.Db())
        {
            Assert.Equal(["Spring Cup"], await db.Competitions.Select(c => c.Name).ToListAsync());
            Assert.True(await db.Users.AnyAsync(u => u.Email == "admin@example.com"));
        }

        await target.Get<CompetitionService>().RestoreCompetitionAsync(one);
        await using (var db = target.Db())
        {
            // Restoring a single competition into a database that already holds it adds a second
            // copy beside the first rather than replacing it. Each copy has its own Standard
            // category, hence two categories.
            Assert.Equal(2, await db.Competitions.CountAsync(c => c.Name == "Spring Cup"));
            Assert.Equal(2, await db.Categories.CountAsync());
        }
    }
}
