/*
 * Orders nullable doubles in ascending order, with null values placed after every number.
 */
namespace CompetitionManager.Data;

/// <summary>
/// Compares two nullable doubles so that <c>null</c> (no points) always sorts after
/// any actual value. Used when sorting competition results.
/// </summary>
public class NullableDoubleComparer : IComparer<double?>
{
    public int Compare(double? x, double? y)
    {

        // Compare(null, 5.0) gives 1 and Compare(5.0, null) gives -1, so nulls sort last.
        if (x == null && y == null) return 0;
        else if (x == null) return 1;
        else if (y == null) return -1;
        else return x.Value.CompareTo(y.Value);
    }
}
