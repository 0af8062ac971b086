/*
 * Base of the pages that show one competition: it loads the page on start and again whenever the
 * selected competition changes, and unsubscribes when the page goes away.
 */
using CompetitionManager.Data;
using Microsoft.AspNetCore.Components;

namespace CompetitionManager.Components.Pages;

public abstract class CompetitionPageBase : ComponentBase, IDisposable
{
    [Inject] private CompetitionStateService CompetitionStateService { get; set; } = default!;

    protected int SelectedCompetitionId => CompetitionStateService.SelectedCompetitionId;

    /// <summary>True while LoadAsync runs.</summary>
    protected bool IsLoading { get; private set; }

    /// <summary>Fills the page for <see cref="SelectedCompetitionId"/>.</summary>
    protected abstract Task LoadAsync();

    protected override async Task OnInitializedAsync()
    {
        CompetitionStateService.OnCompetitionChanged += OnCompetitionChanged;
        await ReloadAsync();
    }

    protected async Task ReloadAsync()
    {
        IsLoading = true;
        try
        {
            await LoadAsync();
        }
        finally
        {
            IsLoading = false;
        }
    }

    private void OnCompetitionChanged() => _ = InvokeAsync(async () =>
    {
        await ReloadAsync();
        StateHasChanged();
    });

    public virtual void Dispose()
    {
        CompetitionStateService.OnCompetitionChanged -= OnCompetitionChanged;
        GC.SuppressFinalize(this);
    }
}
