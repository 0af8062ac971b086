/*
 * Folds text to a lowercase, accent-free, single-spaced form for matching. It also builds a name
 * key from that form whose words are sorted, so word order does not matter. NameKey relies on
 * Normalize having already collapsed whitespace to single spaces.
 */
using System.Text;

namespace CompetitionManager.Data
{

    /// <summary>
    /// Case- and diacritic-insensitive matching helpers, shared by the search pages and the
    /// report generators (so search "foo" finds "Föo", and "bar" finds "Bär").
    /// Kept free of EF so the queries that use them translate to plain SQL.
    /// </summary>
    public static class SearchText
    {
        /// <summary>
        /// Lower-cases and strips diacritics, so "Jérôme Łuk" becomes
        /// "jerome luk". Letters without a decomposition (ł etc.) are folded explicitly.
        /// </summary>
        public static string Normalize(string? text)
        {
            // Null, empty and whitespace-only input all return an empty string, which splits into
            // no words.
            if (string.IsNullOrWhiteSpace(text)) return string.Empty;

            var builder = new StringBuilder(text.Length);
            // FormD splits accented letters into a base letter plus combining marks, and dropping
            // the NonSpacingMark characters turns 'é' into 'e'.
            foreach (var c in text.Normalize(NormalizationForm.FormD))
                if (char.GetUnicodeCategory(c) != System.Globalization.UnicodeCategory.NonSpacingMark)
                    builder.Append(char.ToLowerInvariant(c));

            // This runs after lowercasing, so 'Ł' has already become 'ł' and only the lowercase
            // forms need replacing; 'ß' grows to two characters.
            builder.Replace('ł', 'l').Replace('đ', 'd').Replace('ø', 'o').Replace("ß", "ss");

            // Collapse whitespace so "Foo  Bar" and " foo bar " compare equal.
            return string.Join(' ', builder.ToString().Split(default(char[]?), StringSplitOptions.RemoveEmptyEntries));
        }

        /// <summary>
        /// An order-insensitive comparison key for a name/surname pair, normalized. Used to match
        /// competition throwers to members regardless of how a surname was typed in - the same word
        /// typed with different capitalization, the names the wrong way round, and so on. Full
        /// matching on normalized name and surname is what rules out most clashes: two people
        /// sharing a surname fold to different keys. The words are sorted so a name typed the
        /// wrong way round still produces the same key.
        /// </summary>
        public static string NameKey(string name, string surname)
        {
            // For example, name 'Smith' with surname 'John' and name 'John' with surname 'Smith'
            // both give 'john smith'.
            var words = Normalize($"{name} {surname}").Split(' ', StringSplitOptions.RemoveEmptyEntries);

            // One ordering rather than two, so swapping name and surname produces the exact
            // same key. The words are sorted so the key reads the same either way round.
            return string.Join(' ', words.Order(StringComparer.Ordinal));
        }
    }
}
