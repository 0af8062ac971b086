/*
 * Holds one row of a thrower's history. The first six fields come from the participation query and
 * the last three from the competition totals.
 */
namespace CompetitionManager.Data
{
    /// <summary>
    /// One competition a thrower took part in, with their overall placing in it.
    /// </summary>
    public class ThrowerHistoryEntry
    {
        public int CompetitionThrowerId { get; set; }
        public int CompetitionId { get; set; }
        public string CompetitionName { get; set; } = string.Empty;
        public string CategoryName { get; set; } = string.Empty;
        public int StartingNumber { get; set; }
        /// <summary>
        /// Counts only results that have points.
        /// </summary>
        public int ResultCount { get; set; }
        public int? OverallPosition { get; set; }
        public double? OverallPoints { get; set; }
        public int ThrowerCount { get; set; }
    }
}
