/*
 * Renders a fixed not-found page at /not-found inside the main layout. It shows a tab title, a
 * header tagged 404 and an empty state holding a link labelled back to home.
 */
using CompetitionManager.Components.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;

namespace CompetitionManager.Components.Pages
{
    /// <summary>
    /// The layout is set on the page itself, so the page renders inside the main layout whichever
    /// way it is reached.
    /// </summary>
    [Layout(typeof(Layout.MainLayout))]
    [Route("/not-found")]
    public class NotFound : ComponentBase
    {
        [Inject] private IStringLocalizer<SharedResource> L { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title =>
            {
                title.AddContent(2, L["Page not found"].Value);
                // A fixed suffix follows the localized title in the browser tab.
                title.AddMarkupContent(3, " · Example Club");
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(4, "\r\n\r\n");

            builder.OpenComponent<PageHeader>(5);
            builder.AddComponentParameter(6, "Title", L["Page not found"].Value);
            // The tag is the literal 404 and is not localized, unlike the title.
            builder.AddComponentParameter(7, "Tag", "404");
            builder.CloseComponent();
            builder.AddMarkupContent(8, "\r\n\r\n");

            builder.OpenComponent<EmptyState>(9);
            builder.AddComponentParameter(10, "IconName", "target");
            builder.AddComponentParameter(11, "Title", L["This page does not exist."].Value);
            builder.AddAttribute(12, "ChildContent", (RenderFragment)(body =>
            {
                body.OpenElement(13, "a");
                body.AddAttribute(14, "href");
                body.AddAttribute(15, "class", "btn btn-primary mt-2");
                // A home icon and a space come before the localized label inside the link.
                body.OpenComponent<Icon>(16);
                body.AddComponentParameter(17, "Name", "home");
                body.CloseComponent();
                body.AddContent(18, " ");
                body.AddContent(19, L["Back to home"].Value);
                body.CloseElement();
            }));
            builder.CloseComponent();
        }
    }
}
