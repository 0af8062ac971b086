/*
 * Holds result rows keyed by discipline id plus a totals list, and slices them by category and
 * gender. GenderGroups yields the groups that For and Totals filter on, and each computed list is
 * rebuilt on every access.
 */
namespace CompetitionManager.Data;

public sealed class ResultBoard(
    List<Category> categories,
    List<Discipline> disciplines,
    Dictionary<int, List<ResultDto>> byDiscipline,
    List<ResultDto> totals,
    List<(int CategoryId, Gender? Gender)> genders)
{
    public List<Category> Categories { get; } = categories;
    public List<Discipline> Disciplines { get; } = disciplines;

    public bool HasSeveralCategories => Categories.Count > 1;

    public List<Discipline> GenderDisciplines => [.. Disciplines.Where(d => d.IsDividedByGender)];
    public List<Discipline> CategoryDisciplines => [.. Disciplines.Where(d => !d.IsDividedByGender)];

    /// <summary>
    /// Groups keep category order; within a category, genders sort by enum integer value, with null
    /// keyed as 2, so null follows any gender below 2.
    /// </summary>
    public List<ResultGroup> GenderGroups => [.. Categories.SelectMany(c =>
        genders.Where(g => g.CategoryId == c.Id)
          .Select(g => g.Gender)
          .OrderBy(g => g is null ? 2 : (int)g.Value)
          .Select(g => new ResultGroup(c, g)))];

    /// <summary>
    /// An unknown discipline id yields an empty list instead of throwing.
    /// </summary>
    public List<ResultDto> Discipline(int disciplineId)
        => byDiscipline.GetValueOrDefault(disciplineId) ?? [];

    /// <summary>
    /// Gender is checked only when IsGender is true, so a Whole group matches every gender in the
    /// category.
    /// </summary>
    public List<ResultDto> For(int disciplineId, ResultGroup group) =>
        [.. Discipline(disciplineId).Where(r => r.CategoryId == group.Category.Id
            && (!group.IsGender || r.Gender == group.Gender))];

    /// <summary>
    /// Gender is always compared, so a Whole group, whose Gender is null, matches only totals
    /// without a gender.
    /// </summary>
    public List<ResultDto> Totals(ResultGroup group) =>
        [.. totals.Where(r => r.CategoryId == group.Category.Id && r.Gender == group.Gender)];

    public List<ResultDto> AllTotals => totals;
}

public sealed record ResultGroup(Category Category, Gender? Gender, bool IsGender = true)
{
    public static ResultGroup Whole(Category category) => new(category, null, false);
    /// <summary>
    /// For category 3, a gender group with null gender gives "3-none", and Whole gives "3".
    /// </summary>
    public string Key => IsGender ? $"{Category.Id}-{Gender?.ToString() ?? "none"}" : $"{Category.Id}";
}
