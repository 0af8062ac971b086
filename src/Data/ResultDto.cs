/*
 * Carries one thrower's result as plain properties and computes a CSS class for it on each read.
 * The class checks for missing points first, then a medal tie, then positions 1 to 3. The
 * category, gender and discipline fields let callers group results, and ThrowerService uses
 * category and gender to count the size of a thrower's field.
 */

namespace CompetitionManager.Data
{

    /// <summary>
    /// A flat view of a <see cref="Data.Results"/> row joined with the competition thrower and
    /// its category/discipline. Pre-computing the rank class here ensures the CSS class
    /// is applied during SSR rendering - doing it client-side after a <c>@foreach</c> loop
    /// was initialised causes <c>elementName is null</c> errors in Blazor's DOM reconciler.
    /// </summary>
    public class ResultDto
    {
        public int CompetitionThrowerId { get; set; }
        public string ThrowerName { get; set; } = string.Empty;
        public int Position { get; set; }
        public double? Points { get; set; }
        public int? BullseyeCount { get; set; }
        /// <summary>
        /// The points award this thrower received for their result. Used in the
        /// competition history view to show each thrower which award was earned.
        /// </summary>
        public double? PointsAward { get; set; }
        /// <summary>
        /// When set, this replaces the position class with rank-tie, but only for results that have
        /// points.
        /// </summary>
        public bool IsTieForMedal { get; set; }
        /// <summary>
        /// Medal class for the Class column. Explicitly designed to arrive fully populated
        /// before the component renders so <c>class</c> is present on the first SSR output.
        /// </summary>
        public string RankClass
        {
            get
            {
                // Missing points outrank every other case: Points null with Position 1 still
                // yields rank-missing.
                if (Points == null) return "rank-missing";
                if (IsTieForMedal) return "rank-tie";
                // Positions above 3, and position 0, get an empty class.
                return Position switch
                {
                    1 => "rank-1",
                    2 => "rank-2",
                    3 => "rank-3",
                    _ => string.Empty
                };
            }
        }
        /// <summary>Used for totals report: which category each result belongs to.</summary>
        public int CategoryId { get; set; }
        public Gender? Gender { get; set; }
        /// <summary>Used for totals report: which discipline each category belongs to.</summary>
        public int DisciplineId { get; set; }
    }
}
