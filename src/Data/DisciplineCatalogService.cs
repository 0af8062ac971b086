/*
 * Manages a catalogue of discipline definitions filed under groups, and builds statistics from the
 * results of the competition disciplines linked to each definition. Every public method opens its
 * own short-lived context from the factory, so calls share no tracked state and can be made in any
 * order. Saves copy the caller's values into a fresh entity and write the stored id (and code)
 * back onto the caller's object, while deletes refuse to remove anything still referenced. The
 * internal static helpers instead work on a context the caller supplies, so the import code can
 * resolve or create definitions inside its own unit of work.
 */
using Microsoft.EntityFrameworkCore;

namespace CompetitionManager.Data;

/// <summary>
/// Owns the global discipline catalog — the definitions and groups that <see cref="Discipline"/>s are
/// linked to through <see cref="Discipline.DisciplineDefinitionId"/> — and the statistics built on it.
/// </summary>
public class DisciplineCatalogService(IDbContextFactory<CompetitionDbContext> dbFactory)
{
    /// <summary>Group a definition is filed under when nothing else has been chosen for it.</summary>
    public const string DefaultGroupName = "Other";

    /// <summary>Number of best results listed per discipline.</summary>
    public const int TopCount = 10;

    // ============================================================
    // CATALOG
    // ============================================================

    /// <summary>
    /// All groups in display order, each carrying its definitions sorted by name.
    /// </summary>
    public async Task<List<DisciplineGroup>> GetGroupsAsync()
    {
        await using CompetitionDbContext db = await dbFactory.CreateDbContextAsync();

        List<DisciplineGroup> groups = await db.DisciplineGroups
            .AsNoTracking()
            .Include(g => g.Definitions)
            .ToListAsync();

        foreach (DisciplineGroup group in groups)
        {
            // Sorting happens in memory with a culture-aware, case-insensitive comparer, because
            // the included collection arrives in no guaranteed order.
            group.Definitions = group.Definitions
                .OrderBy(d => d.Name, StringComparer.CurrentCultureIgnoreCase)
                .ToList();
        }

        // Groups sharing a SortOrder fall back to alphabetical order by name.
        return groups
            .OrderBy(g => g.SortOrder)
            .ThenBy(g => g.Name, StringComparer.CurrentCultureIgnoreCase)
            .ToList();
    }

    /// <summary>
    /// Number of distinct competitions using each definition, for every definition being used somewhere.
    /// </summary>
    public async Task<Dictionary<int, int>> GetUsageAsync()
    {
        await using CompetitionDbContext db = await dbFactory.CreateDbContextAsync();

        // Definitions that no discipline uses get no key at all. Two disciplines in the same
        // competition that share a definition count once, because competition ids are made
        // distinct before counting.
        return await db.Disciplines
            .AsNoTracking()
            .GroupBy(d => d.DisciplineDefinitionId)
            .Select(g => new { g.Key, Count = g.Select(d => d.CompetitionId).Distinct().Count() })
            .ToDictionaryAsync(x => x.Key, x => x.Count);
    }

    public async Task<DisciplineDefinition?> GetDefinitionAsync(int id)
    {
        await using CompetitionDbContext db = await dbFactory.CreateDbContextAsync();

        return await db.DisciplineDefinitions
            .AsNoTracking()
            .Include(d => d.DisciplineGroup)
            .FirstOrDefaultAsync(d => d.Id == id);
    }

    /// <returns>False if another group already carries that name.</returns>
    public async Task<bool> SaveGroupAsync(DisciplineGroup group)
    {
        // Trimming comes before the duplicate check, so " Darts " collides with an existing
        // "darts".
        group.Name = group.Name.Trim();

        await using CompetitionDbContext db = await dbFactory.CreateDbContextAsync();

        // The group's own row is excluded, so re-saving a group under its current name is allowed.
        // The case-insensitive comparison runs in memory over all other names.
        List<string> names = await db.DisciplineGroups
            .Where(g => g.Id != group.Id)
            .Select(g => g.Name).ToListAsync();

        if (names.Contains(group.Name, StringComparer.OrdinalIgnoreCase))
            return false;

        // Only the scalar fields are copied, so the caller's instance, with any Definitions it
        // carries, is never attached to the context.
        DisciplineGroup entity = new()
        {
            Id = group.Id,
            Name = group.Name,
            SortOrder = group.SortOrder
        };

        // An Id of 0 means a new row. Any other Id is attached as Modified, so every copied column
        // is overwritten.
        db.Entry(entity).State = entity.Id == 0 ? EntityState.Added : EntityState.Modified;
        await db.SaveChangesAsync();

        // The generated key is copied back so the caller's object can be saved again as an update.
        group.Id = entity.Id;
        return true;
    }

    /// <returns>
    /// False if any definition is still filed under the group.
    /// </returns>
    public async Task<bool> DeleteGroupAsync(int id)
    {
        await using CompetitionDbContext db = await dbFactory.CreateDbContextAsync();

        // The referencing check comes before the lookup, so a group that still holds definitions
        // is refused even if the caller passed a stale id.
        if (await db.DisciplineDefinitions.AnyAsync(d => d.DisciplineGroupId == id))
            return false;

        DisciplineGroup? entity = await db.DisciplineGroups.FindAsync(id);

        // An id with no row still yields true, because nothing is left to delete.
        if (entity is not null)
        {
            db.DisciplineGroups.Remove(entity);
            await db.SaveChangesAsync();
        }

        return true;
    }

    /// <returns>False if another definition already carries that name.</returns>
    public async Task<bool> SaveDefinitionAsync(DisciplineDefinition definition)
    {
        definition.Name = definition.Name.Trim();

        await using CompetitionDbContext db = await dbFactory.CreateDbContextAsync();

        // As with groups, the definition's own row is left out of the name comparison, so renaming
        // it to a different casing of its current name succeeds.
        List<string> names = await db.DisciplineDefinitions
            .Where(d => d.Id != definition.Id)
            .Select(d => d.Name).ToListAsync();

        if (names.Contains(definition.Name, StringComparer.OrdinalIgnoreCase))
            return false;

        DisciplineDefinition entity = new()
        {
            Id = definition.Id,
            Code = definition.Code,
            Name = definition.Name,
            DisciplineGroupId = definition.DisciplineGroupId,
            HasPositionsInsteadPoints = definition.HasPositionsInsteadPoints,
            HasDecimalPoints = definition.HasDecimalPoints,
            IsDividedByGender = definition.IsDividedByGender
        };

        if (entity.Id == 0)
        {
            // A new definition gets a code taken from the supplied code, or from the name when the
            // code is blank, and made unique across the catalogue.
            entity.Code = await UniqueCodeAsync(db, string.IsNullOrWhiteSpace(entity.Code) ? entity.Name : entity.Code);
            db.DisciplineDefinitions.Add(entity);
        }
        else
        {
            db.Entry(entity).State = EntityState.Modified;
            // Code is excluded from the UPDATE, so the stored code survives whatever value the
            // caller sent.
            db.Entry(entity).Property(d => d.Code).IsModified = false;    // assigned once, never changed
        }

        await db.SaveChangesAsync();
        definition.Id = entity.Id;
        // The code is read back from the database because, on an update, entity.Code still holds
        // the caller's unsaved value rather than the stored one.
        definition.Code = await db.DisciplineDefinitions.Where(d => d.Id == entity.Id)
            .Select(d => d.Code).FirstAsync();

        return true;
    }

    /// <returns>False if any discipline still uses the definition.</returns>
    public async Task<bool> DeleteDefinitionAsync(int id)
    {
        await using CompetitionDbContext db = await dbFactory.CreateDbContextAsync();

        // Any discipline in any competition that points at the definition blocks the delete.
        if (await db.Disciplines.AnyAsync(d => d.DisciplineDefinitionId == id))
            return false;

        DisciplineDefinition? entity = await db.DisciplineDefinitions.FindAsync(id);

        if (entity is not null)
        {
            db.DisciplineDefinitions.Remove(entity);
            await db.SaveChangesAsync();
        }

        return true;
    }

    // ============================================================
    // STATS PER DISCIPLINE
    // ============================================================

    public async Task<DisciplineStatistics> GetStatisticsAsync(int definitionId)
    {
        await using CompetitionDbContext db = await dbFactory.CreateDbContextAsync();

        DisciplineDefinition? definition = await db.DisciplineDefinitions
            .AsNoTracking()
            .Include(d => d.DisciplineGroup)
            .FirstOrDefaultAsync(d => d.Id == definitionId);

        // A missing definition yields null despite the non-nullable return type.
        if (definition is null)
            return null!;

        List<Discipline> disciplines = await db.Disciplines
            .AsNoTracking()
            .Include(d => d.Competition)
            .Where(d => d.DisciplineDefinitionId == definitionId)
            .ToListAsync();

        // Results without points are dropped here, so they count toward no edition, no starts, no
        // winner and no ranking.
        var results = await db.Results
            .AsNoTracking()
            .Where(r => r.Discipline.DisciplineDefinitionId == definitionId && r.Points != null)
            .Select(r => new
            {
                r.DisciplineId,
                r.Points,
                r.BullseyeCount,
                r.CompetitionThrower.ThrowerId,
                r.CompetitionThrower.Thrower.Name,
                r.CompetitionThrower.Thrower.Surname,
                r.CompetitionThrower.Thrower.Nationality
            })
            .ToListAsync();

        DisciplineStatistics statistics = new() { Definition = definition };

        // Keyed by thrower id across every edition, so Starts and Wins accumulate over the whole
        // history of the definition.
        Dictionary<int, DisciplineWinner> winners = [];

        // One edition per competition this discipline has been held, newest first so that when two of
        // them are held on the same day the one imported last is listed first.
        foreach (Discipline discipline in disciplines.OrderByDescending(d => d.Competition.StartDate ?? DateOnly.MinValue)
                                                     .ThenByDescending(d => d.CompetitionId))
        {
            // Each discipline row is one edition, and its scores are picked out of the already
            // loaded results in memory.
            var scores = results.Where(r => r.DisciplineId == discipline.Id).ToList();

            DisciplineEdition edition = new()
            {
                CompetitionId = discipline.CompetitionId,
                CompetitionName = discipline.Competition.Name,
                StartDate = discipline.Competition.StartDate,
                DisciplineName = discipline.Name,
                HasPositionsInsteadPoints = discipline.HasPositionsInsteadPoints,
                HasDecimalPoints = discipline.HasDecimalPoints,
                ThrowerCount = scores.Count
            };

            foreach (var r in scores)
            {
                // Every scored result counts as a start, whether or not it wins.
                if (!winners.TryGetValue(r.ThrowerId, out DisciplineWinner? winner))
                {
                    winner = new DisciplineWinner
                    {
                        ThrowerId = r.ThrowerId,
                        ThrowerName = r.Name + " " + r.Surname,
                        Nationality = r.Nationality
                    };
                    winners[r.ThrowerId] = winner;
                }

                winner.Starts++;
            }

            // An edition with no scored results is still listed, but Best, Average and Winners are
            // left unset.
            if (scores.Count > 0)
            {
                // When points are positions the lowest value wins, so results of 1, 2 and 3 give a
                // best of 1. Otherwise the highest value wins.
                double best = discipline.HasPositionsInsteadPoints
                    ? scores.Min(r => r.Points!.Value)
                    : scores.Max(r => r.Points!.Value);

                // Ties on the best value are broken by the most bullseyes. If every tied row has
                // no bullseye count, Max returns null, and the next filter then keeps all the null
                // rows as joint winners.
                int? bestBullseyes = scores.Where(r => r.Points == best).Max(r => r.BullseyeCount);

                // Rows that still tie all win. For example, two throwers on 50 points with 3
                // bullseyes each are both listed, and both get a win.
                var winning = scores.Where(r => r.Points == best && r.BullseyeCount == bestBullseyes).ToList();

                edition.Best = best;
                edition.BestBullseyeCount = bestBullseyes;

                // Nobody keeps points in a positions-based nomenclature, so an average would be meaningless.
                edition.Average = discipline.HasPositionsInsteadPoints ? null : scores.Average(r => r.Points!.Value);

                edition.Winners = winning.Select(w => w.Name + " " + w.Surname).ToList();

                foreach (var r in winning)
                    winners[r.ThrowerId].Wins++;
            }

            statistics.Editions.Add(edition);
        }

        // Counts distinct throwers with at least one scored result, not starts.
        statistics.ThrowerCount = winners.Count;
        statistics.ResultCount = results.Count;

        // Among throwers with equal wins, fewer starts ranks first, then the name.
        statistics.MostWins = winners.Values
            .Where(w => w.Wins > 0)
            .OrderByDescending(w => w.Wins)
            .ThenBy(w => w.Starts)
            .ThenBy(w => w.ThrowerName, StringComparer.CurrentCultureIgnoreCase)
            .Take(TopCount)
            .ToList();

        // Rankings have no meaning when points are positions, so the list is not built for such a discipline.
        if (!definition.HasPositionsInsteadPoints)
        {
            // Each discipline carries its own positions flag, so disciplines scored by position
            // are left out here even when the definition itself uses points.
            Dictionary<int, Competition> competitions = disciplines
                .Where(d => !d.HasPositionsInsteadPoints)
                .ToDictionary(d => d.Id, d => d.Competition);

            int rank = 0;
            double? lastPoints = null;
            int? lastBullseyes = null;

            // A missing bullseye count sorts as -1, below any real count of zero. Exactly TopCount
            // rows are taken, so rows tied at the cut-off can be dropped.
            foreach (var r in results.Where(r => competitions.ContainsKey(r.DisciplineId))
                                     .OrderByDescending(r => r.Points)
                                     .ThenByDescending(r => r.BullseyeCount ?? -1)
                                     .Take(TopCount))
            {
                // Competition ranking: rows equal in points and bullseyes share a rank, and the
                // next distinct row takes its list position. For example, 90, 90 and 85 rank 1, 1
                // and 3. Two null bullseye counts compare as equal here.
                if (r.Points != lastPoints || r.BullseyeCount != lastBullseyes)
                    rank = statistics.BestResults.Count + 1;

                lastPoints = r.Points;
                lastBullseyes = r.BullseyeCount;

                Competition competition = competitions[r.DisciplineId];

                statistics.BestResults.Add(new DisciplineRecord
                {
                    Rank = rank,
                    ThrowerId = r.ThrowerId,
                    ThrowerName = r.Name + " " + r.Surname,
                    Nationality = r.Nationality,
                    CompetitionId = competition.Id,
                    CompetitionName = competition.Name,
                    StartDate = competition.StartDate,
                    Points = r.Points!.Value,
                    BullseyeCount = r.BullseyeCount
                });
            }
        }

        return statistics;
    }

    // ============================================================
    // STATS PER THROWER
    // ============================================================

    public async Task<List<ThrowerDisciplineBest>> GetThrowerBestsAsync(int throwerId)
    {
        await using CompetitionDbContext db = await dbFactory.CreateDbContextAsync();

        // Only scored results are loaded, and each row carries its definition, group and
        // competition so the grouping below needs no further queries.
        var results = await db.Results
            .AsNoTracking()
            .Where(r => r.CompetitionThrower.ThrowerId == throwerId && r.Points != null)
            .Select(r => new
            {
                r.Points,
                r.BullseyeCount,
                r.Discipline.HasPositionsInsteadPoints,
                r.Discipline.HasDecimalPoints,
                r.Discipline.DisciplineDefinitionId,
                DefinitionName = r.Discipline.DisciplineDefinition.Name,
                GroupName = r.Discipline.DisciplineDefinition.DisciplineGroup.Name,
                GroupOrder = r.Discipline.DisciplineDefinition.DisciplineGroup.SortOrder,
                r.CompetitionThrower.CompetitionId,
                CompetitionName = r.CompetitionThrower.Competition.Name
            })
            .ToListAsync();

        // One row per catalogued discipline the thrower has competed in, holding their overall best.
        List<ThrowerDisciplineBest> bests = results
            .GroupBy(r => r.DisciplineDefinitionId)
            .Select(g =>
            {
                // The first result's flag decides the ordering for the whole definition, even if
                // its disciplines differ on this flag.
                bool hasPositionsInsteadPoints = g.First().HasPositionsInsteadPoints;

                // Lowest position or highest points wins, then the bullseye count breaks the tie.
                var record = (hasPositionsInsteadPoints
                        ? g.OrderBy(r => r.Points)
                        : g.OrderByDescending(r => r.Points))
                    .ThenByDescending(r => r.BullseyeCount ?? -1)
                    .First();

                // Starts counts the thrower's scored results under this definition.
                // HasDecimalPoints is set when any of them used decimals.
                return new ThrowerDisciplineBest
                {
                    DefinitionId = g.Key,
                    DefinitionName = record.DefinitionName,
                    GroupName = record.GroupName,
                    GroupOrder = record.GroupOrder,
                    Starts = g.Count(),
                    HasPositionsInsteadPoints = hasPositionsInsteadPoints,
                    HasDecimalPoints = g.Any(r => r.HasDecimalPoints),
                    Best = record.Points!.Value,
                    BestBullseyeCount = record.BullseyeCount,
                    CompetitionId = record.CompetitionId,
                    CompetitionName = record.CompetitionName
                };
            })
            .OrderBy(b => b.GroupOrder)
            .ThenBy(b => b.GroupName, StringComparer.CurrentCultureIgnoreCase)
            .ThenBy(b => b.DefinitionName, StringComparer.CurrentCultureIgnoreCase)
            .ToList();

        return bests;
    }

    // ============================================================
    // HELPERS
    // ============================================================

    /// <summary>
    /// Resolves an import template to a catalog definition, creating the group and the definition if
    /// the catalog does not hold them yet. Matching is by code first, then by name.
    /// </summary>
    internal static async Task<int> FindOrCreateDefinitionAsync(CompetitionDbContext db, DisciplineDefinition template, string? groupName = null)
    {
        // Only id, code and name are loaded, because the matching below runs in memory.
        var definitions = await db.DisciplineDefinitions.AsNoTracking()
            .Select(d => new { d.Id, d.Code, d.Name }).ToListAsync();

        string code = template.Code;
        string name = template.Name.Trim();

        // The code comparison is exact and runs only when a code is given. The trimmed name is
        // compared without regard to case.
        var match = (!string.IsNullOrWhiteSpace(code) ? definitions.FirstOrDefault(d => d.Code == code) : null)
            ?? definitions.FirstOrDefault(d => string.Equals(d.Name, name, StringComparison.OrdinalIgnoreCase));

        // An existing match is returned as it is, and the template's scoring flags are not applied
        // to it.
        if (match is not null)
            return match.Id;

        // ---------- GROUP ----------
        groupName = string.IsNullOrWhiteSpace(groupName) ? DefaultGroupName : groupName.Trim();

        // Groups are loaded with tracking. A blank group name falls back to DefaultGroupName.
        var groups = await db.DisciplineGroups.ToListAsync();
        DisciplineGroup? group = groups.FirstOrDefault(g => string.Equals(g.Name, groupName, StringComparison.OrdinalIgnoreCase));

        if (group is null)
        {
            // The first group gets 100, and later ones the current highest SortOrder plus 10.
            // For example, a highest of 110 gives 120.
            group = new DisciplineGroup
            {
                Name = groupName,
                SortOrder = groups.Count == 0 ? 100 : groups.Max(g => g.SortOrder) + 10
            };

            db.DisciplineGroups.Add(group);
            // Saved at once so that group.Id holds the generated key before the definition refers
            // to it.
            await db.SaveChangesAsync();
        }

        // ---------- DEFINITION ----------
        DisciplineDefinition entity = new()
        {
            Code = await UniqueCodeAsync(db, string.IsNullOrWhiteSpace(code) ? name : code),
            Name = name,
            DisciplineGroupId = group.Id,
            HasPositionsInsteadPoints = template.HasPositionsInsteadPoints,
            HasDecimalPoints = template.HasDecimalPoints,
            IsDividedByGender = template.IsDividedByGender
        };

        // This save also writes any changes the caller already has pending on the same context.
        db.DisciplineDefinitions.Add(entity);
        await db.SaveChangesAsync();

        return entity.Id;
    }

    /// <summary>
    /// A definition holding JUST a discipline's own nomenclature — used when a discipline has to be
    /// copied, rather than sharing another one's.
    /// </summary>
    internal static DisciplineDefinition TemplateOf(Discipline discipline)
        => new()
        {
            Name = discipline.Name,
            HasPositionsInsteadPoints = discipline.HasPositionsInsteadPoints,
            HasDecimalPoints = discipline.HasDecimalPoints,
            IsDividedByGender = discipline.IsDividedByGender
        };

    /// <summary>
    /// A short code unique across the catalog, made by appending a numeric suffix to the slug when it
    /// is already taken.
    /// </summary>
    internal static async Task<string> UniqueCodeAsync(CompetitionDbContext db, string text)
    {
        // The slug is at most 60 characters, and it is never empty.
        string slug = Slug(text);

        // Taken codes are compared without regard to case, so "axe" blocks "AXE".
        HashSet<string> taken = (await db.DisciplineDefinitions.Select(d => d.Code).ToListAsync()).ToHashSet(StringComparer.OrdinalIgnoreCase);

        string candidate = slug;
        int suffix = 2;

        // Suffixes count up from 2: if "axe" and "axe-2" are both taken, the result is "axe-3".
        while (taken.Contains(candidate))
        {
            string tail = "-" + suffix;
            // The slug is shortened so that slug plus suffix stays within 60 characters. For
            // example, a 60-character slug keeps 58 characters before "-2".
            candidate = slug[..Math.Min(slug.Length, 60 - tail.Length)] + tail;
            suffix++;
        }

        return candidate;
    }

    /// <summary>
    /// The text, normalised through <see cref="SearchText"/>, reduced to ASCII letters and digits joined
    /// by hyphens and cut to 60 characters.
    /// </summary>
    public static string Slug(string text)
    {
        System.Text.StringBuilder slug = new();
        string normalized = SearchText.Normalize(text);

        for (int i = 0; i < normalized.Length; i++)
        {
            char c = normalized[i];

            // Runs of other characters collapse to a single hyphen, and leading ones add nothing
            // because the builder is still empty. A normalized text of "a  b!" yields "a-b-" at
            // this point.
            if (char.IsAsciiLetterOrDigit(c))
                slug.Append(c);
            else if (slug.Length > 0 && slug[^1] != '-')
                slug.Append('-');
        }

        // Removes the trailing hyphen left by characters at the end of the text, such as the "!"
        // above.
        string result = slug.ToString().Trim('-');

        // A cut at 60 characters can end on a hyphen, which is then trimmed as well.
        if (result.Length > 60)
            result = result[..60].TrimEnd('-');

        // A text with no ASCII letters or digits falls back to "discipline".
        return result.Length > 0 ? result : "discipline";
    }
}
