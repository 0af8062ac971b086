/*
 * Lists, adds, updates and deletes competitions, keeps their manager assignments and writes and
 * reads the JSON backups of the whole database or of one competition. Every public method opens
 * its own context from the factory. OnCompetitionsChanged is raised after each change, so open
 * drop-downs reload their lists.
 */
using System.Security.Claims;
using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;

namespace CompetitionManager.Data;

/// <summary>
/// Handles competition data for the app. Each public method opens its own context from the factory
/// and disposes it before OnCompetitionsChanged is raised. The visibility, manager-assignment and
/// CRUD methods work on single tables or short joins. DeleteCompetitionAsync and the restores wrap
/// their steps in a transaction, so a failure before the commit leaves the data as it was.
/// BackupAllAsync and RestoreAllAsync copy every table with its keys unchanged.
/// BackupCompetitionAsync and RestoreCompetitionAsync move one competition and give every copied
/// row a new key, tracked in old-to-new maps.
/// </summary>
public class CompetitionService(IDbContextFactory<CompetitionDbContext> dbFactory)
{
    /// <summary>Every competition starts with these categories.</summary>
    public static readonly IReadOnlyList<string> DefaultCategoryNames = ["Standard"];

    /// <summary>
    /// Shared by all four backup methods so they read and write the same format. IgnoreCycles
    /// writes a repeated back-reference as null instead of throwing, and enums are written by name,
    /// for example Gender as "Male".
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new()
    {
        WriteIndented = true,
        ReferenceHandler = ReferenceHandler.IgnoreCycles,
        Converters = { new JsonStringEnumConverter() },
    };

    /// <summary>
    /// Raised synchronously after the database work has finished. Subscribers run on the caller's
    /// thread before the method's task completes.
    /// </summary>
    public event Action? OnCompetitionsChanged;

    public async Task<List<Competition>> GetAllCompetitionsAsync()
    {
        await using var db = await dbFactory.CreateDbContextAsync();
        // Ordering by Id after StartDate keeps the order stable when start dates are equal.
        return await db.Competitions.AsNoTracking().OrderBy(c => c.StartDate).ThenBy(c => c.Id).ToListAsync();
    }

    /// <summary>
    /// An admin sees every competition, a manager the ones assigned to them, anyone else the ones
    /// not hidden from visitors.
    /// </summary>
    public async Task<List<Competition>> GetVisibleCompetitionsAsync(ClaimsPrincipal user)
    {
        // Admin is checked first, so a user with both roles sees every competition.
        if (user.IsInRole("Admin"))
            return await GetAllCompetitionsAsync();
        if (user.IsInRole("Manager"))
            return await GetCompetitionsForManagerAsync(user.FindFirstValue(ClaimTypes.NameIdentifier) ?? string.Empty);

        await using var db = await dbFactory.CreateDbContextAsync();
        return await db.Competitions.AsNoTracking().Where(c => !c.IsHidden)
            .OrderBy(c => c.StartDate).ThenBy(c => c.Id).ToListAsync();
    }

    public async Task<Competition?> GetCompetitionByIdAsync(int id)
    {
        await using var db = await dbFactory.CreateDbContextAsync();
        return await db.Competitions.AsNoTracking().FirstOrDefaultAsync(c => c.Id == id);
    }

    public async Task<List<Competition>> GetCompetitionsForManagerAsync(string managerId)
    {
        await using var db = await dbFactory.CreateDbContextAsync();
        // Reads through the assignment rows and returns each assigned competition, ordered the
        // same way as the full list.
        return await db.ManagerAssignments.AsNoTracking()
            .Where(a => a.ManagerId == managerId)
            .Select(a => a.Competition!)
            .OrderBy(c => c.StartDate).ThenBy(c => c.Id)
            .ToListAsync();
    }

    public async Task<List<ApplicationUser>> GetManagersForCompetitionAsync(int competitionId)
    {
        await using var db = await dbFactory.CreateDbContextAsync();
        return await db.ManagerAssignments.AsNoTracking()
            .Where(a => a.CompetitionId == competitionId)
            .Select(a => a.Manager!)
            .ToListAsync();
    }

    /// <summary>Assigning twice keeps one assignment.</summary>
    public async Task AssignManagerToCompetitionAsync(string managerId, int competitionId)
    {
        await using (var db = await dbFactory.CreateDbContextAsync())
        {
            // A repeated assignment returns here, before the event, so nothing is added and no
            // change is announced.
            if (await db.ManagerAssignments.AnyAsync(a => a.ManagerId == managerId && a.CompetitionId == competitionId))
                return;
            db.ManagerAssignments.Add(new ManagerAssignment { ManagerId = managerId, CompetitionId = competitionId });
            await db.SaveChangesAsync();
        }
        OnCompetitionsChanged?.Invoke();
    }

    public async Task RemoveManagerFromCompetitionAsync(string managerId, int competitionId)
    {
        await using (var db = await dbFactory.CreateDbContextAsync())
        {
            // Runs as one delete statement straight away. When there is no matching row nothing
            // happens, but the event is still raised.
            await db.ManagerAssignments
                .Where(a => a.ManagerId == managerId && a.CompetitionId == competitionId)
                .ExecuteDeleteAsync();
        }
        OnCompetitionsChanged?.Invoke();
    }

    /// <summary>
    /// Adds the competition with the default categories when it brings none, and a discipline for
    /// each chosen catalog definition.
    /// </summary>
    public async Task AddCompetitionAsync(Competition competition, IEnumerable<int> definitionIds)
    {
        // Defaults are added only when the caller's competition has no categories at all. One
        // given category means no defaults.
        if (competition.Categories.Count == 0)
        {
            foreach (var name in DefaultCategoryNames)
                competition.Categories.Add(new Category { Name = name });
        }

        await using (var db = await dbFactory.CreateDbContextAsync())
        {
            await AddNewCompetitionAsync(db, competition, definitionIds);
        }
        OnCompetitionsChanged?.Invoke();
    }

    /// <summary>
    /// Adds a competition, with what it carries, on the caller's context, and one discipline per
    /// catalog definition, named and scored as the definition.
    /// </summary>
    public static async Task AddNewCompetitionAsync(CompetitionDbContext db, Competition competition, IEnumerable<int> definitionIds)
    {
        // Duplicate ids are removed. Ids with no catalog row are dropped by the query, so they add
        // no discipline.
        var ids = definitionIds.Distinct().ToList();
        var definitions = await db.DisciplineDefinitions.AsNoTracking()
            .Where(d => ids.Contains(d.Id))
            .OrderBy(d => d.Name)
            .ToListAsync();

        // Definitions are ordered by name, so the disciplines are added to the competition in
        // alphabetical order.
        foreach (var definition in definitions)
        {
            competition.Disciplines.Add(new Discipline
            {
                Name = definition.Name,
                DisciplineDefinitionId = definition.Id,
                HasPositionsInsteadPoints = definition.HasPositionsInsteadPoints,
                HasDecimalPoints = definition.HasDecimalPoints,
                IsDividedByGender = definition.IsDividedByGender
            });
        }

        // Adding the competition also adds the categories and disciplines hanging on it. One
        // SaveChanges stores the whole graph and fills in their CompetitionId. This static form
        // raises no event.
        db.Competitions.Add(competition);
        await db.SaveChangesAsync();
    }

    /// <summary>Writes the competition's own columns; what hangs on it is left as it is.</summary>
    public async Task UpdateCompetitionAsync(Competition competition)
    {
        await using (var db = await dbFactory.CreateDbContextAsync())
        {
            // Loads the tracked row, so only columns whose values differ are written.
            var stored = await db.Competitions.FindAsync(competition.Id)
                ?? throw new InvalidOperationException("The competition no longer exists.");
            // SetValues copies scalar properties only. The collections on the passed object are
            // ignored.
            db.Entry(stored).CurrentValues.SetValues(competition);
            await db.SaveChangesAsync();
        }
        OnCompetitionsChanged?.Invoke();
    }

    /// <summary>Entries and their results go with the competition, as do its categories and disciplines.</summary>
    public async Task DeleteCompetitionAsync(int competitionId)
    {
        // All deletes share one transaction, so the competition and its rows are removed together
        // or not at all.
        await using (var db = await dbFactory.CreateDbContextAsync())
        await using (var transaction = await db.Database.BeginTransactionAsync())
        {
            // Rows that point at the competition are removed before the competition row itself,
            // which is deleted last.
            await db.CompetitionThrowers.Where(e => e.CompetitionId == competitionId).ExecuteDeleteAsync();
            await db.Disciplines.Where(d => d.CompetitionId == competitionId).ExecuteDeleteAsync();
            await db.Categories.Where(c => c.CompetitionId == competitionId).ExecuteDeleteAsync();
            await db.ManagerAssignments.Where(a => a.CompetitionId == competitionId).ExecuteDeleteAsync();
            await db.Competitions.Where(c => c.Id == competitionId).ExecuteDeleteAsync();
            await transaction.CommitAsync();
        }
        OnCompetitionsChanged?.Invoke();
    }

    // ============================================================
    // BACKUP
    // ============================================================

    /// <summary>Every table of the database, user accounts and roles included.</summary>
    public sealed class DatabaseBackup
    {
        public List<IdentityRole> Roles { get; set; } = [];
        public List<ApplicationUser> Users { get; set; } = [];
        public List<IdentityUserRole<string>> UserRoles { get; set; } = [];
        public List<Competition> Competitions { get; set; } = [];
        public List<ManagerAssignment> ManagerAssignments { get; set; } = [];
        public List<Category> Categories { get; set; } = [];
        public List<DisciplineGroup> DisciplineGroups { get; set; } = [];
        public List<DisciplineDefinition> DisciplineDefinitions { get; set; } = [];
        public List<Discipline> Disciplines { get; set; } = [];
        public List<Thrower> Throwers { get; set; } = [];
        public List<CompetitionThrower> CompetitionThrowers { get; set; } = [];
        public List<Results> Results { get; set; } = [];
        public List<Translation> Translations { get; set; } = [];
    }

    /// <summary>One competition with its categories, disciplines, entries, throwers and results.</summary>
    public sealed class CompetitionBackup
    {
        public Competition Competition { get; set; } = new();
        public List<Category> Categories { get; set; } = [];
        public List<Discipline> Disciplines { get; set; } = [];
        public List<DisciplineDefinition> DisciplineDefinitions { get; set; } = [];
        public List<Thrower> Throwers { get; set; } = [];
        public List<CompetitionThrower> CompetitionThrowers { get; set; } = [];
        public List<Results> Results { get; set; } = [];
    }

    public async Task<string> BackupAllAsync()
    {
        // One context reads each table as a flat list without navigations, and the whole set is
        // serialized as a single JSON document.
        await using var db = await dbFactory.CreateDbContextAsync();
        var backup = new DatabaseBackup
        {
            Roles = await db.Roles.AsNoTracking().ToListAsync(),
            Users = await db.Users.AsNoTracking().ToListAsync(),
            UserRoles = await db.UserRoles.AsNoTracking().ToListAsync(),
            Competitions = await db.Competitions.AsNoTracking().ToListAsync(),
            ManagerAssignments = await db.ManagerAssignments.AsNoTracking().ToListAsync(),
            Categories = await db.Categories.AsNoTracking().ToListAsync(),
            DisciplineGroups = await db.DisciplineGroups.AsNoTracking().ToListAsync(),
            DisciplineDefinitions = await db.DisciplineDefinitions.AsNoTracking().ToListAsync(),
            Disciplines = await db.Disciplines.AsNoTracking().ToListAsync(),
            Throwers = await db.Throwers.AsNoTracking().ToListAsync(),
            CompetitionThrowers = await db.CompetitionThrowers.AsNoTracking().ToListAsync(),
            Results = await db.Results.AsNoTracking().ToListAsync(),
            Translations = await db.Translations.AsNoTracking().ToListAsync(),
        };
        return JsonSerializer.Serialize(backup, JsonOptions);
    }

    /// <summary>
    /// Replaces the whole database with the backup, in one transaction: nothing changes when a
    /// row fails.
    /// </summary>
    public async Task RestoreAllAsync(string json)
    {
        // The JSON literal null deserializes to null and is turned into this exception. Malformed
        // JSON throws from the serializer instead.
        var backup = JsonSerializer.Deserialize<DatabaseBackup>(json, JsonOptions)
            ?? throw new InvalidOperationException("The backup is empty.");

        await using (var db = await dbFactory.CreateDbContextAsync())
        await using (var transaction = await db.Database.BeginTransactionAsync())
        {
            // Tables are emptied starting with results and ending with roles.
            await db.Results.ExecuteDeleteAsync();
            await db.CompetitionThrowers.ExecuteDeleteAsync();
            await db.Disciplines.ExecuteDeleteAsync();
            await db.Categories.ExecuteDeleteAsync();
            await db.ManagerAssignments.ExecuteDeleteAsync();
            await db.Competitions.ExecuteDeleteAsync();
            await db.Throwers.ExecuteDeleteAsync();
            await db.DisciplineDefinitions.ExecuteDeleteAsync();
            await db.DisciplineGroups.ExecuteDeleteAsync();
            await db.Translations.ExecuteDeleteAsync();
            await db.UserRoles.ExecuteDeleteAsync();
            await db.Users.ExecuteDeleteAsync();
            await db.Roles.ExecuteDeleteAsync();

            // Rows keep the keys stored in the backup, so the references between the lists still
            // match. Insert order is left to SaveChanges.
            db.Roles.AddRange(backup.Roles);
            db.Users.AddRange(backup.Users);
            db.UserRoles.AddRange(backup.UserRoles);
            db.Competitions.AddRange(backup.Competitions);
            db.ManagerAssignments.AddRange(backup.ManagerAssignments);
            db.Categories.AddRange(backup.Categories);
            db.DisciplineGroups.AddRange(backup.DisciplineGroups);
            db.DisciplineDefinitions.AddRange(backup.DisciplineDefinitions);
            db.Disciplines.AddRange(backup.Disciplines);
            db.Throwers.AddRange(backup.Throwers);
            db.CompetitionThrowers.AddRange(backup.CompetitionThrowers);
            db.Results.AddRange(backup.Results);
            db.Translations.AddRange(backup.Translations);
            // A failure here throws before CommitAsync, and disposing the transaction rolls back
            // the deletes as well. The event fires only after a commit.
            await db.SaveChangesAsync();
            await transaction.CommitAsync();
        }
        OnCompetitionsChanged?.Invoke();
    }

    public async Task<string> BackupCompetitionAsync(int competitionId)
    {
        await using var db = await dbFactory.CreateDbContextAsync();
        var competition = await db.Competitions.AsNoTracking().FirstOrDefaultAsync(c => c.Id == competitionId)
            ?? throw new InvalidOperationException("The competition no longer exists.");
        var disciplines = await db.Disciplines.AsNoTracking().Where(d => d.CompetitionId == competitionId).ToListAsync();
        // Only the definitions used by this competition's disciplines are saved. Each carries its
        // group so the restore can pass the group name.
        var definitionIds = disciplines.Select(d => d.DisciplineDefinitionId).ToList();
        var backup = new CompetitionBackup
        {
            Competition = competition,
            Categories = await db.Categories.AsNoTracking().Where(c => c.CompetitionId == competitionId).ToListAsync(),
            Disciplines = disciplines,
            DisciplineDefinitions = await db.DisciplineDefinitions.AsNoTracking()
                .Include(d => d.DisciplineGroup)
                .Where(d => definitionIds.Contains(d.Id)).ToListAsync(),
            Throwers = await db.Throwers.AsNoTracking()
                .Where(t => t.Competitions.Any(e => e.CompetitionId == competitionId)).ToListAsync(),
            CompetitionThrowers = await db.CompetitionThrowers.AsNoTracking().Where(e => e.CompetitionId == competitionId).ToListAsync(),
            Results = await db.Results.AsNoTracking().Where(r => r.CompetitionThrower!.CompetitionId == competitionId).ToListAsync(),
        };
        return JsonSerializer.Serialize(backup, JsonOptions);
    }

    /// <summary>
    /// Imports a competition backup as a new competition. Disciplines are linked to the catalog
    /// definitions of the same code or name, created where missing; throwers are matched by code
    /// and added where unknown.
    /// </summary>
    public async Task RestoreCompetitionAsync(string json)
    {
        var backup = JsonSerializer.Deserialize<CompetitionBackup>(json, JsonOptions)
            ?? throw new InvalidOperationException("The backup is empty.");

        await using (var db = await dbFactory.CreateDbContextAsync())
        await using (var transaction = await db.Database.BeginTransactionAsync())
        {
            var competition = backup.Competition;
            // Id 0 lets the database assign a new key. Emptying the collections keeps rows carried
            // in the JSON from being inserted with the competition. SaveChanges then yields the
            // new Id that the rows below use.
            competition.Id = 0;
            competition.Categories = [];
            competition.Disciplines = [];
            competition.Throwers = [];
            competition.ManagerAssignments = [];
            db.Competitions.Add(competition);
            await db.SaveChangesAsync();

            // Each row is saved at once to get its generated key, which is recorded against the
            // old one. If backup category 12 is stored as 40, an entry with CategoryId 12 gets 40.
            var categoryIds = new Dictionary<int, int>();
            foreach (var category in backup.Categories)
            {
                var copy = new Category { Name = category.Name, CompetitionId = competition.Id };
                db.Categories.Add(copy);
                await db.SaveChangesAsync();
                categoryIds[category.Id] = copy.Id;
            }

            var disciplineIds = new Dictionary<int, int>();
            foreach (var discipline in backup.Disciplines)
            {
                // Uses the definition carried in the backup, or one built by TemplateOf from the
                // discipline when the backup has none. The scoring flags still come from the
                // backed-up discipline.
                var definition = backup.DisciplineDefinitions.FirstOrDefault(d => d.Id == discipline.DisciplineDefinitionId)
                    ?? DisciplineCatalogService.TemplateOf(discipline);
                var copy = new Discipline
                {
                    Name = discipline.Name,
                    HasPositionsInsteadPoints = discipline.HasPositionsInsteadPoints,
                    HasDecimalPoints = discipline.HasDecimalPoints,
                    IsDividedByGender = discipline.IsDividedByGender,
                    CompetitionId = competition.Id,
                    DisciplineDefinitionId = await DisciplineCatalogService.FindOrCreateDefinitionAsync(db, definition, definition.DisciplineGroup?.Name)
                };
                db.Disciplines.Add(copy);
                await db.SaveChangesAsync();
                disciplineIds[discipline.Id] = copy.Id;
            }

            var throwerIds = new Dictionary<int, int>();
            foreach (var thrower in backup.Throwers)
            {
                // A thrower with the same Code is reused as stored, and its fields are not updated
                // from the backup. A new thrower copies the listed fields but not the Id or Code,
                // and its Id is read next as the mapped key.
                var known = await db.Throwers.FirstOrDefaultAsync(t => t.Code == thrower.Code);
                if (known is null)
                {
                    known = new Thrower
                    {
                        Name = thrower.Name, Surname = thrower.Surname, Nickname = thrower.Nickname,
                        Gender = thrower.Gender, Nationality = thrower.Nationality,
                        ClubName = thrower.ClubName, Email = thrower.Email
                    };
                    await ThrowerService.AddWithCodeAsync(db, known);
                }
                throwerIds[thrower.Id] = known.Id;
            }

            var entryIds = new Dictionary<int, int>();
            foreach (var entry in backup.CompetitionThrowers)
            {
                // The indexers throw KeyNotFoundException for an id missing from a map. That
                // aborts before the commit, so none of the imported rows stay.
                var copy = new CompetitionThrower
                {
                    CompetitionId = competition.Id,
                    ThrowerId = throwerIds[entry.ThrowerId],
                    CategoryId = categoryIds[entry.CategoryId],
                    StartingNumber = entry.StartingNumber,
                    IsCampingOnSite = entry.IsCampingOnSite,
                    WantTShirt = entry.WantTShirt,
                    TShirtSize = entry.TShirtSize,
                    PaymentDone = entry.PaymentDone,
                    Payment = entry.Payment,
                    DoNotSendRegistrationEmail = entry.DoNotSendRegistrationEmail,
                    Note = entry.Note
                };
                db.CompetitionThrowers.Add(copy);
                await db.SaveChangesAsync();
                entryIds[entry.Id] = copy.Id;
            }

            // Results take no generated key, so they are all added and saved together below.
            foreach (var result in backup.Results)
            {
                db.Results.Add(new Results
                {
                    CompetitionThrowerId = entryIds[result.CompetitionThrowerId],
                    DisciplineId = disciplineIds[result.DisciplineId],
                    Points = result.Points,
                    BullseyeCount = result.BullseyeCount
                });
            }
            await db.SaveChangesAsync();
            await transaction.CommitAsync();
        }
        OnCompetitionsChanged?.Invoke();
    }
}
