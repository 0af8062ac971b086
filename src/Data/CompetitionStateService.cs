/*
 * Holds the competition chosen in the drop-down for one circuit, and tells the shell and the pages
 * when the choice changes.
 */
namespace CompetitionManager.Data;

public class CompetitionStateService
{
    private int selectedCompetitionId;

    /// <summary>0 means no competition is selected.</summary>
    public int SelectedCompetitionId
    {
        get => selectedCompetitionId;
        set
        {
            if (selectedCompetitionId == value) return;
            selectedCompetitionId = value;
            OnCompetitionChanged?.Invoke();
        }
    }

    public event Action? OnCompetitionChanged;
}
