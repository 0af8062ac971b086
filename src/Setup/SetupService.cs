/*
 * Creates the roles, the first admin and the first competition inside one database transaction,
 * then marks SetupState as completed. The user check runs after the transaction begins, so a
 * second request that finds existing users gets an error. Identity failures come back as
 * description strings with a null admin, and the method returns without committing.
 */
using CompetitionManager.Data;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;

namespace CompetitionManager.Setup;

/// <summary>
/// Performs the one-time initial setup: creates the roles, the first admin account and
/// the first competition. Must NOT be invoked when <see cref="SetupState"/> is already completed.
/// </summary>
public sealed class SetupService(
    CompetitionDbContext db,
    UserManager<ApplicationUser> userManager,
    RoleManager<IdentityRole> roleManager,
    SetupState state)
{
    public async Task<(List<string> Errors, ApplicationUser? Admin)> CompleteAsync(SetupRequest request)
    {
        await using var transaction = await db.Database.BeginTransactionAsync();

        if (await db.Users.AnyAsync())
        {
            return (["The setup has already been completed."], null);
        }

        // Roles that already exist are skipped, so a retry after an earlier failed attempt does
        // not stop on duplicates.
        foreach (var role in new[] { "Admin", "Manager", "User" })
        {
            if (!await roleManager.RoleExistsAsync(role))
            {
                await roleManager.CreateAsync(new IdentityRole(role));
            }
        }

        var email = request.Email.Trim();
        var admin = new ApplicationUser
        {
            UserName = email,
            Email = email,
            EmailConfirmed = true,
            DomainName = email.Contains('@') ? email[(email.IndexOf('@') + 1)..] : ""
        };

        var createResult = await userManager.CreateAsync(admin, request.Password);
        if (!createResult.Succeeded)
        {
            return (createResult.Errors.Select(e => e.Description).ToList(), null);
        }

        var roleResult = await userManager.AddToRoleAsync(admin, "Admin");
        if (!roleResult.Succeeded)
        {
            return (roleResult.Errors.Select(e => e.Description).ToList(), null);
        }

        var competition = new Competition
        {
            Name = request.CompetitionName.Trim(),
            StartDate = request.StartDate,
            EndDate = request.EndDate,
            LocalLanguage = request.LocalLanguage,
            EnableMissingResultPenalty = true
        };

        // Default names come first and blank extras are dropped. Duplicates that differ only in
        // case keep the first spelling, so an extra "juniors" next to a default "Juniors" adds
        // nothing.
        var categoryNames = CompetitionService.DefaultCategoryNames
            .Concat(request.ExtraCategories.Select(c => c.Trim()))
            .Where(n => n.Length > 0)
            .Distinct(StringComparer.OrdinalIgnoreCase);

        foreach (var name in categoryNames)
        {
            competition.Categories.Add(new Category { Name = name });
        }

        // The admin becomes a manager of the new competition, which relies on the Id of the user
        // created above.
        competition.ManagerAssignments.Add(new ManagerAssignment { ManagerId = admin.Id });

        await CompetitionService.AddNewCompetitionAsync(db, competition, request.DisciplineDefinitionIds);

        await transaction.CommitAsync();
        // This runs only after the commit, so a failed save leaves SetupState still querying the
        // database.
        state.MarkCompleted();

        return ([], admin);
    }
}
