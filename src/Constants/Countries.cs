/*
 * Country codes with their names, used for nationalities and flags, and the local languages a
 * competition can be held in, keyed by the same country codes so a thrower's nationality can be
 * compared with a competition's language.
 */
namespace CompetitionManager.Constants;

public static class Countries
{
    /// <summary>Two-letter country code to country name, in the order the pickers list them.</summary>
    public static readonly IReadOnlyDictionary<string, string> Names = new Dictionary<string, string>
    {
        ["AT"] = "Austria",
        ["BE"] = "Belgium",
        ["BG"] = "Bulgaria",
        ["BY"] = "Belarus",
        ["CA"] = "Canada",
        ["CH"] = "Switzerland",
        ["CZ"] = "Czech Republic",
        ["DE"] = "Germany",
        ["DK"] = "Denmark",
        ["EE"] = "Estonia",
        ["ES"] = "Spain",
        ["FI"] = "Finland",
        ["FR"] = "France",
        ["GB"] = "United Kingdom",
        ["GR"] = "Greece",
        ["HR"] = "Croatia",
        ["HU"] = "Hungary",
        ["IE"] = "Ireland",
        ["IT"] = "Italy",
        ["LT"] = "Lithuania",
        ["LU"] = "Luxembourg",
        ["LV"] = "Latvia",
        ["NL"] = "Netherlands",
        ["NO"] = "Norway",
        ["PL"] = "Poland",
        ["PT"] = "Portugal",
        ["RO"] = "Romania",
        ["RS"] = "Serbia",
        ["RU"] = "Russia",
        ["SE"] = "Sweden",
        ["SI"] = "Slovenia",
        ["SK"] = "Slovakia",
        ["UA"] = "Ukraine",
        ["US"] = "United States",
    };

    /// <summary>Country code of the local language to the language's name.</summary>
    public static readonly IReadOnlyDictionary<string, string> Languages = new Dictionary<string, string>
    {
        ["CZ"] = "Čeština",
        ["SK"] = "Slovenčina",
        ["PL"] = "Polski",
        ["DE"] = "Deutsch",
        ["FR"] = "Français",
        ["IT"] = "Italiano",
        ["RU"] = "Русский",
        ["GB"] = "English",
    };
}
