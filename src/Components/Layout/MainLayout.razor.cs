/*
 * Runs the page shell. It shows the selected competition's name in the header and closes the open
 * side menu after each navigation. Handlers are subscribed to competition-change and
 * location-change events on init and removed in Dispose, so one instance must not outlive its
 * subscriptions.
 */
using CompetitionManager.Components.Shared;
using CompetitionManager.Data;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.Extensions.Localization;
using System;

namespace CompetitionManager.Components.Layout;

public partial class MainLayout : LayoutComponentBase, IDisposable
{
    [Inject] private CompetitionService CompetitionService { get; set; } = null!;
    [Inject] private CompetitionStateService CompetitionState { get; set; } = null!;
    [Inject] private NavigationManager Navigation { get; set; } = null!;
    [Inject] private IStringLocalizer<SharedResource> L { get; set; } = null!;

    private bool navOpen;
    private string? competitionName;

    // Relative URL back to the current page with the "main" fragment; resolves
    // correctly under any path base.
    private string SkipLink =>
        Navigation.ToBaseRelativePath(Navigation.Uri).Split('#')[0] + "#main";

    protected override async Task OnInitializedAsync()
    {
        Navigation.LocationChanged += OnLocationChanged;
        CompetitionState.OnCompetitionChanged += OnCompetitionChanged;
        await LoadCompetitionNameAsync();
    }

    private async Task LoadCompetitionNameAsync()
    {
        int id = CompetitionState.SelectedCompetitionId;
        // An id of 0 means no competition is selected, which yields null so the header shows its
        // default title.
        var name = id == 0
            ? null
            : (await CompetitionService.GetCompetitionByIdAsync(id))?.Name;
        // A lookup for a competition that is no longer selected is dropped, so a slower older one
        // cannot overwrite the newer name.
        if (id == CompetitionState.SelectedCompetitionId)
            competitionName = name;
    }

    private void OnCompetitionChanged()
    {
        // The event can arrive outside the renderer's context, so reloading and re-rendering are
        // marshalled through InvokeAsync without being awaited.
        _ = InvokeAsync(async () =>
        {
            await LoadCompetitionNameAsync();
            StateHasChanged();
        });
    }

    private void OnLocationChanged(object? sender, LocationChangedEventArgs e)
    {
        // Only re-renders when the menu was open, so ordinary navigation triggers no extra render.
        if (navOpen)
        {
            navOpen = false;
            _ = InvokeAsync(StateHasChanged);
        }
    }

    public void Dispose()
    {
        // Unsubscribing stops the services from calling handlers on a disposed component.
        Navigation.LocationChanged -= OnLocationChanged;
        CompetitionState.OnCompetitionChanged -= OnCompetitionChanged;
    }
}
