/*
 * Prints points: whole numbers without decimals, others with up to two decimals, in the current
 * culture; no points print as an empty text.
 */
namespace CompetitionManager.Data;

public static class PointsFormat
{
    public static string Show(double? points) => points?.ToString("0.##") ?? string.Empty;
}
