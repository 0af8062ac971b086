/*
 * Renders a language drop-down with six fixed cultures and a visually hidden label. Picking a
 * different entry sends a full page load to /culture/set, passing the chosen code and the current
 * page as an escaped returnUrl. The selected value starts from the thread's current UI culture and
 * changes only in the change handler.
 */
using Microsoft.Extensions.Localization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System.Globalization;
using Microsoft.JSInterop;

namespace CompetitionManager.Components.Shared;

public class LanguageSelector : ComponentBase
{
    [Inject] private NavigationManager NavigationManager { get; set; } = default!;
    [Inject] private IStringLocalizer<SharedResource> L { get; set; } = default!;

    private readonly IReadOnlyList<CultureOption> supportedCultures =
    [
        new("en", "English"),
        new("cs", "Čeština"),
        new("sk", "Slovenčina"),
        new("ru", "Русский"),
        new("fr", "Français"),
        new("it", "Italiano")
    ];

    /// <summary>
    /// Captured once, when the component instance is created, as the two-letter code of the current
    /// UI culture, for example "cs"; it is compared with the option codes.
    /// </summary>
    private string currentCulture = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "bt-lang");
        builder.OpenComponent<Icon>(2);
        builder.AddComponentParameter(3, "Name", "globe");
        builder.CloseComponent();
        builder.AddMarkupContent(4, "\r\n    ");
        builder.OpenElement(5, "label");
        builder.AddAttribute(6, "for", "bt-language");
        builder.AddAttribute(7, "class", "visually-hidden");
        builder.AddContent(8, L["Language"].Value);
        builder.CloseElement();
        builder.AddMarkupContent(9, "\r\n    ");
        builder.OpenElement(10, "select");
        builder.AddAttribute(11, "id", "bt-language");
        builder.AddAttribute(12, "class", "form-select language-selector");
        // One-way value only, with no two-way binding, so currentCulture changes just in
        // OnLanguageChanged.
        builder.AddAttribute(13, "value", currentCulture);
        builder.AddAttribute(14, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnLanguageChanged));
        foreach (var option in supportedCultures)
        {
            builder.OpenElement(15, "option");
            builder.AddAttribute(16, "value", option.Code);
            builder.AddContent(17, option.DisplayName);
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
    }

    private void OnLanguageChanged(ChangeEventArgs args)
    {
        var culture = args.Value?.ToString();
        // An empty value, or reselecting the active language, ends here without navigating.
        if (string.IsNullOrWhiteSpace(culture) || culture == currentCulture)
        {
            return;
        }

        currentCulture = culture;
        // ToBaseRelativePath returns the path without a leading slash, e.g. "competitions/5?x=1",
        // which becomes "/competitions/5?x=1" and is then escaped to
        // "%2Fcompetitions%2F5%3Fx%3D1".
        var relativeUrl = NavigationManager.ToBaseRelativePath(NavigationManager.Uri);
        if (!relativeUrl.StartsWith('/'))
        {
            relativeUrl = "/" + relativeUrl;
        }

        var returnUrl = Uri.EscapeDataString(relativeUrl);
        // forceLoad makes this a real browser request to the server instead of client-side routing
        // within the app.
        NavigationManager.NavigateTo($"/culture/set?culture={culture}&returnUrl={returnUrl}", forceLoad: true);
    }

    private record CultureOption(string Code, string DisplayName);
}
