/*
 * Defines the Entity Framework Core context that stores the Identity account tables for
 * ApplicationUser next to the competition data sets. OnModelCreating lets the Identity base
 * configure its own tables first, then adds unique and lookup indexes, composite keys and foreign
 * keys with explicit delete rules. Deleting a competition cascades to its entries and each entry's
 * results, while entries, discipline definitions and groups point at throwers, categories,
 * definitions and groups with NoAction, so those rows are not removed along with them.
 */
using Microsoft.AspNetCore.Identity.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore;
namespace CompetitionManager.Data;

public class CompetitionDbContext : IdentityDbContext<ApplicationUser>
{
    public CompetitionDbContext(DbContextOptions<CompetitionDbContext> options) : base(options) { }

    public DbSet<Competition> Competitions { get; set; }
    public DbSet<ManagerAssignment> ManagerAssignments { get; set; }
    public DbSet<Thrower> Throwers { get; set; }
    public DbSet<CompetitionThrower> CompetitionThrowers { get; set; }
    public DbSet<Category> Categories { get; set; }
    public DbSet<Discipline> Disciplines { get; set; }
    public DbSet<DisciplineGroup> DisciplineGroups { get; set; }
    public DbSet<DisciplineDefinition> DisciplineDefinitions { get; set; }
    public DbSet<Results> Results { get; set; }
    public DbSet<Translation> Translations { get; set; }

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        // Must run first so the Identity user, role and claim tables get their keys before the
        // custom configuration below.
        base.OnModelCreating(modelBuilder);

        modelBuilder.Entity<Thrower>(thrower =>
        {
            // Unique, so saving a second thrower with an existing Code fails.
            thrower.HasIndex(t => t.Code).IsUnique();
            thrower.HasIndex(t => new { t.Surname, t.Name }); // For smooth search results
            thrower.HasIndex(t => t.Email); // For speed when searching by email
            
            // The enum is saved as its member name, capped at 10 characters, so renaming a member
            // leaves stored rows unreadable.
            thrower.Property(t => t.Gender)
                .HasConversion<string>() // Stores the enum name
                .HasMaxLength(10);
        });

        modelBuilder.Entity<CompetitionThrower>(entry =>
        {
            // A thrower can be entered at most once per competition.
            entry.HasIndex(e => new { e.CompetitionId, e.ThrowerId }).IsUnique();

            entry.HasOne(e => e.Competition)
                .WithMany(c => c.Throwers)
                .HasForeignKey(e => e.CompetitionId)
                .OnDelete(DeleteBehavior.Cascade);

            entry.HasOne(e => e.Thrower)
                .WithMany(t => t.Competitions)
                .HasForeignKey(e => e.ThrowerId)
                .OnDelete(DeleteBehavior.NoAction);

            entry.HasOne(e => e.Category)
                .WithMany(c => c.Throwers)
                .HasForeignKey(e => e.CategoryId)
                .OnDelete(DeleteBehavior.NoAction);
        });

        modelBuilder.Entity<Results>(result =>
        {
            // The composite key allows one result row per entry and discipline; a second result
            // for the same pair is a key conflict.
            result.HasKey(r => new { r.CompetitionThrowerId, r.DisciplineId });

            result.HasOne(r => r.CompetitionThrower)
                .WithMany(e => e.Results)
                .HasForeignKey(r => r.CompetitionThrowerId)
                .OnDelete(DeleteBehavior.Cascade);

            // Discipline has no results navigation, so WithMany takes no argument; deleting a
            // discipline also deletes its results.
            result.HasOne(r => r.Discipline)
                .WithMany()
                .HasForeignKey(r => r.DisciplineId)
                .OnDelete(DeleteBehavior.Cascade);
        });

        modelBuilder.Entity<Category>()
            .HasOne<Competition>(c => c.Competition)
            .WithMany(c => c.Categories)
            .HasForeignKey(c => c.CompetitionId);

        modelBuilder.Entity<Discipline>()
            .HasOne<Competition>(d => d.Competition)
            .WithMany(c => c.Disciplines)
            .HasForeignKey(d => d.CompetitionId);

        modelBuilder.Entity<Discipline>()
            .HasOne(d => d.DisciplineDefinition)
            .WithMany(d => d.Disciplines)
            .HasForeignKey(d => d.DisciplineDefinitionId)
            .OnDelete(DeleteBehavior.NoAction);

        modelBuilder.Entity<DisciplineDefinition>(definition =>
        {
            definition.HasIndex(d => d.Code).IsUnique();
            definition.HasIndex(d => d.Name).IsUnique();

            definition.HasOne(d => d.DisciplineGroup)
                .WithMany(g => g.Definitions)
                .HasForeignKey(d => d.DisciplineGroupId)
                .OnDelete(DeleteBehavior.NoAction);
        });

        modelBuilder.Entity<DisciplineGroup>()
            .HasIndex(g => g.Name)
            .IsUnique();

        modelBuilder.Entity<ManagerAssignment>(assignment =>
        {
            // One assignment per manager and competition.
            assignment.HasKey(a => new { a.CompetitionId, a.ManagerId });

            assignment.HasOne(a => a.Competition)
                .WithMany(c => c.ManagerAssignments)
                .HasForeignKey(a => a.CompetitionId);

            assignment.HasOne(a => a.Manager)
                .WithMany(m => m.ManagerAssignments)
                .HasForeignKey(a => a.ManagerId);
                // The key's index leads with CompetitionId, so this reversed index serves lookups
                // of all competitions for one manager.
                assignment.HasIndex(a => new {  a.ManagerId, a.CompetitionId });
        });

        // Each language holds a given key at most once.
        modelBuilder.Entity<Translation>()
            .HasIndex(t => new { t.LocalLanguage, t.Key })
            .IsUnique();
    }
}
