/*
 * Hosts the real program in memory for each test. It points the program at a SQLite file in a
 * temporary folder of its own and layers extra settings over its configuration. Helpers resolve
 * services from fresh scopes, open database contexts through the program's factory, run the
 * first-run setup, register throwers, add disciplines, and build a bUnit context that falls back
 * to the program's services. Disposal stops the host, releases pooled SQLite connections and
 * deletes the folder.
 */
using Bunit;
using CompetitionManager.Data;
using CompetitionManager.Setup;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace CompetitionManager.Tests;

/// <summary>The program as it starts, on a database file of its own that is deleted afterwards.</summary>
public sealed class TestApp : WebApplicationFactory<Program>
{
    private readonly string folder = Directory.CreateTempSubdirectory("cm-tests-").FullName;
    private readonly Dictionary<string, string?> settings;

    public TestApp(Dictionary<string, string?>? settings = null)
    {
        // A null argument becomes an empty dictionary; otherwise the caller's own dictionary is
        // used and gains the entry below.
        this.settings = settings ?? [];
        // Mail stays off unless the caller's settings already set this key, as the SMTP test does.
        this.settings.TryAdd("SmtpSettings:Enabled", "false");
    }

    public string DatabaseFile => Path.Combine(folder, "competition.db");

    protected override void ConfigureWebHost(IWebHostBuilder builder)
    {
        // The extra settings are applied after the connection string, so one of them could replace
        // it.
        builder.UseSetting("ConnectionStrings:CompetitionDatabase", $"Data Source={DatabaseFile}");
        foreach (var (key, value) in settings)
        {
            builder.UseSetting(key, value);
        }
    }

    /// <summary>
    /// Each call resolves from a new scope, so scoped services are not shared between calls. The
    /// first use of Services also builds the host, which runs ConfigureWebHost.
    /// </summary>
    public T Get<T>() where T : notnull => Services.CreateScope().ServiceProvider.GetRequiredService<T>();

    /// <summary>
    /// The caller owns the returned context and disposes it.
    /// </summary>
    public CompetitionDbContext Db() => Services.GetRequiredService<IDbContextFactory<CompetitionDbContext>>().CreateDbContext();

    /// <summary>Runs the first-run setup: an admin and a competition with the Standard category.</summary>
    public async Task<(ApplicationUser Admin, Competition Competition)> SetUpAsync(params int[] definitionIds)
    {
        using var scope = Services.CreateScope();
        var (errors, admin) = await scope.ServiceProvider.GetRequiredService<SetupService>().CompleteAsync(new SetupRequest
        {
            Email = "admin@example.com",
            Password = "Secret1!",
            CompetitionName = "Spring Cup",
            DisciplineDefinitionIds = [.. definitionIds],
        });
        Assert.Empty(errors);
        await using var db = Db();
        // SingleAsync throws unless exactly one competition exists, so this helper expects a
        // database with no competition before it runs.
        return (admin!, await db.Competitions.SingleAsync());
    }

    /// <summary>Registers a new thrower in the competition's first category.</summary>
    public async Task<CompetitionThrower> RegisterAsync(int competitionId, string name, string nationality = "CZ", Gender? gender = Gender.Male, string? email = null)
    {
        await using var db = Db();
        // Throws if the competition has no category.
        var category = await db.Categories.FirstAsync(c => c.CompetitionId == competitionId);
        var entry = new CompetitionThrower
        {
            CompetitionId = competitionId,
            CategoryId = category.Id,
            Thrower = new Thrower { Name = name, Surname = "Test", Nationality = nationality, Gender = gender, Email = email },
        };
        // Going through the service rather than the context lets registration side effects happen,
        // such as the email checked in ThrowersTests.
        await Get<CompetitionThrowerService>().AddAsync(entry);
        return entry;
    }

    /// <summary>Adds a catalog definition and its discipline to the competition.</summary>
    public async Task<Discipline> AddDisciplineAsync(int competitionId, string name, bool positions = false, bool byGender = false)
    {
        var catalog = Get<DisciplineCatalogService>();
        var group = new DisciplineGroup { Name = "Knives" };
        await catalog.SaveGroupAsync(group);
        // The group id is found by name, taking the first group called "Knives", rather than read
        // from the saved object.
        var groupId = (await catalog.GetGroupsAsync()).First(g => g.Name == "Knives").Id;
        var definition = new DisciplineDefinition { Name = name, DisciplineGroupId = groupId, HasPositionsInsteadPoints = positions, IsDividedByGender = byGender };
        await catalog.SaveDefinitionAsync(definition);
        var discipline = new Discipline { Name = name, CompetitionId = competitionId, DisciplineDefinitionId = definition.Id, HasPositionsInsteadPoints = positions, IsDividedByGender = byGender };
        await Get<DisciplineService>().AddDisciplineAsync(discipline);
        return discipline;
    }

    /// <summary>Renders components as a circuit does, on the program's services; script calls answer nothing.</summary>
    public BunitContext Components()
    {
        var context = new BunitContext();
        // Loose mode answers script calls that were not set up with default values instead of
        // failing.
        context.JSInterop.Mode = JSRuntimeMode.Loose;
        // Services that bUnit does not register itself are taken from a new scope of the running
        // program.
        context.Services.AddFallbackServiceProvider(Services.CreateScope().ServiceProvider);
        return context;
    }

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
        // Pooled connections would otherwise keep the database file open and block deleting the
        // folder.
        SqliteConnection.ClearAllPools();
        if (Directory.Exists(folder)) Directory.Delete(folder, recursive: true);
    }
}
