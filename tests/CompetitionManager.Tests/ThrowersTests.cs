/*
 * Tests registering throwers in a competition, their lasting records, translations, and two shared
 * components, on a fresh TestApp per test. One test points the program's mail settings at
 * SmtpReceiver, a minimal SMTP server on a loopback port that records each conversation. It then
 * checks the delivered registration messages. The component tests render the thrower edit modal
 * and the confirmation dialog through bUnit and drive them as a user would. The last tests read a
 * thrower's history and best results, and look up translations per language.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using Bunit;
using CompetitionManager.Components.Shared;
using CompetitionManager.Data;
using CompetitionManager.Services;

namespace CompetitionManager.Tests;

public class ThrowersTests
{
    [Fact]
    public async Task Thrower_is_registered_edited_and_removed_from_the_competition_but_stays_known()
    {
        using var app = new TestApp();
        var (_, competition) = await app.SetUpAsync();
        var entries = app.Get<CompetitionThrowerService>();
        var anna = await app.RegisterAsync(competition.Id, "Anna");
        var bob = await app.RegisterAsync(competition.Id, "Bob");
        // Registration gives starting numbers 1 and 2. They are sorted because list order is not
        // what is being checked.
        Assert.Equal([1, 2], (await entries.GetAllAsync(competition.Id)).Select(e => e.StartingNumber).Order());

        anna.Note = "Left-handed";
        anna.PaymentDone = true;
        await entries.UpdateAsync(anna);
        var edited = await entries.GetByIdAsync(anna.Id);
        Assert.Equal(("Left-handed", true), (edited!.Note, edited.PaymentDone));

        await entries.DeleteAsync(bob.Id);
        // Deleting Bob's entry removes him from the competition only.
        Assert.Equal(["Anna Test"], (await entries.GetAllAsync(competition.Id)).Select(e => e.Thrower.FullName));
        // Both thrower records remain and are found by the shared surname.
        Assert.Equal(2, (await app.Get<ThrowerService>().SearchAsync("Test")).Count);
    }

    [Fact]
    public async Task Returning_thrower_is_matched_by_email_and_name_and_cannot_register_twice()
    {
        using var app = new TestApp();
        var (_, competition) = await app.SetUpAsync();
        var entries = app.Get<CompetitionThrowerService>();
        var anna = await app.RegisterAsync(competition.Id, "Anna", email: "anna@example.com");

        // The same person as Anna, with name and surname in other letter case and the email in
        // other case with a trailing space.
        var twice = new CompetitionThrower { CompetitionId = competition.Id, CategoryId = anna.CategoryId, Thrower = new Thrower { Name = "anna", Surname = "TEST", Email = "Anna@Example.com " } };
        // With email matching, the existing thrower is found, and registering that thrower a
        // second time is refused.
        var error = await Assert.ThrowsAsync<InvalidOperationException>(() => entries.AddAsync(twice, matchByEmail: true));
        Assert.Contains("already registered", error.Message);
        await Assert.ThrowsAsync<InvalidOperationException>(() => entries.AddAsync(
            new CompetitionThrower { CompetitionId = competition.Id, CategoryId = -1, Thrower = new Thrower { Name = "Eve" } }));
        Assert.Single(await entries.GetAllAsync(competition.Id));
    }

    [Fact]
    public async Task Registration_email_reaches_the_smtp_server_in_the_throwers_translated_language()
    {
        using var smtp = new SmtpReceiver();
        // The mail settings point the program at the local receiver, whose port the system chose.
        using var app = new TestApp(new()
        {
            ["SmtpSettings:Enabled"] = "true",
            ["SmtpSettings:Host"] = "127.0.0.1",
            ["SmtpSettings:Port"] = smtp.Port.ToString(),
        });
        var (_, competition) = await app.SetUpAsync();
        await app.Get<TranslationService>().AddOrUpdateTranslationAsync(
            new Translation { Key = "Registration for competition", LocalLanguage = "CZ", Value = "Registrace do soutěže" });
        await app.Get<TranslationService>().AddOrUpdateTranslationAsync(
            new Translation { Key = "Name", LocalLanguage = "cz", Value = "Jmeno" });

        // Registering sends the email, so Jana's message is the first one recorded and John's the
        // second.
        await app.RegisterAsync(competition.Id, "Jana", "CZ", email: "jana@example.com");
        await app.RegisterAsync(competition.Id, "John", "GB", email: "john@example.com");

        var czech = smtp.Messages[0];
        Assert.Contains("RCPT TO:<jana@example.com>", czech);
        // The Czech subject has non-ASCII letters, so it is sent as a UTF-8 base64 encoded word.
        Assert.Contains("=?utf-8?B?" + Convert.ToBase64String(Encoding.UTF8.GetBytes("Registrace do soutěže")), czech);
        // The body must carry the translated "Name" label ahead of the thrower's name.
        Assert.Contains("=0AJmeno: Ja", czech);
        // The GB thrower has no translations for his language, so he gets the English subject.
        Assert.Contains("Subject: Registration for competition", smtp.Messages[1]);
    }

    [Fact]
    public async Task Edit_of_an_entry_removed_meanwhile_keeps_the_form_open_with_the_error()
    {
        using var app = new TestApp();
        var (_, competition) = await app.SetUpAsync();
        var entries = app.Get<CompetitionThrowerService>();
        var anna = await app.RegisterAsync(competition.Id, "Anna");
        using var components = app.Components();
        var submitted = false;
        var modal = components.Render<ThrowerEditModal>(p => p.Add(m => m.OnFormSubmit, () => submitted = true));
        // Open runs on the renderer's dispatcher, as an event handler in the page would.
        await modal.InvokeAsync(async () => await modal.Instance.Open((await entries.GetByIdAsync(anna.Id))!));

        // The entry is deleted after the form has loaded it, so saving it must fail.
        await entries.DeleteAsync(anna.Id);
        await modal.Find("form").SubmitAsync();

        Assert.False(submitted);
        Assert.True(modal.Instance.IsOpen);
        // The failure is shown inside the modal instead of being passed on to the caller.
        Assert.Contains("The operation failed", modal.Find(".alert-danger").TextContent);
    }

    [Fact]
    public async Task Confirmation_answers_a_follow_up_question_and_one_that_was_replaced()
    {
        using var app = new TestApp();
        using var components = app.Components();
        var dialog = components.Render<ConfirmationDialog>();

        // As the throwers list sends an e-mail: the question, then at once the notice.
        var sending = dialog.InvokeAsync(async () =>
            await dialog.Instance.ShowAsync("Confirmation", "Send the e-mail?", "Yes", "Cancel")
            && await dialog.Instance.ShowAsync("Information", "E-mail sent."));
        // The first click answers the question yes, which starts the second dialog at once.
        dialog.Find("[data-testid=confirm-ok]").Click();
        // The notice replaces the question only after the first answer is handled, so the
        // assertion is retried.
        dialog.WaitForAssertion(() => Assert.Equal("E-mail sent.", dialog.Find("[data-testid=confirm-message]").TextContent));
        dialog.Find("[data-testid=confirm-ok]").Click();
        // The chained task finishes only once the notice has been dismissed as well.
        Assert.True(await sending.WaitAsync(TimeSpan.FromSeconds(5)));

        // A second question, e.g. after a double click, answers the first one no.
        var replaced = dialog.InvokeAsync(() => dialog.Instance.ShowAsync("Confirmation", "Delete?", "Yes", "Cancel"));
        var asked = dialog.InvokeAsync(() => dialog.Instance.ShowAsync("Confirmation", "Delete?", "Yes", "Cancel"));
        // Opening the second question answered the first one with false, while the second still
        // waits for its own answer.
        Assert.False(await replaced.WaitAsync(TimeSpan.FromSeconds(5)));
        dialog.Find("[data-testid=confirm-ok]").Click();
        Assert.True(await asked.WaitAsync(TimeSpan.FromSeconds(5)));
    }

    [Fact]
    public async Task Thrower_database_lists_the_person_with_history_and_bests()
    {
        using var app = new TestApp();
        var (_, competition) = await app.SetUpAsync();
        var knife = await app.AddDisciplineAsync(competition.Id, "Knife 3 m");
        var results = app.Get<ResultService>();
        var anna = await app.RegisterAsync(competition.Id, "Anna");
        var bob = await app.RegisterAsync(competition.Id, "Bob");
        // Anna's 48 is below Bob's 51, so she is second of two overall.
        await results.UpdateScoresAsync(anna.Id, new() { [knife.Id] = 48 });
        await results.UpdateScoresAsync(bob.Id, new() { [knife.Id] = 51 });
        var throwers = app.Get<ThrowerService>();

        var found = Assert.Single(await throwers.SearchAsync("anna"));
        var history = Assert.Single(await throwers.GetHistoryAsync(found.Thrower.Id));
        var best = Assert.Single(await app.Get<DisciplineCatalogService>().GetThrowerBestsAsync(found.Thrower.Id));

        // One competition appears in the history: place 2 of 2 throwers, with one result.
        Assert.Equal(("Spring Cup", 2, 2, 1), (history.CompetitionName, history.OverallPosition, history.ThrowerCount, history.ResultCount));
        // Her single start gives a best of 48 under the catalog definition behind the knife
        // discipline.
        Assert.Equal(("Knife 3 m", 48d, 1, "Spring Cup"), (best.DefinitionName, best.Best, best.Starts, best.CompetitionName));
        // A thrower with competition history is not deleted, and the call reports false.
        Assert.False(await throwers.DeleteAsync(found.Thrower.Id));
    }

    [Fact]
    public async Task Translation_is_added_changed_and_read_back_by_language()
    {
        using var app = new TestApp();
        var translations = app.Get<TranslationService>();

        // With no translation stored, the key itself is returned.
        Assert.Equal("Thank you.", await translations.GetValueAsync("Thank you.", "SK"));
        await translations.AddOrUpdateTranslationAsync(new Translation { Key = "Thank you.", LocalLanguage = "SK", Value = "Ďakujem." });
        await translations.AddOrUpdateTranslationAsync(new Translation { Key = "Thank you.", LocalLanguage = "fr", Value = "Merci." });

        // The language code is matched regardless of letter case.
        Assert.Equal("Ďakujem.", await translations.GetValueAsync("Thank you.", "sk"));
        Assert.Equal(["Ďakujem."], (await translations.GetTranslationsByLanguageAsync("SK")).Select(t => t.Value));
        // Each language lists only its own translations.
        Assert.Equal(["Merci."], (await translations.GetTranslationsByLanguageAsync("fr")).Select(t => t.Value));
    }

    /// <summary>A local SMTP server that accepts every message and keeps its envelope and data.</summary>
    private sealed class SmtpReceiver : IDisposable
    {
        /// <summary>
        /// Port 0 lets the system pick a free port, which Port reads once the listener has started.
        /// </summary>
        private readonly TcpListener listener = new(IPAddress.Loopback, 0);
        private readonly CancellationTokenSource stop = new();

        public SmtpReceiver()
        {
            listener.Start();
            // The accept loop runs in the background for the receiver's lifetime, and nothing
            // awaits it.
            _ = Task.Run(AcceptAsync);
        }

        public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

        public List<string> Messages { get; } = [];

        /// <summary>
        /// Serves one connection at a time. It greets with 220, records every command line, answers
        /// DATA with 354 and reads up to the lone dot, then stores the whole transcript so far as
        /// one message. The 250 written after the DATA branch acknowledges the end of the data. Any
        /// other line gets 250, while QUIT gets 221 and ends the connection.
        /// </summary>
        private async Task AcceptAsync()
        {
            while (!stop.IsCancellationRequested)
            {
                using var client = await listener.AcceptTcpClientAsync(stop.Token);
                using var stream = client.GetStream();
                using var reader = new StreamReader(stream, Encoding.ASCII);
                using var writer = new StreamWriter(stream, Encoding.ASCII) { AutoFlush = true, NewLine = "\r\n" };
                var message = new StringBuilder();
                await writer.WriteLineAsync("220 localhost");
                while (await reader.ReadLineAsync() is { } line)
                {
                    message.AppendLine(line);
                    if (line == "DATA")
                    {
                        await writer.WriteLineAsync("354 go on");
                        while (await reader.ReadLineAsync() is { } data && data != ".")
                            message.AppendLine(data);
                        // The list is filled on the background task while tests read it, so
                        // additions are made under a lock.
                        lock (Messages) Messages.Add(message.ToString());
                    }
                    await writer.WriteLineAsync(line.StartsWith("QUIT") ? "221 bye" : "250 ok");
                    if (line.StartsWith("QUIT")) break;
                }
            }
        }

        public void Dispose()
        {
            // Cancelling ends the wait for the next connection, and stopping the listener closes
            // the port.
            stop.Cancel();
            listener.Stop();
        }
    }
}
