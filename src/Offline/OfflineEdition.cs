/*
 * Lets the program run from its own folder, with a settings file there marking this mode.
 * AddConfiguration layers that file into configuration. OpenRunningInstanceAsync probes the
 * configured port; a true result tells the caller not to start, after it has either opened the
 * browser on a copy that is already running or reported that another program holds the port.
 * PrepareDatabaseAsync creates or migrates the SQLite database, copying an existing file before an
 * upgrade and seeding a new one from the starter package. LocalUrl gives the probe and both
 * browser calls an address a browser can open.
 */
using CompetitionManager.Data;
using Microsoft.AspNetCore.Builder;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System.Diagnostics;

namespace CompetitionManager.Offline;

/// <summary>
/// The portable edition: one Windows/Linux/macOS program folder, no installation.
/// </summary>
public static class OfflineEdition
{
    /// <summary>
    /// The settings file whose presence in the program folder marks the offline edition.
    /// </summary>
    public const string SettingsFile = "appsettings.Offline.json";

    /// <summary>True when the settings file sits in the program folder.</summary>
    public static bool Detect() => File.Exists(Path.Combine(AppContext.BaseDirectory, SettingsFile));

    /// <summary>
    /// The offline file is added as required, so configuration loading throws when it is missing.
    /// Environment variables and the command line are added after it so that they still override
    /// it.
    /// </summary>
    public static void AddConfiguration(ConfigurationManager configuration, string[] args)
    {
        // Last wins: built-in defaults, then the offline settings, then environment variables, then command line.
        configuration.AddJsonFile(Path.Combine(AppContext.BaseDirectory, SettingsFile), optional: false, reloadOnChange: false);
        configuration.AddEnvironmentVariables();
        configuration.AddCommandLine(args);
    }

    /// <summary>
    /// The configured address, with the wildcard hosts replaced by localhost, because
    /// "http://*" is a binding address and not something a browser can open.
    /// </summary>
    public static Uri? LocalUrl(IConfiguration configuration)
    {
        // With nothing configured, the default address is used as it is.
        var urls = configuration["urls"] ?? "http://localhost:5000";
        var url = urls.Split(';', StringSplitOptions.RemoveEmptyEntries).FirstOrDefault();
        if (url is null)
        {
            return null;
        }

        foreach (var wildcard in new[] { "://*", "://+", "://0.0.0.0", "://[::]" })
        {
            url = url.Replace(wildcard, "://localhost", StringComparison.Ordinal);
        }

        // A malformed address gives null, which turns off both the port probe and browser opening.
        return Uri.TryCreate(url, UriKind.Absolute, out var uri) ? uri : null;
    }

    /// <summary>
    /// The port is taken and it is already CompetitionManager: open the browser on the
    /// running instance and ask the caller to stop. True means do not start at all.
    /// </summary>
    public static async Task<bool> OpenRunningInstanceAsync(IConfiguration configuration)
    {
        // When browser opening is off or there is no usable address, the port is never probed and
        // startup goes on.
        if (!configuration.GetValue<bool>("App:OpenBrowser") || LocalUrl(configuration) is not { } url)
        {
            return false;
        }

        try
        {
            using var client = new System.Net.Sockets.TcpClient();
            // If the connection fails or does not succeed within 700 ms, the port counts as free
            // and the caller starts normally.
            using var timeout = new CancellationTokenSource(TimeSpan.FromMilliseconds(700));
            await client.ConnectAsync(url.Host, url.Port, timeout.Token);
        }
        catch (Exception)
        {
            return false;
        }

        try
        {
            // Without this the Czech text arrives as question marks.
            Console.OutputEncoding = System.Text.Encoding.UTF8;
        }
        catch (Exception)
        {
            // Redirected output has no encoding to set.
        }

        if (await IsCompetitionManagerAsync(url))
        {
            Console.WriteLine();
            Console.WriteLine($"  Competition Manager už běží na {url} (v jiném okně). Otevírám prohlížeč.");
            Console.WriteLine($"  Competition Manager already runs at {url} (in another window). Opening the browser.");
            Console.WriteLine();
            OpenBrowser(url);
            // Holds this process and its console message for eight seconds before telling the
            // caller to stop.
            await Task.Delay(TimeSpan.FromSeconds(8));
            return true;
        }

        Console.WriteLine();
        Console.WriteLine($"  Port {url.Port} používá jiný program, Competition Manager se nemůže spustit.");
        Console.WriteLine($"  Port {url.Port} is used by another program, Competition Manager cannot start.");
        Console.WriteLine();
        Console.WriteLine("  Stiskněte Enter / Press Enter.");
        // Exit code 1 marks the port conflict, and the Enter prompt is skipped when input is
        // redirected, so an unattended run does not wait.
        Environment.ExitCode = 1;
        if (!Console.IsInputRedirected)
        {
            Console.ReadLine();
        }

        return true;
    }

    private static async Task<bool> IsCompetitionManagerAsync(Uri url)
    {
        try
        {
            using var http = new HttpClient { Timeout = TimeSpan.FromSeconds(3) };
            // Only a success response whose body is exactly "CompetitionManager" counts. Any other
            // body, an error status or no answer within three seconds means a foreign program.
            return await http.GetStringAsync(new Uri(url, "/api/health")) == "CompetitionManager";
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Opens the browser once the web server is listening, so that the people standing
    /// at the field see the page rather than "could not connect".
    /// </summary>
    public static void OpenBrowserWhenStarted(WebApplication app)
    {
        if (!app.Configuration.GetValue<bool>("App:OpenBrowser") || LocalUrl(app.Configuration) is not { } url)
        {
            return;
        }

        // The callback runs when the host reports it has started, so the browser is not opened
        // before the server listens.
        app.Lifetime.ApplicationStarted.Register(() =>
        {
            Console.WriteLine();
            Console.WriteLine($"  Competition Manager runs at {url}");
            Console.WriteLine("  Close this window to stop it.");
            Console.WriteLine();
            OpenBrowser(url);
        });
    }

    /// <summary>
    /// Windows opens the address through the shell's default handler. macOS uses "open" and every
    /// other system uses "xdg-open".
    /// </summary>
    public static void OpenBrowser(Uri url)
    {
        try
        {
            if (OperatingSystem.IsWindows())
            {
                Process.Start(new ProcessStartInfo(url.ToString()) { UseShellExecute = true });
            }
            else if (OperatingSystem.IsMacOS())
            {
                Process.Start("open", url.ToString());
            }
            else
            {
                Process.Start("xdg-open", url.ToString());
            }
        }
        catch (Exception)
        {
            // The console already prints the address.
        }
    }

    /// <summary>
    /// Creates the database on the first run and upgrades it on every later one. A file
    /// left behind a failed creation would make every later run fail, so a database
    /// with no applied migrations is treated as new.
    /// </summary>
    public static async Task PrepareDatabaseAsync(IServiceProvider services, IConfiguration configuration, ILogger logger)
    {
        // With migration switched off there is no creation, upgrade, backup or starter import.
        if (!configuration.GetValue<bool>("Database:MigrateOnStartup"))
        {
            return;
        }

        await using var db = await services.GetRequiredService<IDbContextFactory<CompetitionDbContext>>().CreateDbContextAsync();

        // A relative data source is made absolute against the current directory, and that full
        // path is used for the backup and the log.
        var file = Path.GetFullPath(new SqliteConnectionStringBuilder(db.Database.GetConnectionString()!).DataSource);
        // The folder is created first so that SQLite can create the file in it.
        Directory.CreateDirectory(Path.GetDirectoryName(file)!);

        // This is decided before migrating, because both the backup and the starter import depend
        // on it.
        var isNew = !File.Exists(file) || !(await db.Database.GetAppliedMigrationsAsync()).Any();
        var pending = (await db.Database.GetPendingMigrationsAsync()).ToList();

        // An up-to-date database returns here, so it gets no backup and no starter import.
        if (pending.Count == 0)
        {
            return;
        }

        if (!isNew)
        {
            // Back up before the alteration.
            var folder = configuration["Backup:Directory"] is { Length: > 0 } name
                ? Path.GetFullPath(name)
                : Path.GetDirectoryName(file)!;
            Directory.CreateDirectory(folder);
            // The name carries local time to the minute and always ends in ".db", so two upgrades
            // in the same minute overwrite the same copy.
            var copy = Path.Combine(folder, $"{Path.GetFileNameWithoutExtension(file)}_before-upgrade_{DateTime.Now:yyyyMMddHHmm}.db");

            // Releases pooled connections held on the file before it is copied.
            SqliteConnection.ClearAllPools();
            File.Copy(file, copy, overwrite: true);
            logger.LogInformation("Database copied to {Copy} before the upgrade.", copy);
        }

        await db.Database.MigrateAsync();
        logger.LogInformation("Database {File} {Action} ({Count} migrations).", file, isNew ? "created" : "upgraded", pending.Count);

        // The package path is resolved against the program folder. It is imported only into a new
        // database and only when the file exists.
        var package = Path.Combine(AppContext.BaseDirectory, configuration["Offline:StarterPackage"] ?? "starter.json");
        if (isNew && File.Exists(package))
        {
            var (groups, definitions, throwers) = await StarterPackage.ImportAsync(db, await File.ReadAllTextAsync(package));
            logger.LogInformation("Starter package: {Groups} discipline groups, {Definitions} disciplines, {Throwers} throwers.", groups, definitions, throwers);
        }
    }
}
