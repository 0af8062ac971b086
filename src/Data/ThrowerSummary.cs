/*
 * Pairs a thrower with the number of competitions they are entered in, counted in SQL by
 * ThrowerService.SearchAsync.
 */
namespace CompetitionManager.Data
{
    /// <summary>
    /// A thrower with how many competitions they have taken part in, so the
    /// throwers search can show how much participation data is at risk before deleting.
    /// </summary>
    public class ThrowerSummary
    {
        public Thrower Thrower { get; set; } = null!;
        public int CompetitionCount { get; set; }
    }
}
