/*
 * Tests the result service's board and medal table using scores entered for throwers registered
 * through TestApp. Each test sets up a competition, adds disciplines, registers throwers and
 * writes scores and bullseyes. It then reads the board per discipline, per gender group or in
 * totals. The cases cover shared places and their award points, the penalty for a missing result,
 * bullseye tie breaks, and disciplines ranked by position. They also cover counting medals by
 * nation, the change notification, and deleting all results.
 */
using CompetitionManager.Data;
using CompetitionManager.Notifications;

namespace CompetitionManager.Tests;

public class ResultsTests
{
    [Fact]
    public async Task Board_gives_places_ties_and_award_points_in_order()
    {
        using var app = new TestApp();
        var (_, competition) = await app.SetUpAsync();
        var knife = await app.AddDisciplineAsync(competition.Id, "Knife 3 m");
        var results = app.Get<ResultService>();
        var anna = await app.RegisterAsync(competition.Id, "Anna");
        var bob = await app.RegisterAsync(competition.Id, "Bob");
        var carl = await app.RegisterAsync(competition.Id, "Carl");
        // Dan gets no score, to show how a missing result is placed.
        var dan = await app.RegisterAsync(competition.Id, "Dan");
        await results.UpdateScoresAsync(anna.Id, new() { [knife.Id] = 40 });
        await results.UpdateScoresAsync(bob.Id, new() { [knife.Id] = 55 });
        await results.UpdateScoresAsync(carl.Id, new() { [knife.Id] = 55 });

        var board = await results.GetResultBoardAsync(competition.Id);

        var rows = board.Discipline(knife.Id);
        Assert.Equal(["Bob Test", "Carl Test", "Anna Test", "Dan Test"], rows.Select(r => r.ThrowerName));
        // Bob and Carl share 55 and both take place 1. Anna follows at place 3 because two
        // throwers are ahead of her, and Dan, with no result, gets position 0.
        Assert.Equal([1, 1, 3, 0], rows.Select(r => r.Position));
        // Only the shared first place is marked as a tie for a medal.
        Assert.Equal([true, true, false, false], rows.Select(r => r.IsTieForMedal));
        // The tied first places earn 3 each, third place earns 1, and the missing result gets a
        // penalty of -10.
        Assert.Equal([3d, 3d, 1d, -10d], rows.Select(r => r.PointsAward));
        Assert.Equal(["rank-tie", "rank-tie", "rank-3", "rank-missing"], rows.Select(r => r.RankClass));
        Assert.Equal([3d, 3d, 1d], board.AllTotals.Select(r => r.Points));
        // Dan's penalty is not in the totals: only the three throwers with a score get a total
        // row.
        Assert.DoesNotContain(board.AllTotals, r => r.CompetitionThrowerId == dan.Id);
    }

    [Fact]
    public async Task Ranking_splits_equal_points_by_bullseyes_and_ranks_positions_low_first()
    {
        using var app = new TestApp();
        var (_, competition) = await app.SetUpAsync();
        var knife = await app.AddDisciplineAsync(competition.Id, "Knife 3 m");
        var duel = await app.AddDisciplineAsync(competition.Id, "Duel", positions: true);
        var results = app.Get<ResultService>();
        var anna = await app.RegisterAsync(competition.Id, "Anna");
        var bob = await app.RegisterAsync(competition.Id, "Bob");
        await results.UpdateScoresAsync(anna.Id, new() { [knife.Id] = 50, [duel.Id] = 2 });
        await results.UpdateScoresAsync(bob.Id, new() { [knife.Id] = 50, [duel.Id] = 1 });
        // Only Anna's bullseyes are set, 3 in the knife discipline, to split the equal 50 points.
        await results.UpdateBullseyesAsync(anna.Id, [new BullseyeEditEntry { DisciplineId = knife.Id, BullseyeCount = 3 }]);

        var board = await results.GetResultBoardAsync(competition.Id);

        Assert.Equal(["Anna Test", "Bob Test"], board.Discipline(knife.Id).Select(r => r.ThrowerName));
        // The bullseyes give distinct places 1 and 2, not a shared first place.
        Assert.Equal([1, 2], board.Discipline(knife.Id).Select(r => r.Position));
        // In the position discipline the lower value ranks first, so Bob with 1 is ahead of Anna
        // with 2.
        Assert.Equal(["Bob Test", "Anna Test"], board.Discipline(duel.Id).Select(r => r.ThrowerName));
        // Writing bullseyes leaves the stored knife score at 50.
        Assert.Equal(50, (await results.GetScoresAsync(anna.Id))[knife.Id]);
    }

    [Fact]
    public async Task Gender_divided_discipline_ranks_each_gender_apart_with_the_setup_penalty()
    {
        using var app = new TestApp();
        var (_, competition) = await app.SetUpAsync();
        var axe = await app.AddDisciplineAsync(competition.Id, "Axe", byGender: true);
        var results = app.Get<ResultService>();
        var anna = await app.RegisterAsync(competition.Id, "Anna", gender: Gender.Female);
        var bob = await app.RegisterAsync(competition.Id, "Bob");
        // Carl, a man by the default gender, gets no score, so the men's group holds one scored
        // result and one missing result.
        await app.RegisterAsync(competition.Id, "Carl");
        await results.UpdateScoresAsync(anna.Id, new() { [axe.Id] = 10 });
        await results.UpdateScoresAsync(bob.Id, new() { [axe.Id] = 30 });

        var board = await results.GetResultBoardAsync(competition.Id);

        var men = board.GenderGroups.Single(g => g.Gender == Gender.Male);
        var women = board.GenderGroups.Single(g => g.Gender == Gender.Female);
        Assert.Equal([(1, 1d)], board.For(axe.Id, women).Select(r => (r.Position, r.PointsAward!.Value)));
        // Anna, alone among the women, and Bob, first among the men, each take place 1 with 1
        // point. Carl gets position 0 with the -10 penalty inside his own gender group.
        Assert.Equal([(1, 1d), (0, -10d)], board.For(axe.Id, men).Select(r => (r.Position, r.PointsAward!.Value)));
    }

    [Fact]
    public async Task Medal_table_counts_per_nation()
    {
        using var app = new TestApp();
        var (_, competition) = await app.SetUpAsync();
        var knife = await app.AddDisciplineAsync(competition.Id, "Knife");
        var axe = await app.AddDisciplineAsync(competition.Id, "Axe");
        var results = app.Get<ResultService>();
        var anna = await app.RegisterAsync(competition.Id, "Anna", "CZ");
        var bob = await app.RegisterAsync(competition.Id, "Bob", "SK");
        var carl = await app.RegisterAsync(competition.Id, "Carl", "CZ");
        var dan = await app.RegisterAsync(competition.Id, "Dan", "FR");
        await results.UpdateScoresAsync(anna.Id, new() { [knife.Id] = 90, [axe.Id] = 10 });
        await results.UpdateScoresAsync(bob.Id, new() { [knife.Id] = 80, [axe.Id] = 30 });
        await results.UpdateScoresAsync(carl.Id, new() { [knife.Id] = 70, [axe.Id] = 20 });
        // Knife ranks Anna, Bob, Carl, Dan and axe ranks Bob, Carl, Anna, Dan. So CZ holds one
        // gold, one silver and two bronze, and SK one gold and one silver.
        await results.UpdateScoresAsync(dan.Id, new() { [knife.Id] = 60, [axe.Id] = 5 });

        var medals = await results.GetMedalsByNationAsync(competition.Id);

        // FR, Dan's nation, has no medal and no row. CZ comes before SK; the two have equal gold
        // and silver counts and differ in bronze.
        Assert.Equal([("CZ", 1, 1, 2), ("SK", 1, 1, 0)], medals.Select(m => (m.Nationality, m.Gold, m.Silver, m.Bronze)));
    }

    [Fact]
    public async Task Score_change_tells_open_pages_and_deleting_results_empties_the_board()
    {
        using var app = new TestApp();
        var (_, competition) = await app.SetUpAsync();
        var knife = await app.AddDisciplineAsync(competition.Id, "Knife");
        var anna = await app.RegisterAsync(competition.Id, "Anna");
        // Each notification releases the semaphore once, so each wait below consumes one of them.
        var changed = new SemaphoreSlim(0);
        app.Get<CompetitionNotifier>().CompetitionChanged += () => { changed.Release(); return Task.CompletedTask; };
        var results = app.Get<ResultService>();

        await results.UpdateScoresAsync(anna.Id, new() { [knife.Id] = 42 });
        // The notification may arrive on another thread after the call returns, so the test waits
        // up to five seconds for it.
        Assert.True(await changed.WaitAsync(TimeSpan.FromSeconds(5)));

        await results.DeleteResultsAsync(competition.Id);
        Assert.True(await changed.WaitAsync(TimeSpan.FromSeconds(5)));
        var board = await results.GetResultBoardAsync(competition.Id);
        // After the results are deleted, the board still lists the thrower in the discipline, but
        // with no points.
        Assert.All(board.Discipline(knife.Id), r => Assert.Null(r.Points));
        Assert.Empty(await results.GetScoresAsync(anna.Id));
    }
}
