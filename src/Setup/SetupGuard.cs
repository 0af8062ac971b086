/*
 * Decides whether a path may pass while setup is incomplete. A path passes if it starts with a
 * listed prefix, ignoring case, or if its last segment contains a dot.
 */
using Microsoft.AspNetCore.Http;

namespace CompetitionManager.Setup;

/// <summary>
/// Shared route allow-list used by the Blazor setup redirect and by the API setup middleware.
/// </summary>
public static class SetupGuard
{
    private static readonly string[] ExemptPrefixes =
        ["/setup", "/_framework", "/_blazor", "/_content", "/culture/set", "/not-found", "/Error", "/api/"];

    public static bool IsExempt(PathString path)
    {
        // A null path becomes empty, which matches no prefix and has no dot, so it is not exempt.
        var value = path.Value ?? "";

        // Matching is by prefix only, so paths such as "/setupx" or "/Errors/x" also pass.
        if (ExemptPrefixes.Any(p => value.StartsWith(p, StringComparison.OrdinalIgnoreCase)))
        {
            return true;
        }

        // Static files (favicon.ico, css, js, lib/flag-icons/*.svg, …).
        return value[(value.LastIndexOf('/') + 1)..].Contains('.');
    }
}
