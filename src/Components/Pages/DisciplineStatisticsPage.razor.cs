/*
 * Fetches one discipline's statistics each time the route's DefinitionId is set; with statistics
 * null, the loaded flag tells the markup whether to show loading or not-found.
 */
using CompetitionManager.Data;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;

namespace CompetitionManager.Components.Pages;

/// <summary>Everything CompetitionManager records about a discipline, across all competitions.</summary>
public partial class DisciplineStatisticsPage
{
    [Parameter]
    public int DefinitionId { get; set; }

    DisciplineStatistics? statistics;
    bool loaded;

    protected override async Task OnParametersSetAsync()
    {
        // Cleared before the await, so a null result shows loading until the fetch ends; any
        // earlier statistics stay shown meanwhile.
        loaded = false;
        statistics = await CatalogService.GetStatisticsAsync(DefinitionId);
        loaded = true;
    }
}
