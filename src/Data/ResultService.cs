/*
 * Stores the scores and bullseyes of the entries and builds the result boards from them. Each
 * discipline is ranked per category, or per category and gender where it is divided by gender:
 * more points rank higher (fewer where the points are positions), equal points are split by more
 * bullseyes, and what is still equal shares the place. A placed result earns award points of the
 * number of placed results in its group less its place plus one; a missing result earns none, or
 * -10 where the competition sets the penalty. The totals add up the award points and rank each
 * category and gender. Every change of scores tells the open pages through CompetitionNotifier.
 */
using CompetitionManager.Notifications;
using Microsoft.EntityFrameworkCore;

namespace CompetitionManager.Data;

public class ResultService(IDbContextFactory<CompetitionDbContext> dbFactory, CompetitionNotifier notifier)
{
    /// <summary>Award points of a missing result when the competition sets the penalty.</summary>
    public const int MissingResultPenalty = -10;

    /// <summary>The entry's points by discipline id; an unscored discipline may be missing or null.</summary>
    public async Task<Dictionary<int, double?>> GetScoresAsync(int competitionThrowerId)
    {
        await using var db = await dbFactory.CreateDbContextAsync();
        return await db.Results.AsNoTracking()
            .Where(r => r.CompetitionThrowerId == competitionThrowerId)
            .ToDictionaryAsync(r => r.DisciplineId, r => r.Points);
    }

    /// <summary>Writes the points of each given discipline; the bullseyes stay as they are.</summary>
    public async Task UpdateScoresAsync(int competitionThrowerId, Dictionary<int, double?> scores)
    {
        await using (var db = await dbFactory.CreateDbContextAsync())
        {
            var stored = await db.Results.Where(r => r.CompetitionThrowerId == competitionThrowerId)
                .ToDictionaryAsync(r => r.DisciplineId);
            foreach (var (disciplineId, points) in scores)
            {
                if (stored.TryGetValue(disciplineId, out var result))
                    result.Points = points;
                else if (points != null)
                    db.Results.Add(new Results { CompetitionThrowerId = competitionThrowerId, DisciplineId = disciplineId, Points = points });
            }
            await db.SaveChangesAsync();
        }
        await notifier.NotifyCompetitionChangedAsync();
    }

    /// <summary>One row per discipline of the entry's competition, with its bullseye count.</summary>
    public async Task<List<BullseyeEditEntry>> GetBullseyesAsync(int competitionThrowerId)
    {
        await using var db = await dbFactory.CreateDbContextAsync();
        var competitionId = await db.CompetitionThrowers.Where(e => e.Id == competitionThrowerId)
            .Select(e => e.CompetitionId).FirstOrDefaultAsync();
        var counts = await db.Results.AsNoTracking()
            .Where(r => r.CompetitionThrowerId == competitionThrowerId)
            .ToDictionaryAsync(r => r.DisciplineId, r => r.BullseyeCount);
        return (await db.Disciplines.AsNoTracking().Where(d => d.CompetitionId == competitionId)
                .OrderBy(d => d.Id).ToListAsync())
            .Select(d => new BullseyeEditEntry
            {
                DisciplineId = d.Id,
                DisciplineName = d.Name,
                BullseyeCount = counts.GetValueOrDefault(d.Id)
            }).ToList();
    }

    public async Task UpdateBullseyesAsync(int competitionThrowerId, IEnumerable<BullseyeEditEntry> entries)
    {
        await using (var db = await dbFactory.CreateDbContextAsync())
        {
            var stored = await db.Results.Where(r => r.CompetitionThrowerId == competitionThrowerId)
                .ToDictionaryAsync(r => r.DisciplineId);
            foreach (var entry in entries)
            {
                if (stored.TryGetValue(entry.DisciplineId, out var result))
                    result.BullseyeCount = entry.BullseyeCount;
                else if (entry.BullseyeCount != null)
                    db.Results.Add(new Results { CompetitionThrowerId = competitionThrowerId, DisciplineId = entry.DisciplineId, BullseyeCount = entry.BullseyeCount });
            }
            await db.SaveChangesAsync();
        }
        await notifier.NotifyCompetitionChangedAsync();
    }

    /// <summary>Deletes every result of the competition.</summary>
    public async Task DeleteResultsAsync(int competitionId)
    {
        await using (var db = await dbFactory.CreateDbContextAsync())
        {
            await db.Results.Where(r => r.CompetitionThrower!.CompetitionId == competitionId).ExecuteDeleteAsync();
        }
        await notifier.NotifyCompetitionChangedAsync();
    }

    /// <summary>The competition's totals, one per entry that has points.</summary>
    public async Task<List<ResultDto>> GetResultsTotalAsync(int competitionId) =>
        (await GetResultBoardAsync(competitionId)).AllTotals;

    public async Task<ResultBoard> GetResultBoardAsync(int competitionId)
    {
        await using var db = await dbFactory.CreateDbContextAsync();
        var penalty = await db.Competitions.Where(c => c.Id == competitionId)
            .Select(c => c.EnableMissingResultPenalty).FirstOrDefaultAsync();
        var categories = await db.Categories.AsNoTracking().Where(c => c.CompetitionId == competitionId)
            .OrderBy(c => c.Id).ToListAsync();
        var disciplines = await db.Disciplines.AsNoTracking().Where(d => d.CompetitionId == competitionId)
            .OrderBy(d => d.Id).ToListAsync();
        var entries = await db.CompetitionThrowers.AsNoTracking().Include(e => e.Thrower)
            .Where(e => e.CompetitionId == competitionId).ToListAsync();
        var results = await db.Results.AsNoTracking()
            .Where(r => r.CompetitionThrower!.CompetitionId == competitionId)
            .ToListAsync();

        var byDiscipline = new Dictionary<int, List<ResultDto>>();
        foreach (var discipline in disciplines)
        {
            var rows = entries.Select(e =>
            {
                var result = results.FirstOrDefault(r => r.CompetitionThrowerId == e.Id && r.DisciplineId == discipline.Id);
                return Row(e, discipline.Id, result?.Points, result?.BullseyeCount);
            }).ToList();

            var ranked = new List<ResultDto>();
            foreach (var group in rows.GroupBy(r => (r.CategoryId, Gender: discipline.IsDividedByGender ? r.Gender : null)))
            {
                var list = group.ToList();
                Rank(list, discipline.HasPositionsInsteadPoints
                    ? (Comparison<ResultDto>)((a, b) => Nullable.Compare(a.Points, b.Points))
                    : (a, b) => b.Points != a.Points
                        ? Nullable.Compare(b.Points, a.Points)
                        : (b.BullseyeCount ?? -1).CompareTo(a.BullseyeCount ?? -1));
                var placed = list.Count(r => r.Points != null);
                foreach (var r in list)
                    r.PointsAward = r.Points != null ? placed - r.Position + 1 : penalty ? MissingResultPenalty : 0;
                ranked.AddRange(list);
            }
            byDiscipline[discipline.Id] = ranked;
        }

        var totals = new List<ResultDto>();
        foreach (var group in entries.GroupBy(e => (e.CategoryId, e.Thrower?.Gender)))
        {
            var list = group.Select(e =>
            {
                var own = byDiscipline.Values.SelectMany(v => v).Where(r => r.CompetitionThrowerId == e.Id).ToList();
                return Row(e, 0, own.Any(r => r.Points != null) ? own.Sum(r => r.PointsAward ?? 0) : null, null);
            }).ToList();
            Rank(list, (a, b) => Nullable.Compare(b.Points, a.Points));
            // An entry without any points has no total.
            totals.AddRange(list.Where(r => r.Points != null));
        }

        var genders = entries.Select(e => (e.CategoryId, e.Thrower?.Gender)).Distinct().ToList();
        return new ResultBoard(categories, disciplines, byDiscipline, totals, genders);
    }

    /// <summary>Gold, silver and bronze of every discipline ranking, counted per nationality.</summary>
    public async Task<List<NationMedalsDto>> GetMedalsByNationAsync(int competitionId)
    {
        var board = await GetResultBoardAsync(competitionId);
        await using var db = await dbFactory.CreateDbContextAsync();
        var nationalities = await db.CompetitionThrowers.AsNoTracking().Include(e => e.Thrower)
            .Where(e => e.CompetitionId == competitionId)
            .ToDictionaryAsync(e => e.Id, e => e.Thrower!.Nationality);

        var medals = new Dictionary<string, NationMedalsDto>();
        foreach (var r in board.Disciplines.SelectMany(d => board.Discipline(d.Id))
                     .Where(r => r.Points != null && r.Position is >= 1 and <= 3))
        {
            var nationality = nationalities.GetValueOrDefault(r.CompetitionThrowerId) ?? string.Empty;
            if (!medals.TryGetValue(nationality, out var row))
                medals[nationality] = row = new NationMedalsDto { Nationality = nationality };
            if (r.Position == 1) row.Gold++;
            else if (r.Position == 2) row.Silver++;
            else row.Bronze++;
        }

        return medals.Values
            .OrderByDescending(m => m.Gold).ThenByDescending(m => m.Silver).ThenByDescending(m => m.Bronze)
            .ThenBy(m => m.Nationality)
            .ToList();
    }

    private static ResultDto Row(CompetitionThrower entry, int disciplineId, double? points, int? bullseyes) => new()
    {
        CompetitionThrowerId = entry.Id,
        ThrowerName = entry.Thrower?.FullName ?? string.Empty,
        Points = points,
        BullseyeCount = bullseyes,
        CategoryId = entry.CategoryId,
        Gender = entry.Thrower?.Gender,
        DisciplineId = disciplineId
    };

    /// <summary>
    /// Sorts the group best first and gives places: rows the comparison finds equal share the
    /// place, and the next row takes its own index (1, 1, 3). Rows without points get place 0 and
    /// go last. Rows sharing a place up to 3 are marked as a tie for a medal.
    /// </summary>
    private static void Rank(List<ResultDto> rows, Comparison<ResultDto> better)
    {
        rows.Sort((a, b) => a.Points == null || b.Points == null
            ? new NullableDoubleComparer().Compare(a.Points == null ? null : 0, b.Points == null ? null : 0)
            : better(a, b) is var c && c != 0 ? c : string.Compare(a.ThrowerName, b.ThrowerName, StringComparison.CurrentCulture));

        for (var i = 0; i < rows.Count; i++)
        {
            if (rows[i].Points == null)
            {
                rows[i].Position = 0;
                continue;
            }
            rows[i].Position = i > 0 && rows[i - 1].Points != null && better(rows[i - 1], rows[i]) == 0
                ? rows[i - 1].Position
                : i + 1;
        }

        foreach (var tie in rows.Where(r => r.Points != null && r.Position <= 3).GroupBy(r => r.Position).Where(g => g.Count() > 1))
            foreach (var r in tie)
                r.IsTieForMedal = true;
    }
}
