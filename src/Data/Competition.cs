/*
 * The competition entities that the context and the other entities refer to: a competition with
 * its registration, price and e-mail settings, one of its disciplines, one stored result of an
 * entry in a discipline, and the thrower's gender.
 */
using System.ComponentModel.DataAnnotations;

namespace CompetitionManager.Data;

/// <summary>
/// One competition. Its categories, disciplines, entries and manager assignments belong to it.
/// </summary>
public class Competition
{
    [Key]
    public int Id { get; set; }

    [Required]
    [StringLength(100)]
    public string Name { get; set; } = string.Empty;

    public string? Description { get; set; }
    public DateOnly? StartDate { get; set; }
    public DateOnly? EndDate { get; set; }
    public string? ImageUrl { get; set; }

    /// <summary>Hidden competitions are listed to admins and their managers only.</summary>
    public bool IsHidden { get; set; }
    public bool RegistrationOpen { get; set; }
    public int? MaxCompetitorCount { get; set; }

    /// <summary>Country code of the local language, e.g. "CZ".</summary>
    [StringLength(6)]
    public string LocalLanguage { get; set; } = string.Empty;

    /// <summary>A missing result counts -10 award points in the totals.</summary>
    public bool EnableMissingResultPenalty { get; set; }

    public int? CompetitionPriceEUR { get; set; }
    public int? CompetitionPriceLocal { get; set; }
    public bool CampingOnSiteAvailable { get; set; }
    public bool TShirtAvailable { get; set; }
    public int? TShirtPriceEUR { get; set; }
    public int? TShirtPriceLocal { get; set; }
    public string? TShirtLink { get; set; }

    public string? EmailTemplateFooter { get; set; }
    public string? EmailTemplateFooterLocal { get; set; }

    public ICollection<Category> Categories { get; set; } = new List<Category>();
    public ICollection<Discipline> Disciplines { get; set; } = new List<Discipline>();
    public ICollection<CompetitionThrower> Throwers { get; set; } = new List<CompetitionThrower>();
    public ICollection<ManagerAssignment> ManagerAssignments { get; set; } = new List<ManagerAssignment>();

    /// <summary>Open for registration and, where a limit is set, below it.</summary>
    public bool AcceptsRegistrations(int throwerCount) =>
        RegistrationOpen && (MaxCompetitorCount is not int max || throwerCount < max);
}

/// <summary>
/// A discipline of one competition, linked to its catalog definition; the scoring flags are its own.
/// </summary>
public class Discipline
{
    [Key]
    public int Id { get; set; }

    [Required]
    [StringLength(50)]
    public string Name { get; set; } = string.Empty;

    public bool HasPositionsInsteadPoints { get; set; }
    public bool HasDecimalPoints { get; set; }
    public bool IsDividedByGender { get; set; }

    public int CompetitionId { get; set; }
    public Competition? Competition { get; set; }

    public int DisciplineDefinitionId { get; set; }
    public DisciplineDefinition? DisciplineDefinition { get; set; }
}

/// <summary>
/// The result of one entry in one discipline.
/// </summary>
public class Results
{
    public int CompetitionThrowerId { get; set; }
    public CompetitionThrower? CompetitionThrower { get; set; }

    public int DisciplineId { get; set; }
    public Discipline? Discipline { get; set; }

    public double? Points { get; set; }
    public int? BullseyeCount { get; set; }
}

public enum Gender
{
    Male,
    Female
}
