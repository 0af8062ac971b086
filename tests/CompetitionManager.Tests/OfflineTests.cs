/*
 * Tests the offline edition's starter package and its database preparation against real program
 * instances. The first test exports a package from one database through the command-line entry
 * point and imports it into another. It checks the counts, a repeated import, and that contact
 * addresses stay out of the package. The second test hands PrepareDatabaseAsync its own
 * configuration. On a fresh file it seeds the package's catalog and throwers; on a file that
 * already carries migration history it first copies the file into the backup folder, then migrates
 * without seeding.
 */
using CompetitionManager.Data;
using CompetitionManager.Offline;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging.Abstractions;

namespace CompetitionManager.Tests;

public class OfflineTests
{
    [Fact]
    public async Task Starter_package_exported_from_one_database_imports_once_into_an_empty_one()
    {
        using var source = new TestApp();
        var (_, competition) = await source.SetUpAsync();
        // AddDisciplineAsync always files the definition under the "Knives" group, which the
        // import check below expects.
        await source.AddDisciplineAsync(competition.Id, "Knife 3 m", byGender: true);
        await source.RegisterAsync(competition.Id, "Anna", "SK", Gender.Female, "anna@example.com");
        // The package is written into the source app's temporary folder, so it is removed together
        // with that app.
        var file = Path.Combine(Path.GetDirectoryName(source.DatabaseFile)!, "starter.json");

        // The connection string is passed in the configuration command-line syntax, so the export
        // reads the source database file.
        await StarterPackage.ExportFromCommandLineAsync(file, [$"--ConnectionStrings:CompetitionDatabase=Data Source={source.DatabaseFile}"]);

        using var target = new TestApp();
        await using var db = target.Db();
        var json = await File.ReadAllTextAsync(file);
        // The thrower's email must not be carried into the exported package.
        Assert.DoesNotContain("anna@example.com", json);
        Assert.Equal((1, 1, 1), await StarterPackage.ImportAsync(db, json));
        // A second import of the same package into the same database adds nothing.
        Assert.Equal((0, 0, 0), await StarterPackage.ImportAsync(db, json));

        var definition = await db.DisciplineDefinitions.Include(d => d.DisciplineGroup).SingleAsync();
        Assert.Equal(("Knife 3 m", "Knives", true), (definition.Name, definition.DisciplineGroup!.Name, definition.IsDividedByGender));
        var thrower = await db.Throwers.SingleAsync();
        // The imported thrower keeps name, nationality and gender but has no email.
        Assert.Equal(("Anna", "SK", Gender.Female, null), (thrower.Name, thrower.Nationality, thrower.Gender, thrower.Email));
    }

    [Fact]
    public async Task Prepare_database_seeds_a_new_file_and_copies_an_existing_one_before_migrating()
    {
        var folder = Directory.CreateTempSubdirectory("cm-offline-").FullName;
        var package = Path.Combine(folder, "starter.json");
        await File.WriteAllTextAsync(package, """
            { "disciplineGroups": [ { "id": 4, "name": "Axes" } ],
              "disciplineDefinitions": [ { "id": 9, "disciplineGroupId": 4, "code": "AX4", "name": "Axe 4 m" } ],
              "throwers": [ { "code": "CZ001", "name": "Jana", "surname": "Nová", "nationality": "CZ", "gender": "Female" } ] }
            """);
        var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["Database:MigrateOnStartup"] = "true",
            ["Offline:StarterPackage"] = package,
            ["Backup:Directory"] = Path.Combine(folder, "backups"),
        }).Build();
        // Migration on startup is turned off in the apps' own settings, so PrepareDatabaseAsync is
        // left to bring each database up to date.
        var off = new Dictionary<string, string?> { ["Database:MigrateOnStartup"] = "false" };

        using (var fresh = new TestApp(new(off)))
        {
            await OfflineEdition.PrepareDatabaseAsync(fresh.Services, configuration, NullLogger.Instance);
            await using var db = fresh.Db();
            Assert.Equal("AX4", (await db.DisciplineDefinitions.Include(d => d.DisciplineGroup).SingleAsync(d => d.DisciplineGroup!.Name == "Axes")).Code);
            Assert.Equal("Jana", (await db.Throwers.SingleAsync()).Name);
        }

        // Before preparing, this file gets only a migration history table with one earlier entry,
        // so it looks like an existing database made by an older program.
        using var older = new TestApp(new(off));
        await using (var connection = new SqliteConnection($"Data Source={older.DatabaseFile}"))
        {
            await connection.OpenAsync();
            var command = connection.CreateCommand();
            command.CommandText = """
                CREATE TABLE "__EFMigrationsHistory" ("MigrationId" TEXT PRIMARY KEY, "ProductVersion" TEXT NOT NULL);
                INSERT INTO "__EFMigrationsHistory" VALUES ('20260101000000_Earlier', '10.0.15');
                """;
            await command.ExecuteNonQueryAsync();
        }

        await OfflineEdition.PrepareDatabaseAsync(older.Services, configuration, NullLogger.Instance);

        // Exactly one copy named with the before-upgrade prefix must appear in the configured
        // backup folder.
        var copy = Assert.Single(Directory.GetFiles(Path.Combine(folder, "backups"), "competition_before-upgrade_*.db"));
        await using (var db = older.Db())
        {
            // The existing database is not seeded from the package, yet no migration remains
            // pending.
            Assert.Empty(await db.Throwers.ToListAsync());
            Assert.Empty(await db.Database.GetPendingMigrationsAsync());
        }
        Assert.True(new FileInfo(copy).Length > 0);
        // Pooled SQLite connections keep the files open, so they are released before the folder is
        // deleted.
        SqliteConnection.ClearAllPools();
        Directory.Delete(folder, recursive: true);
    }
}
