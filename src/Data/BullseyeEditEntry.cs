/*
 * Pairs a discipline's id and name with an optional bullseye count being edited.
 */
namespace CompetitionManager.Data
{
    public class BullseyeEditEntry
    {
        public int DisciplineId { get; set; }
        public string DisciplineName { get; set; } = string.Empty;
        public int? BullseyeCount { get; set; } = null; // nullable to support clearing value
    }
}
