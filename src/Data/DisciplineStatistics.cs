/*
 * Plain data holders with no behaviour: DisciplineStatistics bundles a definition's counts with
 * lists of edition, record and winner rows, and ThrowerDisciplineBest holds one thrower's best for
 * one definition. Every list starts empty, so readers can iterate it without null checks.
 */
namespace CompetitionManager.Data;

/// <summary>
/// Definition is nullable, so consumers must check it before reading definition details.
/// </summary>
public class DisciplineStatistics
{
    public DisciplineDefinition? Definition { get; set; }
    public int ThrowerCount { get; set; }
    public int ResultCount { get; set; }
    public List<DisciplineEdition> Editions { get; set; } = [];
    public List<DisciplineRecord> BestResults { get; set; } = [];
    public List<DisciplineWinner> MostWins { get; set; } = [];
}

public class DisciplineEdition
{
    public int CompetitionId { get; set; }
    public string CompetitionName { get; set; } = string.Empty;
    public DateOnly? StartDate { get; set; }
    public string DisciplineName { get; set; } = string.Empty;
    public bool HasPositionsInsteadPoints { get; set; }
    public bool HasDecimalPoints { get; set; }
    public int ThrowerCount { get; set; }
    /// <summary>
    /// A list rather than one name, so an edition can report more than one winner.
    /// </summary>
    public List<string> Winners { get; set; } = [];
    /// <summary>
    /// Best, BestBullseyeCount and Average are nullable, so an edition may carry no score.
    /// </summary>
    public double? Best { get; set; }
    public int? BestBullseyeCount { get; set; }
    public double? Average { get; set; }
}

public class DisciplineRecord
{
    /// <summary>
    /// Rank is stored separately, so it need not match the row's index in BestResults.
    /// </summary>
    public int Rank { get; set; }
    public int ThrowerId { get; set; }
    public string ThrowerName { get; set; } = string.Empty;
    public string Nationality { get; set; } = string.Empty;
    public int CompetitionId { get; set; }
    public string CompetitionName { get; set; } = string.Empty;
    public DateOnly? StartDate { get; set; }
    public double Points { get; set; }
    public int? BullseyeCount { get; set; }
}

public class DisciplineWinner
{
    public int ThrowerId { get; set; }
    public string ThrowerName { get; set; } = string.Empty;
    public string Nationality { get; set; } = string.Empty;
    public int Wins { get; set; }
    public int Starts { get; set; }
}

public class ThrowerDisciplineBest
{
    public int DefinitionId { get; set; }
    public string DefinitionName { get; set; } = string.Empty;
    public int GroupOrder { get; set; }
    public string GroupName { get; set; } = string.Empty;
    public int Starts { get; set; }
    public bool HasPositionsInsteadPoints { get; set; }
    public bool HasDecimalPoints { get; set; }
    /// <summary>
    /// Unlike DisciplineEdition.Best, this is non-nullable, so each row carries a score.
    /// </summary>
    public double Best { get; set; }
    public int? BestBullseyeCount { get; set; }
    public int CompetitionId { get; set; }
    public string CompetitionName { get; set; } = string.Empty;
}
