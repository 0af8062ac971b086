/*
 * Moves groups, disciplines and throwers between databases as JSON. CreateAsync reads them into a
 * StarterPackageDto with thrower emails cleared, and ExportAsync serialises that with enum names
 * as strings. ExportFromCommandLineAsync builds its own SQLite context from configuration and
 * writes the result to a file. ImportAsync reads such JSON back and matches existing rows by name
 * or code. It adds only the missing rows, remapping package group ids to the ids this database
 * assigns.
 */
using CompetitionManager.Data;
using Microsoft.Extensions.Configuration;
using Microsoft.EntityFrameworkCore;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace CompetitionManager.Offline;

/// <summary>
/// Groups, disciplines and throwers exported from a developer database and shipped with
/// the offline edition, so that the first run shows something rather than an empty page.
/// Competitions are not part of it.
/// </summary>
public sealed class StarterPackageDto
{
    public DateTime Created { get; set; }
    public int Version { get; set; } = 1;
    /// <summary>
    /// Definitions refer to these groups by their package ids, which ImportAsync translates.
    /// </summary>
    public List<DisciplineGroupDto> DisciplineGroups { get; set; } = [];
    public List<DisciplineDefinitionDto> DisciplineDefinitions { get; set; } = [];
    public List<ThrowerDto> Throwers { get; set; } = [];
}

public static class StarterPackage
{
    /// <summary>
    /// Export settings. Import uses its own options, but both write and read enums as names, so the
    /// two stay compatible.
    /// </summary>
    private static readonly JsonSerializerOptions Options = new()
    {
        WriteIndented = true,
        Converters = { new JsonStringEnumConverter() },
    };

    /// <summary>
    /// Ordering by id and by code keeps the output the same between exports of unchanged data.
    /// </summary>
    public static async Task<StarterPackageDto> CreateAsync(CompetitionDbContext db) => new()
    {
        Created = DateTime.UtcNow,
        DisciplineGroups = (await db.DisciplineGroups.AsNoTracking().OrderBy(g => g.Id).ToListAsync())
            .Select(DataModelMappings.ToDto).ToList(),
        DisciplineDefinitions = (await db.DisciplineDefinitions.AsNoTracking().OrderBy(d => d.Id).ToListAsync())
            .Select(DataModelMappings.ToDto).ToList(),
        Throwers = (await db.Throwers.AsNoTracking().OrderBy(t => t.Code).ToListAsync())
            .Select(t =>
            {
                var dto = DataModelMappings.ToDto(t);
                dto.Email = null; // No personal address goes into the package.
                return dto;
            }).ToList(),
    };

    public static async Task<string> ExportAsync(CompetitionDbContext db) =>
        JsonSerializer.Serialize(await CreateAsync(db), Options);

    /// <summary>
    /// Writes the starter package to the given file. The arguments are the usual
    /// connection-string and setting overrides, so the copy runs against the developer
    /// database wherever its path is configured.
    /// </summary>
    public static async Task ExportFromCommandLineAsync(string file, string[] args)
    {
        // Settings are read relative to the current directory, not the program folder. The command
        // line is added last, so it overrides the connection string.
        var configuration = new ConfigurationBuilder()
            .SetBasePath(Directory.GetCurrentDirectory())
            .AddJsonFile("appsettings.json", optional: true)
            .AddEnvironmentVariables()
            .AddCommandLine(args)
            .Build();

        var connectionString = configuration.GetConnectionString("CompetitionDatabase")
                               ?? throw new InvalidOperationException("Connection string 'CompetitionDatabase' not found.");
        var options = new Microsoft.EntityFrameworkCore.DbContextOptionsBuilder<CompetitionDbContext>()
            .UseSqlite(connectionString)
            .Options;

        await using var db = new CompetitionDbContext(options);
        var json = await ExportAsync(db);
        await File.WriteAllTextAsync(file, json);

        Console.WriteLine($"Starter package written to {Path.GetFullPath(file)}.");
    }

    /// <summary>
    /// Adds what is missing and changes nothing that exists, so existing changes are
    /// never overwritten.
    /// </summary>
    public static async Task<(int Groups, int Definitions, int Throwers)> ImportAsync(CompetitionDbContext db, string json)
    {
        // JSON that is the literal null deserialises to null and is rejected here.
        var package = JsonSerializer.Deserialize<StarterPackageDto>(json, new JsonSerializerOptions
        {
            PropertyNameCaseInsensitive = true,
            Converters = { new JsonStringEnumConverter() },
        }) ?? throw new InvalidOperationException("The starter package is empty.");

        var groups = await db.DisciplineGroups.ToListAsync();
        var groupIds = new Dictionary<int, int>(); // Package id to this database's id.
        var addedGroups = 0;
        foreach (var dto in package.DisciplineGroups)
        {
            // Groups match by name, ignoring case. A package group "Hammer" with id 3 matching an
            // existing "hammer" with id 7 gives groupIds[3] = 7.
            var group = groups.FirstOrDefault(g => string.Equals(g.Name, dto.Name, StringComparison.OrdinalIgnoreCase));
            if (group is null)
            {
                group = new DisciplineGroup { Name = dto.Name, SortOrder = dto.SortOrder };
                db.DisciplineGroups.Add(group);
                // Each new group is saved at once so that its generated id exists before the
                // definitions are mapped.
                await db.SaveChangesAsync(); // The definitions need this id.
                groups.Add(group);
                addedGroups++;
            }

            groupIds[dto.Id] = group.Id;
        }

        var codes = (await db.DisciplineDefinitions.Select(d => d.Code).ToListAsync()).ToHashSet(StringComparer.OrdinalIgnoreCase);
        var names = (await db.DisciplineDefinitions.Select(d => d.Name).ToListAsync()).ToHashSet(StringComparer.OrdinalIgnoreCase);
        var addedDefinitions = 0;
        foreach (var dto in package.DisciplineDefinitions)
        {
            // A definition is skipped when its code or name already exists, or when its group id
            // is not among the package's groups.
            if (codes.Contains(dto.Code) || names.Contains(dto.Name) || !groupIds.TryGetValue(dto.DisciplineGroupId, out var groupId))
            {
                continue;
            }

            var definition = DataModelMappings.ToEntity(dto);
            // Resetting the id lets the database assign one instead of reusing the package value.
            definition.Id = 0;
            definition.DisciplineGroupId = groupId;
            db.DisciplineDefinitions.Add(definition);
            addedDefinitions++;
        }

        var throwerCodes = (await db.Throwers.Select(t => t.Code).ToListAsync()).ToHashSet(StringComparer.OrdinalIgnoreCase);
        var addedThrowers = 0;
        // Throwers without a code are skipped, and codes are compared ignoring case.
        foreach (var dto in package.Throwers.Where(t => !string.IsNullOrWhiteSpace(t.Code) && !throwerCodes.Contains(t.Code)))
        {
            var thrower = DataModelMappings.ToEntity(dto);
            thrower.Id = 0;
            // Any email present in the package file is dropped on import too.
            thrower.Email = null;
            db.Throwers.Add(thrower);
            addedThrowers++;
        }

        // Definitions and throwers are saved together. Groups were already saved, so a failure
        // here leaves the new groups in place.
        await db.SaveChangesAsync();
        return (addedGroups, addedDefinitions, addedThrowers);
    }
}
