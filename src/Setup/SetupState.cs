/*
 * Answers whether setup is finished by checking the database for any user, using a fresh context
 * from the factory for each check. Once the answer is true, it is kept in a volatile flag so later
 * checks skip the database. SetupService can also set that flag directly.
 */
using CompetitionManager.Data;
using Microsoft.EntityFrameworkCore;

namespace CompetitionManager.Setup;

/// <summary>
/// Tells whether the initial setup has been performed (i.e. at least one user account exists).
/// Once the setup is done, the result is cached permanently for the lifetime of the process.
/// </summary>
public sealed class SetupState(IDbContextFactory<CompetitionDbContext> dbFactory)
{
    private volatile bool _completed;

    /// <summary>True when at least one user account exists. Cached once it becomes true.</summary>
    public async Task<bool> IsCompletedAsync()
    {
        if (_completed)
        {
            return true;
        }

        await using var db = await dbFactory.CreateDbContextAsync();
        // A false result is not cached, so every call before setup queries the database again.
        _completed = await db.Users.AnyAsync();
        return _completed;
    }

    /// <summary>Called by <see cref="SetupService"/> after a successful setup.</summary>
    internal void MarkCompleted() => _completed = true;
}
