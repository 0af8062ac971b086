/*
 * The headings of a result board's sections: a category, a gender within a category, or the
 * disciplines a category ranks over both genders. The category name is left out while the
 * competition has only one category.
 */
using Microsoft.Extensions.Localization;

namespace CompetitionManager.Data;

public static class ResultLabels
{
    public static string Group(IStringLocalizer L, ResultBoard board, ResultGroup group)
    {
        if (!group.IsGender)
            return group.Category.Name;

        string gender = group.Gender switch
        {
            Gender.Male => L["Men"],
            Gender.Female => L["Women"],
            _ => L["Gender not given"]
        };
        return board.HasSeveralCategories ? $"{group.Category.Name} · {gender}" : gender;
    }

    public static string Together(IStringLocalizer L, ResultBoard board, Category category)
    {
        string together = L["Men and women together"];
        return board.HasSeveralCategories ? $"{category.Name} · {together}" : together;
    }
}
