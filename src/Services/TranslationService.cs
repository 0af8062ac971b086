/*
 * Reads and writes the texts of the e-mails per language. A key that is asked for and not stored
 * yet is stored with the English key as its text, so it shows up on the translations page to be
 * reworded. Language codes are kept in lower case.
 */
using CompetitionManager.Data;
using Microsoft.EntityFrameworkCore;

namespace CompetitionManager.Services;

public class TranslationService(IDbContextFactory<CompetitionDbContext> dbFactory)
{
    /// <summary>The text of the key in the language; the key itself where none is stored.</summary>
    public async Task<string> GetValueAsync(string key, string language)
    {
        language = language.ToLowerInvariant();
        await using var db = await dbFactory.CreateDbContextAsync();
        var translation = await db.Translations.AsNoTracking()
            .FirstOrDefaultAsync(t => t.LocalLanguage == language && t.Key == key);
        if (translation != null)
            return translation.Value;

        db.Translations.Add(new Translation { Key = key, LocalLanguage = language, Value = key });
        try
        {
            await db.SaveChangesAsync();
        }
        catch (DbUpdateException)
        {
            // Another call stored the key first.
        }
        return key;
    }

    public async Task<List<Translation>> GetTranslationsByLanguageAsync(string language)
    {
        language = language.ToLowerInvariant();
        await using var db = await dbFactory.CreateDbContextAsync();
        return await db.Translations.AsNoTracking()
            .Where(t => t.LocalLanguage == language)
            .OrderBy(t => t.Key)
            .ToListAsync();
    }

    /// <summary>Stores the text under its language and key, replacing the one stored there.</summary>
    public async Task AddOrUpdateTranslationAsync(Translation translation)
    {
        translation.LocalLanguage = translation.LocalLanguage.ToLowerInvariant();
        await using var db = await dbFactory.CreateDbContextAsync();
        var stored = await db.Translations.FirstOrDefaultAsync(t =>
            t.LocalLanguage == translation.LocalLanguage && t.Key == translation.Key);
        if (stored == null)
        {
            db.Translations.Add(new Translation
            {
                Key = translation.Key,
                LocalLanguage = translation.LocalLanguage,
                Value = translation.Value
            });
        }
        else
        {
            stored.Value = translation.Value;
        }
        await db.SaveChangesAsync();
    }
}
