/*
 * Sends the browser on after a statically rendered sign-in or setup form. NavigateTo on a
 * static render answers the request with a redirect.
 */
using Microsoft.AspNetCore.Components;

namespace CompetitionManager.Components.Account;

public sealed class IdentityRedirectManager(NavigationManager navigationManager)
{
    public void RedirectTo(string? uri)
    {
        uri ??= "";

        // Only local addresses, so a returnUrl can't send the user to another site.
        if (!Uri.IsWellFormedUriString(uri, UriKind.Relative))
        {
            uri = navigationManager.ToBaseRelativePath(uri);
        }

        navigationManager.NavigateTo(uri);
    }
}
