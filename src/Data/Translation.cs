/*
 * One row maps an English key and a lowercase culture code to the text shown for that language.
 */
using System.ComponentModel.DataAnnotations;

namespace CompetitionManager.Data;

/// <summary>
/// One piece of translatable text - a page title, a button, the scoring metadata - stored as a
/// row so an admin can re-word anything the site says, without a code change.
///
/// <see cref="Key"/> is the lookup key: always English, always in code, never translated. It
/// stands in for the English text, and is what the pages ask for. Changing English wording
/// therefore means editing the code and this row's <see cref="Value"/>.
/// </summary>
public class Translation
{
    public int Id { get; set; }

    /// <summary>
    /// Key and LocalLanguage are both required, and together they select the Value used for one
    /// piece of page text in one language.
    /// </summary>
    [Required]
    public string Key { get; set; } = string.Empty;

    /// <summary>The lowercase <c>CultureInfo</c> code, for example <c>"sv"</c> or <c>"zh"</c>.</summary>
    [Required]
    public string LocalLanguage { get; set; } = string.Empty;

    /// <summary>
    /// Value is not marked required and defaults to an empty string.
    /// </summary>
    public string Value { get; set; } = string.Empty;
}
