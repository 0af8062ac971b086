/*
 * Lists, adds, updates and deletes a competition's disciplines, with a fresh context from the
 * factory for each call. Only the discipline's own row is written, never the catalog entries it
 * links to.
 */
using Microsoft.EntityFrameworkCore;

namespace CompetitionManager.Data;

public class DisciplineService(IDbContextFactory<CompetitionDbContext> dbFactory)
{
    /// <summary>The competition's disciplines in the order they were added.</summary>
    public async Task<List<Discipline>> GetAllDisciplinesAsync(int competitionId)
    {
        await using var db = await dbFactory.CreateDbContextAsync();
        return await db.Disciplines.AsNoTracking()
            .Where(d => d.CompetitionId == competitionId)
            .OrderBy(d => d.Id)
            .ToListAsync();
    }

    /// <summary>As GetAllDisciplinesAsync, with each catalog definition and its group.</summary>
    public async Task<List<Discipline>> GetDisciplinesWithCatalogAsync(int competitionId)
    {
        await using var db = await dbFactory.CreateDbContextAsync();
        return await db.Disciplines.AsNoTracking()
            .Include(d => d.DisciplineDefinition!).ThenInclude(d => d.DisciplineGroup)
            .Where(d => d.CompetitionId == competitionId)
            .OrderBy(d => d.Id)
            .ToListAsync();
    }

    public async Task AddDisciplineAsync(Discipline discipline)
    {
        await using var db = await dbFactory.CreateDbContextAsync();
        db.Entry(discipline).State = EntityState.Added;
        await db.SaveChangesAsync();
    }

    public async Task UpdateDisciplineAsync(Discipline discipline)
    {
        await using var db = await dbFactory.CreateDbContextAsync();
        db.Entry(discipline).State = EntityState.Modified;
        await db.SaveChangesAsync();
    }

    /// <summary>The discipline's results go with it.</summary>
    public async Task DeleteDisciplineAsync(int disciplineId)
    {
        await using var db = await dbFactory.CreateDbContextAsync();
        var discipline = await db.Disciplines.FindAsync(disciplineId);
        if (discipline != null)
        {
            db.Disciplines.Remove(discipline);
            await db.SaveChangesAsync();
        }
    }
}
