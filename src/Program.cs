/*
 * Starts the web app, or, with "export-starter" as the first argument, only writes the offline
 * starter package and exits. In the offline edition the configuration is extended first, and the
 * process stops at once when a running instance is opened instead. Services are registered next:
 * Blazor server components, Identity on cookies, SQLite through a context factory with a scoped
 * context beside it, localization, the singleton setup and notifier state, and scoped data
 * services. After the build, the database is prepared and the request pipeline is set up. Until
 * setup is completed, every request not exempted by SetupGuard is redirected to "/setup".
 */
using System.Globalization;
using CompetitionManager.Components;
using CompetitionManager.Components.Account;
using CompetitionManager.Data;
using CompetitionManager.Notifications;
using CompetitionManager.Offline;
using CompetitionManager.Services;
using CompetitionManager.Setup;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Localization;
using Microsoft.EntityFrameworkCore;

// "export-starter <file> [settings]" writes the starter package of the offline edition and ends.
if (args.Length >= 2 && args[0] == "export-starter")
{
    // args[2..] passes everything after the file path as settings; with exactly two arguments it
    // is an empty array, and the return stops the program before any host is built.
    await StarterPackage.ExportFromCommandLineAsync(args[1], args[2..]);
    return;
}

var builder = WebApplication.CreateBuilder(args);

var offline = OfflineEdition.Detect();
if (offline)
{
    // This runs before the connection string is read further down, so whatever it adds to the
    // configuration is already seen there.
    OfflineEdition.AddConfiguration(builder.Configuration, args);
    // A true result ends the process here, before any service is registered or any server is
    // started.
    if (await OfflineEdition.OpenRunningInstanceAsync(builder.Configuration))
    {
        return;
    }
}

builder.Services.AddRazorComponents()
    .AddInteractiveServerComponents();

builder.Services.AddCascadingAuthenticationState();
builder.Services.AddScoped<IdentityRedirectManager>();

builder.Services.AddAuthentication(options =>
    {
        options.DefaultScheme = IdentityConstants.ApplicationScheme;
        options.DefaultSignInScheme = IdentityConstants.ExternalScheme;
    })
    .AddIdentityCookies();
builder.Services.AddAuthorization();

// A missing connection string stops startup with an exception rather than failing on the first
// query.
var connectionString = builder.Configuration.GetConnectionString("CompetitionDatabase")
    ?? throw new InvalidOperationException("Connection string 'CompetitionDatabase' not found.");
// The services take this factory and open a short-lived context for each call.
builder.Services.AddDbContextFactory<CompetitionDbContext>(options => options.UseSqlite(connectionString));
// Identity and the setup work on one context per request; the services open their own from the factory.
builder.Services.AddScoped(sp => sp.GetRequiredService<IDbContextFactory<CompetitionDbContext>>().CreateDbContext());

// Sign-in does not wait for a confirmed account.
builder.Services.AddIdentityCore<ApplicationUser>(options => options.SignIn.RequireConfirmedAccount = false)
    .AddRoles<IdentityRole>()
    .AddEntityFrameworkStores<CompetitionDbContext>()
    .AddSignInManager()
    .AddDefaultTokenProviders();

builder.Services.AddLocalization();

// SetupState is one instance for the whole app, and the setup middleware asks it on every request.
builder.Services.AddSingleton<SetupState>();
// A single notifier is shared by every scope, so a change announced by one user's scoped
// ResultService reaches the pages of all users.
builder.Services.AddSingleton<CompetitionNotifier>();
builder.Services.AddScoped<SetupService>();
builder.Services.AddScoped<CompetitionStateService>();
builder.Services.AddScoped<UserIdStateService>();
builder.Services.AddScoped<CompetitionService>();
builder.Services.AddScoped<CategoryService>();
builder.Services.AddScoped<DisciplineService>();
builder.Services.AddScoped<DisciplineCatalogService>();
builder.Services.AddScoped<ResultService>();
builder.Services.AddScoped<ThrowerService>();
builder.Services.AddScoped<CompetitionThrowerService>();
builder.Services.AddScoped<TranslationService>();

var app = builder.Build();

if (offline)
{
    // The offline edition prepares its own database; otherwise migrations run only when
    // Database:MigrateOnStartup is true, and a missing setting reads as false.
    await OfflineEdition.PrepareDatabaseAsync(app.Services, app.Configuration, app.Logger);
}
else if (app.Configuration.GetValue<bool>("Database:MigrateOnStartup"))
{
    await using var db = await app.Services.GetRequiredService<IDbContextFactory<CompetitionDbContext>>().CreateDbContextAsync();
    // DataSource is the file path from the connection string; GetFullPath resolves a relative path
    // against the current directory.
    var file = new Microsoft.Data.Sqlite.SqliteConnectionStringBuilder(connectionString).DataSource;
    if (Path.GetDirectoryName(Path.GetFullPath(file)) is { } folder)
    {
        Directory.CreateDirectory(folder);
    }
    // The folder is created first because SQLite creates a missing database file but not missing
    // folders.
    await db.Database.MigrateAsync();
}

if (!app.Environment.IsDevelopment())
{
    app.UseExceptionHandler("/Error", createScopeForErrors: true);
}
// Error status codes without a body are re-run through "/not-found" in a fresh scope.
app.UseStatusCodePagesWithReExecute("/not-found", createScopeForStatusCodePages: true);

// The first culture is the default, and the same list decides which cultures "/culture/set"
// accepts.
string[] cultures = ["en", "cs", "sk", "ru", "fr", "it"];
app.UseRequestLocalization(new RequestLocalizationOptions()
    .SetDefaultCulture(cultures[0])
    .AddSupportedCultures(cultures)
    .AddSupportedUICultures(cultures));

// Until the first account exists every page leads to the setup.
app.Use(async (context, next) =>
{
    // This runs before antiforgery, static files and endpoints, so any path SetupGuard does not
    // exempt is redirected, static files included.
    if (!SetupGuard.IsExempt(context.Request.Path)
        && !await context.RequestServices.GetRequiredService<SetupState>().IsCompletedAsync())
    {
        context.Response.Redirect("/setup");
        return;
    }
    await next();
});

app.UseAntiforgery();

app.MapStaticAssets();
app.UseStaticFiles();

// It sits behind the setup redirect, so it answers only once setup is completed or when SetupGuard
// exempts its path.
app.MapGet("/api/health", () => "CompetitionManager");

// An unsupported culture sets no cookie but still redirects. A valid one is kept for a year, and
// IsEssential lets the cookie be written even where cookie consent is required.
app.MapGet("/culture/set", (string culture, string? returnUrl, HttpContext context) =>
{
    if (cultures.Contains(culture))
    {
        context.Response.Cookies.Append(
            CookieRequestCultureProvider.DefaultCookieName,
            CookieRequestCultureProvider.MakeCookieValue(new RequestCulture(culture)),
            new CookieOptions { Expires = DateTimeOffset.UtcNow.AddYears(1), IsEssential = true });
    }
    // LanguageSelector hands the page back relative to the base, without the leading slash.
    return TypedResults.LocalRedirect("/" + (returnUrl ?? "").TrimStart('/'));
});

app.MapPost("/Account/Logout", async (SignInManager<ApplicationUser> signInManager, [Microsoft.AspNetCore.Mvc.FromForm] string? returnUrl) =>
{
    await signInManager.SignOutAsync();
    // LocalRedirect accepts only local URLs; trimming the slashes before adding one turns
    // "//example.com" into "/example.com", which stays on this site.
    return TypedResults.LocalRedirect("/" + (returnUrl ?? "").TrimStart('/'));
});

app.MapRazorComponents<App>()
    .AddInteractiveServerRenderMode();

if (offline)
{
    // This is registered after the build and before Run, which blocks until the app shuts down.
    OfflineEdition.OpenBrowserWhenStarted(app);
}

app.Run();

public partial class Program { }
