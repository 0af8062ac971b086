/*
 * Reads the current user's NameIdentifier claim from the Blazor authentication state and returns
 * it as a string.
 */
using System.Security.Claims;
using Microsoft.AspNetCore.Components.Authorization;

namespace CompetitionManager.Data;

public class UserIdStateService
{
    private readonly AuthenticationStateProvider _authenticationStateProvider;

    public UserIdStateService(AuthenticationStateProvider authenticationStateProvider)
    {
        _authenticationStateProvider = authenticationStateProvider;
    }

    // Returns the Id of the authenticated user (eg. "8b62aabf-37a2-49de-9fb3-41015b6fbf48")
    // Returns an empty string when the user is not logged in or the session cannot be decrypted (eg. after a publish destroys the key store)
    public async Task<string> GetUserIdAsync()
    {
        // This service keeps no copy of the state, so each call asks the provider again.
        var authenticationState = await _authenticationStateProvider.GetAuthenticationStateAsync();

        // A principal without the claim yields null here, which is turned into an empty string.
        return authenticationState.User.FindFirstValue(ClaimTypes.NameIdentifier) ?? string.Empty;
    }
}
