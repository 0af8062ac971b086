/*
 * Entity classes mapped by Entity Framework Core; data-annotation attributes set keys, required
 * columns and maximum lengths, and NotMapped marks computed properties that are not stored. A
 * Thrower is stored once and linked to each competition through CompetitionThrower, which carries
 * CompetitionId, ThrowerId and CategoryId keys alongside nullable navigation properties.
 * Disciplines are arranged as groups that hold definitions, and definitions that hold disciplines.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace CompetitionManager.Data;

/// <summary>
/// Assignment of a competition to a competition manager.
/// </summary>
public class ManagerAssignment
{
    /// <summary>
    /// Pairs one competition with one manager by their ids, each with an optional navigation.
    /// </summary>
    public int CompetitionId { get; set; }
    public Competition? Competition { get; set; }

    public string ManagerId { get; set; } = string.Empty;
    public ApplicationUser? Manager { get; set; }
}

/// <summary>
/// A single thrower. A thrower can take part in many competitions;
/// what differs between them lives in <see cref="CompetitionThrower"/>.
/// <para>
/// If the empty constructor is not called, the database requires the
/// fields to be filled in at least with empty values.
/// </para>
/// </summary>
public class Thrower
{
    /// <summary>
    /// Zero until saved; CompetitionThrowerService.AddAsync treats an Id of 0 as a thrower not yet
    /// in the database.
    /// </summary>
    [Key]
    public int Id { get; set; }

    /// <summary>The thrower's short code.</summary>
    [StringLength(10)]
    public string Code { get; set; } = string.Empty;

    /// <summary>
    /// Name and Surname also feed the name key that tells returning throwers apart when they share
    /// an e-mail.
    /// </summary>
    [Required]
    [StringLength(50)]
    public string Name { get; set; } = string.Empty;

    public Gender? Gender { get; set; }

    [Required]
    [StringLength(50)]
    public string Surname { get; set; } = string.Empty;

    [StringLength(50)]
    public string? Nickname { get; set; }

    /// <summary>
    /// Also selects the e-mail language: it is compared, ignoring case, with the competition's
    /// LocalLanguage.
    /// </summary>
    [Required]
    [StringLength(6)]
    public string Nationality { get; set; } = string.Empty;

    [StringLength(100)]
    public string? ClubName { get; set; }

    /// <summary>
    /// Null means the thrower gets no e-mails and is never matched to an earlier registration.
    /// </summary>
    [EmailAddress]
    [StringLength(254)]
    public string? Email { get; set; }

    /// <summary>Name and surname as one line.</summary>
    [NotMapped]
    public string FullName => $"{Name} {Surname}".Trim();

    /// <summary>The nickname first when there is one, e.g. "Nick (Name Surname)".</summary>
    [NotMapped]
    public string DisplayName =>
        string.IsNullOrWhiteSpace(Nickname) ? FullName : $"{Nickname} ({FullName})";

    public ICollection<CompetitionThrower> Competitions { get; set; } = new List<CompetitionThrower>();
}

/// <summary>
/// A thrower's participation in one competition - their category, starting
/// number, payment state, camping and T-shirt, and their results.
/// </summary>
public class CompetitionThrower
{
    [Key]
    public int Id { get; set; }

    public int CompetitionId { get; set; }
    public Competition? Competition { get; set; }

    public int ThrowerId { get; set; }
    public Thrower? Thrower { get; set; }

    /// <summary>
    /// AddAsync rejects a category that does not belong to the entry's CompetitionId.
    /// </summary>
    public int CategoryId { get; set; }
    public Category? Category { get; set; }

    /// <summary>
    /// Zero on registration means AddAsync assigns the next number after the highest in the
    /// competition.
    /// </summary>
    public int StartingNumber { get; set; }

    public bool IsCampingOnSite { get; set; }
    public bool WantTShirt { get; set; }

    /// <summary>
    /// Printed in the registration e-mail only when WantTShirt is true and the competition offers
    /// T-shirts.
    /// </summary>
    [StringLength(10)]
    public string? TShirtSize { get; set; }

    /// <summary>True once the participation fee is paid.</summary>
    public bool PaymentDone { get; set; }

    /// <summary>The amount paid.</summary>
    public double? Payment { get; set; }

    /// <summary>
    /// When set, the service sends this competitor no registration, payment-reminder or general
    /// e-mails.
    /// </summary>
    public bool DoNotSendRegistrationEmail { get; set; }

    /// <summary>
    /// Included in the registration e-mail.
    /// </summary>
    public string? Note { get; set; }

    public ICollection<Results> Results { get; set; } = new List<Results>();
}

/// <summary>
/// A category of a competition. CompetitionThrower refers to it by
/// CategoryId -> Category.Id.
/// <para>
/// If the empty constructor is not called, the database requires the
/// fields to be filled in at least with empty values.
/// </para>
/// </summary>
public class Category
{
    [Key]
    public int Id { get; set; }

    [Required]
    [StringLength(50)]
    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// Ties the category to one competition; registrations may only use categories of their own
    /// competition.
    /// </summary>
    public int CompetitionId { get; set; }
    public Competition? Competition { get; set; }

    /// <summary>The participants registered in this category.</summary>
    public ICollection<CompetitionThrower> Throwers { get; set; } = new List<CompetitionThrower>();
}

/// <summary>
/// A group of discipline definitions (see <see cref="DisciplineDefinition"/>).
/// </summary>
public class DisciplineGroup
{
    [Key]
    public int Id { get; set; }

    [Required]
    [StringLength(50)]
    public string Name { get; set; } = string.Empty;

    public int SortOrder { get; set; }

    public ICollection<DisciplineDefinition> Definitions { get; set; } = new List<DisciplineDefinition>();
}

/// <summary>
/// A definition of a discipline within a <see cref="DisciplineGroup"/>.
/// </summary>
public class DisciplineDefinition
{
    [Key]
    public int Id { get; set; }

    /// <summary>
    /// The key and navigation pair that ties each definition to one group.
    /// </summary>
    public int DisciplineGroupId { get; set; }
    public DisciplineGroup? DisciplineGroup { get; set; }

    /// <summary>The definition's code.</summary>
    [StringLength(60)]
    public string Code { get; set; } = string.Empty;

    [Required]
    [StringLength(50)]
    public string Name { get; set; } = string.Empty;

    public bool HasPositionsInsteadPoints { get; set; }
    public bool HasDecimalPoints { get; set; }
    public bool IsDividedByGender { get; set; }

    public ICollection<Discipline> Disciplines { get; set; } = new List<Discipline>();
}
