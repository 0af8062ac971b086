/*
 * Reads and writes throwers through short-lived database contexts from the factory, one per call.
 * Creation normalizes the fields, derives a code prefixed by nationality and retries the save when
 * that code is taken. Updates normalize too but leave the code untouched. Search loads every
 * thrower and filters in memory on normalized text, and history joins the thrower's participations
 * with ResultService totals for each competition.
 */
using Microsoft.EntityFrameworkCore;

namespace CompetitionManager.Data
{
    public class ThrowerService
    {

        private readonly IDbContextFactory<CompetitionDbContext> dbFactory;
        private readonly ResultService resultService;

        public ThrowerService(IDbContextFactory<CompetitionDbContext> dbFactory, ResultService resultService)
        {
            this.dbFactory = dbFactory;
            this.resultService = resultService;
        }

        /// <summary>
        /// Throwers whose code, name, nickname or email contains <paramref name="text"/> ignoring case and
        /// diacritics, ordered by surname. An empty search returns every thrower
        /// (capped by <paramref name="limit"/> when given).
        /// </summary>
        public async Task<List<ThrowerSummary>> SearchAsync(string? text, int? limit = null)
        {
            using var db = await dbFactory.CreateDbContextAsync();

            // All throwers are loaded, sorted and counted in SQL. The word filter below runs in
            // memory because SearchText.Normalize is ordinary C#.
            var throwers = await db.Throwers.AsNoTracking()
                .OrderBy(t => t.Surname).ThenBy(t => t.Name).ThenBy(t => t.Code)
                .Select(t => new ThrowerSummary { Thrower = t, CompetitionCount = t.Competitions.Count })
                .ToListAsync();

            // An empty or null search yields no words, and All over no words is true, so every
            // thrower matches.
            var words = SearchText.Normalize(text).Split(' ', StringSplitOptions.RemoveEmptyEntries);

            var matched = throwers.Where(s =>
            {
                var searchable = SearchText.Normalize(
                    $"{s.Thrower.Code} {s.Thrower.Name} {s.Thrower.Surname} {s.Thrower.Nickname} {s.Thrower.Email}");
                // Every word must appear somewhere in the joined fields: 'jo sm' matches a 'John
                // Smith' row, while 'jo xx' does not.
                return words.All(searchable.Contains);
            });

            return (limit.HasValue ? matched.Take(limit.Value) : matched).ToList();
        }

        public async Task<Thrower?> GetByIdAsync(int id)
        {
            using var db = await dbFactory.CreateDbContextAsync();
            return await db.Throwers.FindAsync(id);
        }

        /// <summary>
        /// Creates a thrower, deriving the code from the nationality.
        /// </summary>
        public async Task CreateAsync(Thrower thrower)
        {
            using var db = await dbFactory.CreateDbContextAsync();
            await AddWithCodeAsync(db, thrower);
        }

        /// <summary>
        /// Adds the thrower under a freshly derived code, retrying with a new code if another
        /// save claimed that code first - so concurrent imports neither collide nor fail.
        /// </summary>
        internal static async Task AddWithCodeAsync(CompetitionDbContext db, Thrower thrower)
        {
            // Normalizing first trims the nationality, so stray spaces do not end up in the code
            // prefix.
            Normalize(thrower);

            // attempt counts up from 0, and the catch filter only swallows failures on attempts 0
            // and 1, so at most three saves are tried and a third failure propagates.
            for (var attempt = 0; ; attempt++)
            {
                // The code is recomputed on each pass, so after a clash the next try sees the code
                // the other save stored.
                thrower.Code = await NextCodeAsync(db, thrower.Nationality);
                db.Throwers.Add(thrower);

                try
                {
                    await db.SaveChangesAsync();
                    return;
                }
                catch (DbUpdateException) when (attempt < 2)
                {
                    // Another save picked the same code - derive a new one and try again.
                    db.Entry(thrower).State = EntityState.Detached;
                }
            }
        }

        /// <summary>
        /// The next free code for a nationality, derived from the highest existing code.
        /// </summary>
        internal static async Task<string> NextCodeAsync(CompetitionDbContext db, string nationality)
        {
            // The prefix is the first two characters uppercased, or fewer when the nationality is
            // shorter: 'se' becomes 'SE' and 'S' stays 'S'.
            var prefix = nationality.ToUpperInvariant()[..Math.Min(2, nationality.Length)];

            var used = await db.Throwers
                .Where(t => t.Code.StartsWith(prefix))
                .Select(t => t.Code)
                .ToListAsync();

            // Suffixes that do not parse count as 0, and no matching codes also gives 0. With
            // SE0007 and SE0012 stored, the next number is 13, giving 'SE0013'.
            var next = (used.Select(code => int.TryParse(code.AsSpan(prefix.Length), out var n) ? n : 0)
                            .DefaultIfEmpty(0).Max()) + 1;

            return $"{prefix}{next:D4}";
        }

        public async Task UpdateAsync(Thrower thrower)
        {
            using var db = await dbFactory.CreateDbContextAsync();
            Normalize(thrower);

            // Marking the detached entity Modified writes every column, so the thrower passed in
            // must be fully populated.
            db.Entry(thrower).State = EntityState.Modified;
            // The code identifies the thrower; it is never edited.
            db.Entry(thrower).Property(t => t.Code).IsModified = false;

            await db.SaveChangesAsync();
        }

        internal static void Normalize(Thrower thrower)
        {
            thrower.Name = thrower.Name.Trim();
            thrower.Surname = thrower.Surname.Trim();
            thrower.Nickname = string.IsNullOrWhiteSpace(thrower.Nickname) ? null : thrower.Nickname.Trim();
            thrower.Nationality = thrower.Nationality.Trim().ToUpperInvariant();
            thrower.ClubName = string.IsNullOrWhiteSpace(thrower.ClubName) ? null : thrower.ClubName.Trim();
            thrower.Email = string.IsNullOrWhiteSpace(thrower.Email) ? null : thrower.Email.Trim();
        }

        /// <summary>
        /// Deletes a thrower, refusing (returning <c>false</c>) while competition participations
        /// still reference them - they must be removed first, not silently.
        /// </summary>
        public async Task<bool> DeleteAsync(int id)
        {
            using var db = await dbFactory.CreateDbContextAsync();

            // Any CompetitionThrowers row for this thrower blocks the delete before the thrower is
            // even loaded.
            var inUse = await db.CompetitionThrowers.AnyAsync(e => e.ThrowerId == id);
            if (inUse) return false;

            var thrower = await db.Throwers.FindAsync(id);
            if (thrower != null)
            {
                db.Throwers.Remove(thrower);
                await db.SaveChangesAsync();
            }

            // An id with no thrower still returns true, because nothing blocked the removal.
            return true;
        }

        /// <summary>
        /// Every competition this thrower has competed in, newest first, with the overall position,
        /// points and the number of throwers in the same category and gender.
        /// </summary>
        public async Task<List<ThrowerHistoryEntry>> GetHistoryAsync(int throwerId)
        {
            List<ThrowerHistoryEntry> history;
            // This context is disposed before the loop, so it is not held open across the
            // ResultService calls.
            using (var db = await dbFactory.CreateDbContextAsync())
            {
                history = await db.CompetitionThrowers.AsNoTracking()
                    .Where(e => e.ThrowerId == throwerId)
                    .OrderByDescending(e => e.CompetitionId)
                    .Select(e => new ThrowerHistoryEntry
                    {
                        CompetitionThrowerId = e.Id,
                        CompetitionId = e.CompetitionId,
                        CompetitionName = e.Competition.Name,
                        CategoryName = e.Category.Name,
                        StartingNumber = e.StartingNumber,
                        ResultCount = e.Results.Count(r => r.Points != null)
                    })
                    .ToListAsync();
            }

            foreach (var entry in history)
            {
                // Totals are fetched once per history entry, so a thrower with ten competitions
                // triggers ten calls.
                var results = await resultService.GetResultsTotalAsync(entry.CompetitionId);
                var own = results.FirstOrDefault(r => r.CompetitionThrowerId == entry.CompetitionThrowerId);

                entry.OverallPosition = own?.Position;
                entry.OverallPoints = own?.Points;
                // ThrowerCount is the size of the thrower's own category and gender group. If the
                // thrower is absent from the totals, it falls back to the count of all results,
                // and position and points stay null.
                entry.ThrowerCount = own == null
                    ? results.Count
                    : results.Count(r => r.CategoryId == own.CategoryId && r.Gender == own.Gender);
            }

            return history;
        }
    }
}
