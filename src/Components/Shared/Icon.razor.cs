/*
 * Renders one inline SVG icon whose drawing is chosen by Name from a fixed table of path markup in
 * GetPath, with unknown names falling back to a plain circle. The icon is either decorative or
 * labelled: with no Title it is hidden from assistive technology, and with a Title it is exposed
 * as an image named by that text. The other shared components here, such as the language picker,
 * the dialog close button and the login panel, build their icons through it.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace CompetitionManager.Components.Shared;

/// <summary>
/// Single place where SVG paths are defined. Renders an inline 24x24 stroke icon.
/// </summary>
public class Icon : ComponentBase
{
    /// <summary>Icon key, e.g. "knife", "axe", "trophy", "target", "login", "logout".</summary>
    [Parameter, EditorRequired] public string Name { get; set; } = "";

    /// <summary>
    /// Extra CSS classes, appended after the fixed "bt-icon" class; when null, the concatenation
    /// still yields "bt-icon " with a trailing space.
    /// </summary>
    [Parameter] public string? Class { get; set; }

    /// <summary>Optional accessible label for icons that carry meaning on their own.</summary>
    [Parameter] public string? Title { get; set; }

    /// <summary>
    /// The tree is built by hand with fixed sequence numbers, one per source position, so Blazor's
    /// diff can match frames between renders.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // No width or height is set here, so the rendered size comes from CSS or browser defaults,
        // while the viewBox maps the 24-unit coordinates used by every path in GetPath.
        builder.OpenElement(0, "svg");
        builder.AddAttribute(1, "class", "bt-icon " + Class);
        builder.AddAttribute(2, "viewBox", "0 0 24 24");
        // Blazor omits an attribute whose value is null, so exactly one of aria-hidden and role is
        // emitted. With no Title the icon gets aria-hidden="true"; with a Title it gets
        // role="img".
        builder.AddAttribute(3, "aria-hidden", Title == null ? "true" : null);
        builder.AddAttribute(4, "role", Title == null ? null : "img");
        // Keeps the SVG from becoming a separate keyboard focus stop in browsers that would
        // otherwise make it focusable.
        builder.AddAttribute(5, "focusable", "false");
        // A title element as the SVG's first child supplies the accessible name that role="img"
        // relies on. The branch keeps sequence numbers 6 and 7 whether or not it runs, so toggling
        // Title does not shift the path content at 8.
        if (Title != null)
        {
            builder.OpenElement(6, "title");
            builder.AddContent(7, Title);
            builder.CloseElement();
        }

        // MarkupString inserts the string as raw markup instead of escaped text. Name only selects
        // one of the literal strings in GetPath and is never copied into the output; an empty or
        // unknown name gives the fallback circle.
        builder.AddContent(8, new MarkupString(GetPath(Name)));
        builder.CloseElement();
    }

    /// <summary>Path markup for an icon name. Unknown names fall back to a neutral circle.</summary>
    private static string GetPath(string name) => name switch
    {
        "knife" => "<path d='M3 21l8-8'/><path d='M11 13l9-9-1.5 6.5L13 15z'/><path d='M7 15l2 2'/>",
        "axe" => "<path d='M6 21L15 8'/><path d='M12 5c3-2 7-1 9 2-2 1-4 2-5 4l-4-3z'/>",
        "target" => "<circle cx='12' cy='12' r='9'/><circle cx='12' cy='12' r='5'/><circle cx='12' cy='12' r='1'/>",
        "trophy" => "<path d='M7 4h10v5a5 5 0 0 1-10 0z'/><path d='M7 6H4v2a3 3 0 0 0 3 3'/><path d='M17 6h3v2a3 3 0 0 1-3 3'/><path d='M12 14v3'/><path d='M8 21h8l-1-4H9z'/>",
        "book" => "<path d='M3 5h6a3 3 0 0 1 3 3v12a2 2 0 0 0-2-2H3z'/><path d='M21 5h-6a3 3 0 0 0-3 3v12a2 2 0 0 1 2-2h7z'/>",
        "users" => "<circle cx='9' cy='8' r='3.5'/><path d='M3 20v-1a5 5 0 0 1 5-5h2a5 5 0 0 1 5 5v1'/><path d='M15.5 4.6a3.5 3.5 0 0 1 0 6.8'/><path d='M18 14a5 5 0 0 1 3 4.6V20'/>",
        "map-pin" => "<path d='M12 21s-7-6.2-7-11a7 7 0 0 1 14 0c0 4.8-7 11-7 11z'/><circle cx='12' cy='10' r='2.5'/>",
        "calendar" => "<path d='M3 5h18v16H3z'/><path d='M3 10h18'/><path d='M8 3v4'/><path d='M16 3v4'/>",
        "timer" => "<circle cx='12' cy='13' r='8'/><path d='M12 9v4l2 2'/><path d='M9 2h6'/>",
        "rules" => "<path d='M5 3h10l4 4v14H5z'/><path d='M9 10h6'/><path d='M9 14h6'/><path d='M9 18h4'/>",
        "shield" => "<path d='M12 3l8 3v6c0 4.5-3.4 8-8 9-4.6-1-8-4.5-8-9V6z'/><path d='M8.5 12l2.5 2.5 4.5-5'/>",
        "distance" => "<path d='M3 7v10'/><path d='M21 7v10'/><path d='M3 12h18'/><path d='M7 9l-3 3 3 3'/><path d='M17 9l3 3-3 3'/>",
        "results" => "<path d='M4 20V10'/><path d='M10 20V4'/><path d='M16 20v-7'/><path d='M2 20h20'/>",
        "star" => "<path d='M12 3l2.8 5.8 6.2.9-4.5 4.4 1 6.3L12 17.5l-5.5 2.9 1-6.3L3 9.7l6.2-.9z'/>",
        "chat" => "<path d='M4 4h16v12H9l-5 4z'/>",
        "mail" => "<path d='M3 5h18v14H3z'/><path d='M3 6l9 7 9-7'/>",
        "home" => "<path d='M3 11l9-8 9 8'/><path d='M5 9.5V21h5v-6h4v6h5V9.5'/>",
        "plus" => "<path d='M12 5v14'/><path d='M5 12h14'/>",
        "edit" => "<path d='M4 20h4L19 9l-4-4L4 16z'/><path d='M13 7l4 4'/>",
        "trash" => "<path d='M4 7h16'/><path d='M9 7V4h6v3'/><path d='M6 7l1 14h10l1-14'/><path d='M10 11v6'/><path d='M14 11v6'/>",
        "download" => "<path d='M12 3v12'/><path d='M7 10l5 5 5-5'/><path d='M4 21h16'/>",
        "upload" => "<path d='M12 15V3'/><path d='M7 8l5-5 5 5'/><path d='M4 21h16'/>",
        "login" => "<path d='M14 4h6v16h-6'/><path d='M3 12h11'/><path d='M10 8l4 4-4 4'/>",
        "logout" => "<path d='M10 4H4v16h6'/><path d='M9 12h11'/><path d='M16 8l4 4-4 4'/>",
        "menu" => "<path d='M3 6h18'/><path d='M3 12h18'/><path d='M3 18h12'/>",
        "close" => "<path d='M5 5l14 14'/><path d='M19 5L5 19'/>",
        "globe" => "<circle cx='12' cy='12' r='9'/><path d='M3 12h18'/><path d='M12 3c2.5 2.5 3.5 5.5 3.5 9s-1 6.5-3.5 9c-2.5-2.5-3.5-5.5-3.5-9s1-6.5 3.5-9z'/>",
        "check" => "<path d='M4 12.5l5 5L20 6.5'/>",
        "chevron-down" => "<path d='M6 9l6 6 6-6'/>",
        "chevron-right" => "<path d='M9 6l6 6-6 6'/>",
        "arrow-right" => "<path d='M4 12h16'/><path d='M14 6l6 6-6 6'/>",
        "search" => "<circle cx='10.5' cy='10.5' r='6.5'/><path d='M15.5 15.5L21 21'/>",
        "sort-asc" => "<path d='M12 19V5'/><path d='M6 11l6-6 6 6'/>",
        "sort-desc" => "<path d='M12 5v14'/><path d='M6 13l6 6 6-6'/>",
        "user" => "<circle cx='12' cy='8' r='4'/><path d='M4 21v-1a6 6 0 0 1 6-6h4a6 6 0 0 1 6 6v1'/>",
        "user-plus" => "<circle cx='10' cy='8' r='4'/><path d='M2 21v-1a6 6 0 0 1 6-6h4a6 6 0 0 1 6 6v1'/><path d='M19 5v6'/><path d='M16 8h6'/>",
        "key" => "<circle cx='8' cy='15' r='4'/><path d='M11 12l9-9'/><path d='M16 7l3 3'/><path d='M18 5l2 2'/>",
        "medal" => "<path d='M8 3l4 7 4-7'/><circle cx='12' cy='15' r='6'/><path d='M12 12v6'/>",
        "pdf" => "<path d='M6 3h9l4 4v14H6z'/><path d='M14 3v5h5'/><path d='M9 13h6'/><path d='M9 17h6'/>",
        "filter" => "<path d='M3 4h18l-7 9v7l-4-2v-5z'/>",
        "refresh" => "<path d='M20 11a8 8 0 0 0-14.5-4.5L4 8'/><path d='M4 3v5h5'/><path d='M4 13a8 8 0 0 0 14.5 4.5L20 16'/><path d='M20 21v-5h-5'/>",
        "alert" => "<path d='M12 3l10 18H2z'/><path d='M12 10v5'/><path d='M12 17.5v.5'/>",
        "live" => "<circle cx='12' cy='12' r='2'/><path d='M7.8 7.8a6 6 0 0 0 0 8.4'/><path d='M16.2 7.8a6 6 0 0 1 0 8.4'/><path d='M4.9 4.9a10 10 0 0 0 0 14.2'/><path d='M19.1 4.9a10 10 0 0 1 0 14.2'/>",
        "list" => "<path d='M9 6h12'/><path d='M9 12h12'/><path d='M9 18h12'/><path d='M3 6h2'/><path d='M3 12h2'/><path d='M3 18h2'/>",
        "flag" => "<path d='M5 21V4'/><path d='M5 4h13l-3 4.5L18 13H5'/>",
        "tag" => "<path d='M3 3h8l10 10-8 8L3 11z'/><circle cx='7.5' cy='7.5' r='1'/>",
        "shirt" => "<path d='M8 3l-5 3 2 5 3-1v11h8V10l3 1 2-5-5-3a4 4 0 0 1-8 0z'/>",
        "tent" => "<path d='M12 4L2 20h20z'/><path d='M12 4v16'/><path d='M12 20l-4-7'/>",
        "coins" => "<ellipse cx='9' cy='7' rx='6' ry='3'/><path d='M3 7v5c0 1.7 2.7 3 6 3'/><path d='M3 12v5c0 1.7 2.7 3 6 3'/><ellipse cx='15' cy='14' rx='6' ry='3'/><path d='M9 14v5c0 1.7 2.7 3 6 3s6-1.3 6-3v-5'/>",
        "send" => "<path d='M21 3L10 14'/><path d='M21 3l-7 18-4-7-7-4z'/>",
        "database" => "<ellipse cx='12' cy='5' rx='8' ry='3'/><path d='M4 5v14c0 1.7 3.6 3 8 3s8-1.3 8-3V5'/><path d='M4 12c0 1.7 3.6 3 8 3s8-1.3 8-3'/>",
        "settings" => "<path d='M4 6h10'/><path d='M18 6h2'/><circle cx='16' cy='6' r='2'/><path d='M4 12h3'/><path d='M11 12h9'/><circle cx='9' cy='12' r='2'/><path d='M4 18h10'/><path d='M18 18h2'/><circle cx='16' cy='18' r='2'/>",
        "translate" => "<path d='M3 5h10'/><path d='M8 3v2'/><path d='M11 5c-1 4-4 7-8 9'/><path d='M6 9c1 2 3 4 6 5'/><path d='M13 21l4-9 4 9'/><path d='M14.5 18h5'/>",
        "layers" => "<path d='M12 3l9 5-9 5-9-5z'/><path d='M3 13l9 5 9-5'/>",
        "grid" => "<path d='M4 4h7v7H4z'/><path d='M13 4h7v7h-7z'/><path d='M4 13h7v7H4z'/><path d='M13 13h7v7h-7z'/>",
        "note" => "<path d='M5 3h14v12l-6 6H5z'/><path d='M13 21v-6h6'/>",
        "eye" => "<path d='M2 12s3.5-7 10-7 10 7 10 7-3.5 7-10 7S2 12 2 12z'/><circle cx='12' cy='12' r='3'/>",
        "hash" => "<path d='M5 9h15'/><path d='M4 15h15'/><path d='M10 3L8 21'/><path d='M16 3l-2 18'/>",
        _ => "<circle cx='12' cy='12' r='9'/>"
    };
}
