/*
 * Shows the "not logged in" panel by filling the shared EmptyState component with a key icon, a
 * localized title, and body content holding an explanatory paragraph and a login link.
 */
using Microsoft.Extensions.Localization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace CompetitionManager.Components.Shared;

/// <summary>
/// "You're not logged in" panel for a screen that only makes sense for signed-in users.
/// </summary>
public class NotSignedIn : ComponentBase
{
    [Inject] private IStringLocalizer<SharedResource> L { get; set; } = default!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<EmptyState>(0);
        builder.AddComponentParameter(1, "IconName", "key");
        builder.AddComponentParameter(2, "Title", L["You're not logged in."].Value);
        // The body is passed as a RenderFragment lambda, which writes to the builder EmptyState
        // supplies when it renders its ChildContent.
        builder.AddComponentParameter(3, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenElement(4, "p");
            content.AddContent(5, L["Sign in with the account you received from the organiser."].Value);
            content.CloseElement();
            content.AddMarkupContent(6, "\r\n    ");
            content.OpenElement(7, "a");
            content.AddAttribute(8, "class", "btn btn-primary");
            // A relative href is resolved against the document's base URL, not the current page
            // path.
            content.AddAttribute(9, "href", "Account/Login");
            content.OpenComponent<Icon>(10);
            content.AddComponentParameter(11, "Name", "login");
            content.CloseComponent();
            content.AddContent(12, " ");
            content.AddContent(13, L["Log in"].Value);
            content.CloseElement();
        }));
        builder.CloseComponent();
    }
}
