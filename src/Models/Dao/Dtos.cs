/*
 * Plain copies of the catalog and thrower entities, without navigations, as the starter package
 * writes them to JSON, and the mappings between them and the entities.
 */
using CompetitionManager.Data;

namespace CompetitionManager.Models.Dao;

/// <summary>
/// Definitions are not nested here; each DisciplineDefinitionDto points to its group through
/// DisciplineGroupId, which matches this Id.
/// </summary>
public class DisciplineGroupDto
{
    public int Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public int SortOrder { get; set; }
}

/// <summary>
/// The group is referred to only by its id, so this definition can be placed only next to the
/// DisciplineGroupDto whose Id equals DisciplineGroupId.
/// </summary>
public class DisciplineDefinitionDto
{
    public int Id { get; set; }
    public int DisciplineGroupId { get; set; }
    public string Code { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public bool HasPositionsInsteadPoints { get; set; }
    public bool HasDecimalPoints { get; set; }
    public bool IsDividedByGender { get; set; }
}

/// <summary>
/// Gender stays nullable, so a thrower without one keeps null, which ResultLabels shows as "Gender
/// not given". Nickname, ClubName and Email may be null, while the other texts default to empty.
/// </summary>
public class ThrowerDto
{
    public int Id { get; set; }
    public string Code { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public Gender? Gender { get; set; }
    public string Surname { get; set; } = string.Empty;
    public string? Nickname { get; set; }
    public string Nationality { get; set; } = string.Empty;
    public string? ClubName { get; set; }
    public string? Email { get; set; }
}

/// <summary>
/// Each mapping builds a new object and copies the fields one by one, so a property added to an
/// entity and its DTO has to be added to both directions here.
/// </summary>
public static class DataModelMappings
{
    public static DisciplineGroupDto ToDto(DisciplineGroup group) => new()
    {
        Id = group.Id,
        Name = group.Name,
        SortOrder = group.SortOrder
    };

    public static DisciplineDefinitionDto ToDto(DisciplineDefinition definition) => new()
    {
        Id = definition.Id,
        DisciplineGroupId = definition.DisciplineGroupId,
        Code = definition.Code,
        Name = definition.Name,
        HasPositionsInsteadPoints = definition.HasPositionsInsteadPoints,
        HasDecimalPoints = definition.HasDecimalPoints,
        IsDividedByGender = definition.IsDividedByGender
    };

    public static ThrowerDto ToDto(Thrower thrower) => new()
    {
        Id = thrower.Id,
        Code = thrower.Code,
        Name = thrower.Name,
        Gender = thrower.Gender,
        Surname = thrower.Surname,
        Nickname = thrower.Nickname,
        Nationality = thrower.Nationality,
        ClubName = thrower.ClubName,
        Email = thrower.Email
    };

    /// <summary>
    /// The DTO's Id is copied onto the entity, so the entity keeps the id it had when it was
    /// written, and no navigation is set.
    /// </summary>
    public static DisciplineDefinition ToEntity(DisciplineDefinitionDto dto) => new()
    {
        Id = dto.Id,
        DisciplineGroupId = dto.DisciplineGroupId,
        Code = dto.Code,
        Name = dto.Name,
        HasPositionsInsteadPoints = dto.HasPositionsInsteadPoints,
        HasDecimalPoints = dto.HasDecimalPoints,
        IsDividedByGender = dto.IsDividedByGender
    };

    public static Thrower ToEntity(ThrowerDto dto) => new()
    {
        Id = dto.Id,
        Code = dto.Code,
        Name = dto.Name,
        Gender = dto.Gender,
        Surname = dto.Surname,
        Nickname = dto.Nickname,
        Nationality = dto.Nationality,
        ClubName = dto.ClubName,
        Email = dto.Email
    };
}
