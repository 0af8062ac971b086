/*
 * Tests of categories, disciplines, the discipline catalog and the DisciplineEditModal, each on a
 * fresh TestApp. As the asserts show, SetUpAsync gives a competition named "Spring Cup" with a
 * "Standard" category and one catalog group, "Knives". Registered throwers get the surname "Test".
 */
using Bunit;
using CompetitionManager.Components.Shared;
using CompetitionManager.Data;
using Microsoft.EntityFrameworkCore;

namespace CompetitionManager.Tests;

public class CatalogTests
{
    [Fact]
    public async Task Category_is_added_edited_and_deleted_unless_throwers_are_in_it()
    {
        using var app = new TestApp();
        var (_, competition) = await app.SetUpAsync();
        var categories = app.Get<CategoryService>();

        var juniors = new Category { Name = "Juniors", CompetitionId = competition.Id };
        await categories.AddCategoryAsync(juniors);
        // AddCategoryAsync has given juniors its Id, which is how the update finds the row to
        // rename.
        juniors.Name = "U18";
        await categories.UpdateCategoryAsync(juniors);
        // Order() keeps the assert independent of the order GetAllCategoriesAsync returns.
        Assert.Equal(["Standard", "U18"], (await categories.GetAllCategoriesAsync(competition.Id)).Select(c => c.Name).Order());

        // The registered thrower lands in Standard, which is why deleting Standard returns false
        // while the empty U18 can be deleted.
        await app.RegisterAsync(competition.Id, "Anna");
        var standard = (await categories.GetAllCategoriesAsync(competition.Id)).Single(c => c.Name == "Standard");
        Assert.False(await categories.DeleteCategoryAsync(standard.Id));
        Assert.True(await categories.DeleteCategoryAsync(juniors.Id));
        Assert.Equal(["Standard"], (await categories.GetAllCategoriesAsync(competition.Id)).Select(c => c.Name));
    }

    [Fact]
    public async Task Discipline_from_the_catalog_is_added_edited_and_deleted()
    {
        using var app = new TestApp();
        var (_, competition) = await app.SetUpAsync();
        var disciplines = app.Get<DisciplineService>();

        var discipline = await app.AddDisciplineAsync(competition.Id, "Long distance");
        discipline.Name = "Long distance 7 m";
        await disciplines.UpdateDisciplineAsync(discipline);

        // Single also proves that the edit did not add a second discipline.
        var listed = Assert.Single(await disciplines.GetDisciplinesWithCatalogAsync(competition.Id));
        Assert.Equal("Long distance 7 m", listed.Name);
        Assert.Equal("Knives", listed.DisciplineDefinition!.DisciplineGroup!.Name);

        await disciplines.DeleteDisciplineAsync(discipline.Id);
        Assert.Empty(await disciplines.GetAllDisciplinesAsync(competition.Id));
    }

    [Fact]
    public async Task New_catalog_entry_saved_again_after_a_taken_name_makes_one_Other_group()
    {
        using var app = new TestApp();
        var (_, competition) = await app.SetUpAsync();
        await app.AddDisciplineAsync(competition.Id, "Axe 4 m");
        using var components = app.Components();
        var modal = components.Render<DisciplineEditModal>();
        await modal.InvokeAsync(() => modal.Instance.Open(new Discipline { CompetitionId = competition.Id }));

        // The value "0" in both selects asks for a new definition and a new group; the asserts
        // below show that the group is named "Other".
        modal.Find("#discipline-definition").Change("0");
        modal.Find("#discipline-group").Change("0");
        modal.Find("#discipline-name").Change("Axe 4 m");
        // "Axe 4 m" is already taken, so the save is refused and the modal stays open with an
        // error.
        await modal.Find("form").SubmitAsync();
        Assert.NotNull(modal.Find("[data-testid=discipline-error]"));
        modal.Find("#discipline-name").Change("Axe 5 m");
        await modal.Find("form").SubmitAsync();

        Assert.False(modal.Instance.IsOpen);
        var groups = await app.Get<DisciplineCatalogService>().GetGroupsAsync();
        Assert.Equal(["Axe 5 m"], groups.Single(g => g.Name == "Other").Definitions.Select(d => d.Name));
        // Two groups mean the refused first submit left no extra "Other" group behind.
        Assert.Equal(2, groups.Count);
    }

    [Fact]
    public async Task Catalog_refuses_duplicate_names_and_deleting_what_is_in_use()
    {
        using var app = new TestApp();
        var (_, competition) = await app.SetUpAsync();
        var catalog = app.Get<DisciplineCatalogService>();
        var used = await app.AddDisciplineAsync(competition.Id, "Axe 4 m");

        // Names are compared without case, so "knives" clashes with the existing Knives group.
        Assert.False(await catalog.SaveGroupAsync(new DisciplineGroup { Name = "knives" }));
        var spare = new DisciplineDefinition { Name = "Spare", DisciplineGroupId = (await catalog.GetGroupsAsync()).First().Id };
        // The save sets spare.Id, which the delete below uses.
        Assert.True(await catalog.SaveDefinitionAsync(spare));
        Assert.False(await catalog.SaveDefinitionAsync(new DisciplineDefinition { Name = "spare", DisciplineGroupId = spare.DisciplineGroupId }));

        Assert.False(await catalog.DeleteDefinitionAsync(used.DisciplineDefinitionId));
        Assert.True(await catalog.DeleteDefinitionAsync(spare.Id));
        // The usage count shows the refused delete left the definition and its one discipline in
        // place.
        Assert.Equal(1, (await catalog.GetUsageAsync())[used.DisciplineDefinitionId]);
    }

    [Fact]
    public async Task Statistics_give_the_record_and_each_edition()
    {
        using var app = new TestApp();
        var (_, first) = await app.SetUpAsync();
        var discipline = await app.AddDisciplineAsync(first.Id, "Knife 3 m");
        var second = new Competition { Name = "Autumn Cup", LocalLanguage = "CZ", StartDate = new DateOnly(2027, 9, 1) };
        // The second competition takes the same catalog definition, so both editions count toward
        // its statistics.
        await app.Get<CompetitionService>().AddCompetitionAsync(second, [discipline.DisciplineDefinitionId]);
        var secondDiscipline = Assert.Single(await app.Get<DisciplineService>().GetAllDisciplinesAsync(second.Id));

        var results = app.Get<ResultService>();
        var anna = await app.RegisterAsync(first.Id, "Anna");
        var bob = await app.RegisterAsync(first.Id, "Bob");
        await results.UpdateScoresAsync(anna.Id, new() { [discipline.Id] = 40 });
        await results.UpdateScoresAsync(bob.Id, new() { [discipline.Id] = 55 });
        var carl = await app.RegisterAsync(second.Id, "Carl");
        await results.UpdateScoresAsync(carl.Id, new() { [secondDiscipline.Id] = 50 });

        var statistics = await app.Get<DisciplineCatalogService>().GetStatisticsAsync(discipline.DisciplineDefinitionId);

        Assert.Equal(["Autumn Cup", "Spring Cup"], statistics.Editions.Select(e => e.CompetitionName));
        // These counts match the two throwers registered in Spring Cup and the one in Autumn Cup.
        Assert.Equal([1, 2], statistics.Editions.Select(e => e.ThrowerCount));
        // Bob's 55 beats Carl's 50 from the other edition, so the record is taken across all
        // editions.
        Assert.Equal(("Bob Test", 55d), (statistics.BestResults[0].ThrowerName, statistics.BestResults[0].Points));
        Assert.Equal(3, statistics.ThrowerCount);
    }
}
