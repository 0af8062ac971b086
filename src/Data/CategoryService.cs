/*
 * Lists, adds, updates and deletes a competition's categories, creating a fresh context from the
 * factory for each call so no entity stays tracked between calls. Reads are untracked, and
 * deletion first checks that no competition entry still uses the category.
 */
using Microsoft.EntityFrameworkCore;

namespace CompetitionManager.Data
{
    public class CategoryService
    {
        private readonly IDbContextFactory<CompetitionDbContext> _dbFactory;

        public CategoryService(IDbContextFactory<CompetitionDbContext> dbFactory)
        {
            _dbFactory = dbFactory;
        }

        /// <summary>
        /// Returns an empty list when the competition has no categories.
        /// </summary>
        public async Task<List<Category>> GetAllCategoriesAsync(int competitionId)
        {
            await using var db = await _dbFactory.CreateDbContextAsync();
            return await db.Categories
                .AsNoTracking()
                .Where(c => c.CompetitionId == competitionId)
                .ToListAsync();
        }

        public async Task AddCategoryAsync(Category category)
        {
            await using var db = await _dbFactory.CreateDbContextAsync();
            db.Categories.Add(category);
            await db.SaveChangesAsync();
        }

        public async Task UpdateCategoryAsync(Category category)
        {
            await using var db = await _dbFactory.CreateDbContextAsync();
            // Marking the detached object Modified writes every column, so fields left unset on it
            // overwrite the stored values.
            db.Entry(category).State = EntityState.Modified;
            await db.SaveChangesAsync();
        }
        /// <returns>True if deleted. False if throwers are still enrolled.</returns>
        public async Task<bool> DeleteCategoryAsync(int categoryId)
        {
            await using var db = await _dbFactory.CreateDbContextAsync();
            
            // Check if any competition throwers are linked to this category
            if (await db.CompetitionThrowers.AnyAsync(t => t.CategoryId == categoryId))
            {
                // Nothing is removed in this case.
                return false; 
            }

            var category = await db.Categories.FindAsync(categoryId);
            if (category != null)
            {
                db.Categories.Remove(category);
                await db.SaveChangesAsync();
            }
            // Also true when no category has that id.
            return true;
        }
    }
}
