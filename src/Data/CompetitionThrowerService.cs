/*
 * Registers, edits and removes competitors' entries in a competition, and sends them plain-text
 * e-mails. Each public method opens its own short-lived database context from the factory, so no
 * context is shared between calls. Registration runs in one transaction: it checks the category,
 * resolves or creates the thrower, rejects a second entry for the same thrower, assigns a starting
 * number and saves. Only after the commit does it notify the realtime hub and send the
 * registration e-mail. Every e-mail text is built in the language chosen by LanguageFor and goes
 * out through SendEmail, which reads the SMTP settings from configuration on each call.
 */
using CompetitionManager.Notifications;
using CompetitionManager.Services;
using System.Net;
using System.Net.Mail;
using Microsoft.EntityFrameworkCore;

namespace CompetitionManager.Data;

/// <summary>
/// Competitors (<see cref="CompetitionThrower"/>) of a competition - every
/// change reports to the realtime hub.
/// </summary>
public class CompetitionThrowerService
{
    private readonly IDbContextFactory<CompetitionDbContext> _dbFactory;
    private readonly CompetitionNotifier _notifier;
    private readonly IConfiguration _configuration;
    private readonly TranslationService _translationService;
    private readonly ILogger<CompetitionThrowerService> _logger;

    public CompetitionThrowerService(
        IDbContextFactory<CompetitionDbContext> dbFactory,
        CompetitionNotifier notifier,
        IConfiguration configuration,
        TranslationService translationService,
        ILogger<CompetitionThrowerService> logger)
    {
        _dbFactory = dbFactory;
        _notifier = notifier;
        _configuration = configuration;
        _translationService = translationService;
        _logger = logger;
    }

    /// <summary>
    /// Enabled defaults to true when the key is absent, so e-mail is on whenever a non-blank
    /// SmtpSettings:Host is configured; SendEmail checks this first and only logs when it is false.
    /// </summary>
    public bool EmailEnabled =>
        _configuration.GetValue("SmtpSettings:Enabled", true) &&
        !string.IsNullOrWhiteSpace(_configuration["SmtpSettings:Host"]);

    /// <summary>Competitors with their throwers, categories and competition, ordered by starting number.</summary>
    public async Task<List<CompetitionThrower>> GetAllAsync(int competitionId)
    {
        // Entries come back untracked from a context disposed on return, so the Thrower, Category
        // and Competition a caller needs must be included here.
        await using var db = await _dbFactory.CreateDbContextAsync();
        return await db.CompetitionThrowers
            .AsNoTracking()
            .Include(e => e.Thrower)
            .Include(e => e.Category)
            .Include(e => e.Competition)
            .Where(e => e.CompetitionId == competitionId)
            .OrderBy(e => e.StartingNumber)
            .ToListAsync();
    }

    /// <summary>How many participants are registered in the competition.</summary>
    public async Task<int> GetCountAsync(int competitionId)
    {
        await using var db = await _dbFactory.CreateDbContextAsync();
        return await db.CompetitionThrowers.CountAsync(e => e.CompetitionId == competitionId);
    }

    /// <summary>
    /// Unlike GetAllAsync, Competition is not included, so the returned entry's Competition is
    /// null; SendGeneralEmail looks it up by CompetitionId in that case.
    /// </summary>
    public async Task<CompetitionThrower?> GetByIdAsync(int id)
    {
        await using var db = await _dbFactory.CreateDbContextAsync();
        return await db.CompetitionThrowers
            .AsNoTracking()
            .Include(e => e.Thrower)
            .Include(e => e.Category)
            .FirstOrDefaultAsync(e => e.Id == id);
    }

    /// <summary>
    /// Registers a thrower - a new one or an existing one. When
    /// <paramref name="matchByEmail"/> is set, a brand-new thrower whose
    /// e-mail and name match a thrower already known is the same person -
    /// the existing one is used instead.
    /// </summary>
    public async Task AddAsync(CompetitionThrower entry, bool matchByEmail = false)
    {
        // Set inside the condition below, and only when matching runs and finds an earlier
        // thrower.
        Thrower? known = null;
        await using (var db = await _dbFactory.CreateDbContextAsync())
        await using (var transaction = await db.Database.BeginTransactionAsync())
        {
            // The category must belong to the same competition; throwing here leaves the
            // transaction uncommitted, so nothing from this call is stored.
            var categoryExists = await db.Categories
                .AnyAsync(c => c.Id == entry.CategoryId && c.CompetitionId == entry.CompetitionId);
            if (!categoryExists)
                throw new InvalidOperationException("The competition has no such category.");

            var thrower = entry.Thrower
                ?? throw new InvalidOperationException("The thrower is missing.");

            // There are three cases. A new thrower (Id 0) with matching on, and a match found, is
            // replaced by the known thrower, and the newly typed details are not saved. A new
            // thrower otherwise is added. A thrower with an Id is marked Modified, so edits to
            // their details are saved together with the entry. FindKnownAsync runs only when both
            // of the first conditions hold.
            if (thrower.Id == 0 && matchByEmail &&
                (known = await FindKnownAsync(db, thrower)) != null)
            {
                thrower = known;
            }
            else if (thrower.Id == 0)
            {
                await ThrowerService.AddWithCodeAsync(db, thrower);
            }
            else
            {
                db.Entry(thrower).State = EntityState.Modified;
            }

            // A thrower may hold one entry per competition; for a reused thrower this catches an
            // earlier registration under the same e-mail and name.
            var alreadyIn = await db.CompetitionThrowers.AnyAsync(e =>
                e.CompetitionId == entry.CompetitionId && e.ThrowerId == thrower.Id);
            if (alreadyIn)
                throw new InvalidOperationException(
                    $"{thrower.FullName} ({thrower.Code}) is already registered in this competition.");

            // Zero means "assign one": the next number after the highest in the competition. For
            // example, with existing numbers 1, 2 and 5 the new entry gets 6, and gaps are not
            // refilled. The nullable cast makes MaxAsync return null for a competition with no
            // entries, giving 0 + 1 = 1. A non-zero number is kept as given.
            if (entry.StartingNumber == 0)
            {
                var max = await db.CompetitionThrowers
                    .Where(e => e.CompetitionId == entry.CompetitionId)
                    .MaxAsync(e => (int?)e.StartingNumber) ?? 0;
                entry.StartingNumber = max + 1;
            }

            // Both the key and the navigation are pointed at the resolved thrower, so the entry
            // links to the reused or newly added one rather than to the thrower passed in.
            entry.ThrowerId = thrower.Id;
            entry.Thrower = thrower;
            db.Entry(entry).State = EntityState.Added;
            // Save and commit happen inside the using block; any exception before CommitAsync
            // disposes the transaction uncommitted.
            await db.SaveChangesAsync();
            await transaction.CommitAsync();
        }
        // The notification and the e-mail come after the context is disposed, so listeners see
        // committed data.
        await _notifier.NotifyCompetitionChangedAsync();

        // SendEmail rethrows SMTP errors, so a send failure reaches the caller even though the
        // entry is already stored.
        await SendRegistrationEmail(entry);
    }

    /// <summary>
    /// Finds a thrower known from earlier competitions - same e-mail and the
    /// same name key (<see cref="SearchText.NameKey"/>).
    /// </summary>
    private static async Task<Thrower?> FindKnownAsync(CompetitionDbContext db, Thrower registration)
    {
        // Without an e-mail nothing can match, and AddAsync falls through to creating a new
        // thrower.
        if (string.IsNullOrWhiteSpace(registration.Email))
            return null;

        // Addresses compare case-insensitively: the input is trimmed and lowered, and the stored
        // value is lowered in the query.
        var email = registration.Email.Trim().ToLowerInvariant();
        var key = SearchText.NameKey(registration.Name, registration.Surname);
        // All throwers sharing the e-mail are loaded first, and the name key is then compared in
        // memory. This way two people using one address are told apart by name. The first one
        // matching both is returned.
        var sameEmail = await db.Throwers
            .Where(t => t.Email != null && t.Email.ToLower() == email)
            .ToListAsync();
        return sameEmail.FirstOrDefault(t =>
            SearchText.NameKey(t.Name, t.Surname) == key);
    }

    /// <summary>
    /// A fresh object carrying only the scalar columns is attached as Modified, so only this
    /// entry's row is updated, never the Thrower, Category or Competition. Every listed column is
    /// overwritten, so the caller must pass the complete current values, not just the changed ones.
    /// </summary>
    public async Task UpdateAsync(CompetitionThrower entry)
    {
        await using (var db = await _dbFactory.CreateDbContextAsync())
        {
            db.Entry(new CompetitionThrower
            {
                Id = entry.Id,
                CompetitionId = entry.CompetitionId,
                ThrowerId = entry.ThrowerId,
                CategoryId = entry.CategoryId,
                StartingNumber = entry.StartingNumber,
                IsCampingOnSite = entry.IsCampingOnSite,
                WantTShirt = entry.WantTShirt,
                TShirtSize = entry.TShirtSize,
                PaymentDone = entry.PaymentDone,
                Payment = entry.Payment,
                DoNotSendRegistrationEmail = entry.DoNotSendRegistrationEmail,
                Note = entry.Note
            }).State = EntityState.Modified;
            await db.SaveChangesAsync();
        }
        await _notifier.NotifyCompetitionChangedAsync();
    }

    /// <summary>
    /// An unknown id does nothing and sends no notification.
    /// </summary>
    public async Task DeleteAsync(int id)
    {
        await using (var db = await _dbFactory.CreateDbContextAsync())
        {
            var entry = await db.CompetitionThrowers.FindAsync(id);
            if (entry != null)
            {
                db.CompetitionThrowers.Remove(entry);
                await db.SaveChangesAsync();
                await _notifier.NotifyCompetitionChangedAsync();
            }
        }
    }
    /// <summary>Re-sends the registration e-mail to the competitor.</summary>
    public Task ResendEmailAsync(CompetitionThrower entry) => SendRegistrationEmail(entry);

    /// <summary>
    /// Needs entry.Thrower loaded, since it is dereferenced before anything else; nothing is sent
    /// when the competition no longer exists.
    /// </summary>
    public async Task SendUnpaidEmail(CompetitionThrower entry)
    {
        if (entry.Thrower.Email == null || entry.DoNotSendRegistrationEmail)
            return;

        await using (var db = await _dbFactory.CreateDbContextAsync())
        {
            var competition = await db.Competitions.FindAsync(entry.CompetitionId);
            if (competition != null)
            {
                // Both counts include this entry itself. For example, 40 registered with 12 paid
                // yields "Currently, 12 out of 40 participants have paid."
                var throwerCount = await db.CompetitionThrowers
                    .CountAsync(e => e.CompetitionId == competition.Id);
                var paidCount = await db.CompetitionThrowers
                    .CountAsync(e => e.CompetitionId == competition.Id && e.PaymentDone);

                string lang = LanguageFor(entry.Thrower, competition);
                var emailBuilder = new System.Text.StringBuilder();

                // Each English sentence is the lookup key for GetValueAsync, which returns its
                // text in the chosen language.
                emailBuilder.AppendLine(await _translationService.GetValueAsync("Hello,", lang));
                emailBuilder.AppendLine();
                emailBuilder.AppendLine(await _translationService.GetValueAsync("This email is automatically generated because you have registered for the competition and have not yet paid.", lang));
                    
                // The competition's MaxCompetitorCount fills {0} in the translated sentence.
                emailBuilder.AppendLine(string.Format(await _translationService.GetValueAsync("The limit for the number of participants has been set to {0}. Registration is final only after payment.", lang), competition.MaxCompetitorCount));
                emailBuilder.AppendLine();
                emailBuilder.AppendLine(string.Format(await _translationService.GetValueAsync("Currently, {0} out of {1} participants have paid.", lang), paidCount, throwerCount));
                emailBuilder.AppendLine();
                emailBuilder.AppendLine(await _translationService.GetValueAsync("Please pay as soon as possible, otherwise someone else will be faster than you and you will not be able to participate in the competition.", lang));
                emailBuilder.AppendLine();
                emailBuilder.AppendLine(await _translationService.GetValueAsync("Thank you.", lang));
                emailBuilder.AppendLine();
                emailBuilder.AppendLine(string.Format(await _translationService.GetValueAsync("Team {0}", lang), competition.Name));
                var email = emailBuilder.ToString();

                var subject = await _translationService.GetValueAsync("Important - Payment for competition", lang);
                // The send is synchronous and blocks this async method until the SMTP call
                // finishes.
                SendEmail(entry.Thrower.Email, subject, email);
            }
        }
    }

    /// <summary>E-mails the competitor the chosen translation of a general message.</summary>
    public void SendGeneralEmail(CompetitionThrower entry, string localMessage, string englishMessage)
    {
        // Synchronous throughout: it uses the entry's loaded Competition and, if that is null,
        // finds it by CompetitionId in a new context.
        if (entry.Thrower.Email == null || entry.DoNotSendRegistrationEmail)
            return;

        var competition = entry.Competition;
        if (competition == null)
        {
            using var db = _dbFactory.CreateDbContext();
            competition = db.Competitions.Find(entry.CompetitionId);
        }
        // An unknown competition counts as not local, so the English message and subject are sent.
        // The two subjects are fixed strings, not translation lookups.
        var isLocal = competition != null && LanguageFor(entry.Thrower, competition) == competition.LocalLanguage;
        SendEmail(entry.Thrower.Email,
            isLocal ? "Obecná zpráva" : "General Announcement",
            isLocal ? localMessage : englishMessage);
    }

    /// <summary>The local language when the thrower's nationality matches it, otherwise English.</summary>
    private static string LanguageFor(Thrower thrower, Competition competition)
    {
        // The thrower's Nationality is compared with the competition's LocalLanguage, ignoring
        // case. For example, nationality "xx" against LocalLanguage "XX" picks the local language.
        // With an empty LocalLanguage every thrower gets "EN".
        if (string.IsNullOrEmpty(competition.LocalLanguage)
            || !string.Equals(thrower.Nationality, competition.LocalLanguage,
                StringComparison.OrdinalIgnoreCase))
        {
            return "EN";
        }
        return competition.LocalLanguage;
    }

    /// <summary>
    /// Used by AddAsync and ResendEmailAsync. The competition is reloaded from the database rather
    /// than taken from the entry, and nothing is sent when it is missing.
    /// </summary>
    private async Task SendRegistrationEmail(CompetitionThrower entry)
    {
        if (entry.Thrower.Email == null || entry.DoNotSendRegistrationEmail)
            return;

        await using var db = await _dbFactory.CreateDbContextAsync();
        var competition = await db.Competitions.FindAsync(entry.CompetitionId);
        if (competition != null)
        {
            // Only the category's name is projected; a missing category leaves it null, which
            // prints as an empty value.
            var categoryName = await db.Categories
                .Where(c => c.Id == entry.CategoryId)
                .Select(c => c.Name).FirstOrDefaultAsync();

            var thrower = entry.Thrower;
            var lang = LanguageFor(thrower, competition);
            // The competition name fills {0}, and each following line has the form "Label: value".
            // Booleans print as True or False.
            var email = string.Format(await _translationService.GetValueAsync("You have been successfully registered to competition:", lang), competition.Name)
                        + "\n";
            email += $"{await _translationService.GetValueAsync("Name", lang)}: {thrower.Name}\n";
            email += $"{await _translationService.GetValueAsync("Surname", lang)}: {thrower.Surname}\n";
            email += $"{await _translationService.GetValueAsync("Nickname", lang)}: {thrower.Nickname}\n";
            email += $"{await _translationService.GetValueAsync("Nationality", lang)}: {thrower.Nationality}\n";
            email += $"{await _translationService.GetValueAsync("Club name", lang)}: {thrower.ClubName}\n";
            email += $"{await _translationService.GetValueAsync("Email", lang)}: {thrower.Email}\n";
            email += $"{await _translationService.GetValueAsync("Note", lang)}: {entry.Note}\n";
            email += $"{await _translationService.GetValueAsync("Category", lang)}: {categoryName}\n";

            // Camping and T-shirt lines appear only when the competition offers them, and the size
            // only when a T-shirt is wanted.
            if (competition.CampingOnSiteAvailable)
                email += $"{await _translationService.GetValueAsync("Camping on site", lang)}: {entry.IsCampingOnSite}\n";

            if (competition.TShirtAvailable)
            {
                email += $"{await _translationService.GetValueAsync("Want T-Shirt", lang)}: {entry.WantTShirt}\n";
                if (entry.WantTShirt)
                    email += $"{await _translationService.GetValueAsync("T-Shirt Size", lang)}: {entry.TShirtSize}\n";
            }

            email += "\n";
            // The footer follows the same language choice: the local footer when LanguageFor
            // picked LocalLanguage, otherwise the default footer.
            email += lang == competition.LocalLanguage
                ? competition.EmailTemplateFooterLocal
                : competition.EmailTemplateFooter;

            var subject = await _translationService.GetValueAsync("Registration for competition", lang);
            SendEmail(thrower.Email, subject, email);
        }
    }

    /// <summary>
    /// SMTP settings are re-read on every call. Missing Host or sender only logs a warning and
    /// returns, but any failure while building or sending is logged and rethrown.
    /// </summary>
    public void SendEmail(string toEmail, string subject, string body)
    {
        if (!EmailEnabled)
        {
            _logger.LogInformation(
                "E-mail to {Recipient} not sent: e-mails are disabled (SmtpSettings:Enabled / SmtpSettings:Host).", toEmail);
            return;
        }

        try
        {
            var smtpSettings = _configuration.GetSection("SmtpSettings");

            if (!smtpSettings.Exists())
            {
                _logger.LogWarning("SMTP settings are missing in the configuration.");
                return;
            }

            var host = smtpSettings["Host"];

            if (string.IsNullOrWhiteSpace(host))
            {
                _logger.LogWarning("SMTP Host is missing or empty in the configuration.");
                return;
            }

            // Port defaults to 25; a non-numeric Port makes int.Parse throw into the catch below.
            // TimeoutSeconds defaults to 15, converted to 15000 milliseconds for SmtpClient.
            using var smtpClient = new SmtpClient(host)
            {
                Port = int.Parse(smtpSettings["Port"] ?? "25"),
                Timeout = (int)TimeSpan.FromSeconds(
                    smtpSettings.GetValue("TimeoutSeconds", 15)).TotalMilliseconds
            };

            // SSL is turned on only for a value that parses as true; a missing or unparsable value
            // leaves the client's default.
            if (bool.TryParse(smtpSettings["EnableSsl"], out var enableSsl) && enableSsl)
            {
                smtpClient.EnableSsl = true;
            }

            var username = smtpSettings["Username"];
            var password = smtpSettings["Password"];

            // Credentials are set only when both username and password are present.
            if (!string.IsNullOrEmpty(username) && !string.IsNullOrEmpty(password))
            {
                var credentials = new NetworkCredential(username, password);
                smtpClient.Credentials = credentials;
            }

            // The sender falls back to the username when FromEmail is not configured.
            var fromEmail = smtpSettings["FromEmail"] ?? username;

            if (string.IsNullOrEmpty(fromEmail))
            {
                _logger.LogWarning("FromEmail is missing or empty in the configuration.");
                return;
            }

            using var mailMessage = new MailMessage
            {
                From = new MailAddress(fromEmail),
                Subject = subject,
                Body = body,
                IsBodyHtml = false
            };

            mailMessage.To.Add(toEmail);

            smtpClient.Send(mailMessage);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Sending e-mail to {Recipient} failed.", toEmail);
            throw;
        }
    }
}
