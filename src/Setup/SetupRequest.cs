/*
 * Carries the setup wizard's input. Data-annotation rules require a valid email, a password of at
 * least six characters and a competition name of at least two. The language defaults to "CZ", and
 * both lists start empty rather than null.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace CompetitionManager.Setup;

/// <summary>
/// Input accepted by the setup wizard.
/// </summary>
public sealed class SetupRequest
{
    [Required, EmailAddress]
    public string Email { get; set; } = "";

    [Required, MinLength(6)]
    public string Password { get; set; } = "";

    [Required, MinLength(2)]
    public string CompetitionName { get; set; } = "";

    /// <summary>
    /// Both dates are optional, and nothing here checks that the start comes before the end.
    /// </summary>
    public DateOnly? StartDate { get; set; }
    public DateOnly? EndDate { get; set; }

    /// <summary>Local language of the competition.</summary>
    public string LocalLanguage { get; set; } = "CZ";

    /// <summary>Additional categories on top of the default set.</summary>
    public List<string> ExtraCategories { get; set; } = new();

    /// <summary>Ids of globally existing <see cref="Data.DisciplineDefinition"/> to assign.</summary>
    public List<int> DisciplineDefinitionIds { get; set; } = new();
}
