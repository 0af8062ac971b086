/*
 * Shows a medal table for the selected competition, with one row per nation giving gold, silver,
 * bronze and total counts. LoadAsync overrides the inherited page base and fetches the
 * competition's name and the per-nation rows for SelectedCompetitionId. BuildRenderTree then
 * chooses between a loading placeholder, an empty state and the table, depending on what medals
 * holds. A LiveUpdates component in the header calls the inherited ReloadAsync when it reports a
 * change.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CompetitionManager.Components.Shared;
using CompetitionManager.Data;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;

namespace CompetitionManager.Components.Pages
{
    [Route("/medals-by-nation")]
    public class MedalsByNation : CompetitionPageBase
    {
        [Inject] private IStringLocalizer<SharedResource> L { get; set; }
        [Inject] private CompetitionService CompetitionService { get; set; }
        [Inject] private ResultService ResultsService { get; set; }

        /// <summary>
        /// Null means not yet loaded and shows Loading; an empty list shows the empty state;
        /// anything else renders the table.
        /// </summary>
        private List<NationMedalsDto> medals;
        /// <summary>
        /// Null when the competition lookup finds nothing; the title and header tag then render
        /// without a name.
        /// </summary>
        private string competitionName;

        /// <summary>
        /// Sequence numbers are fixed per source position, and the row loop reuses the same numbers
        /// for every nation, as the render tree requires.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title =>
            {
                title.AddContent(2, L["Medals by nation"].Value);
                title.AddMarkupContent(3, " · ");
                title.AddContent(4, competitionName);
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(5, "\r\n\r\n");

            builder.OpenComponent<PageHeader>(6);
            builder.AddComponentParameter(7, "Tag", competitionName);
            builder.AddComponentParameter(8, "Title", L["Results"].Value);
            builder.AddAttribute(9, "Actions", (RenderFragment)(actions =>
            {
                actions.OpenComponent<LiveUpdates>(10);
                // Passing this as the receiver makes the page rerender once ReloadAsync completes.
                actions.AddComponentParameter(11, "OnChanged", EventCallback.Factory.Create(this, ReloadAsync));
                actions.CloseComponent();
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(12, "\r\n\r\n");

            // ResultsTabs renders before the loading and empty checks, so the tabs stay visible in
            // all three states.
            builder.OpenComponent<ResultsTabs>(13);
            builder.CloseComponent();

            if (medals == null)
            {
                builder.OpenComponent<Loading>(14);
                builder.CloseComponent();
                // The early return skips the table and the legend while data is pending.
                return;
            }

            // Any() separates a loaded but empty result from the null case that is still loading.
            if (!medals.Any())
            {
                builder.OpenComponent<EmptyState>(15);
                builder.AddComponentParameter(16, "IconName", "medal");
                builder.AddComponentParameter(17, "Title", L["No medals found."].Value);
                builder.CloseComponent();
                return;
            }

            builder.OpenElement(18, "div");
            builder.AddAttribute(19, "class", "table-responsive");
            builder.OpenElement(20, "table");
            builder.AddAttribute(21, "class", "table");
            builder.AddAttribute(22, "data-testid", "medals-table");

            // The caption is hidden on screen but still names the table for screen readers.
            builder.OpenElement(23, "caption");
            builder.AddAttribute(24, "class", "visually-hidden");
            builder.AddContent(25, L["Medals by nation"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(26, "\r\n            ");

            builder.OpenElement(27, "thead");
            builder.OpenElement(28, "tr");
            builder.AddMarkupContent(29, "<th scope=\"col\">#</th>\r\n                    ");
            builder.OpenElement(30, "th");
            builder.AddAttribute(31, "scope", "col");
            builder.AddContent(32, L["Nation"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(33, "\r\n                    ");

            builder.OpenElement(34, "th");
            builder.AddAttribute(35, "scope", "col");
            builder.AddAttribute(36, "class", "text-end");
            // Column heads show the 1, 2 and 3 rank badges, and the hidden span gives screen
            // readers the medal name.
            builder.AddMarkupContent(37, "<span class=\"bt-rank rank-1\">1</span> ");
            builder.OpenElement(38, "span");
            builder.AddAttribute(39, "class", "visually-hidden");
            builder.AddContent(40, L["Gold"].Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(41, "\r\n                    ");

            builder.OpenElement(42, "th");
            builder.AddAttribute(43, "scope", "col");
            builder.AddAttribute(44, "class", "text-end");
            builder.AddMarkupContent(45, "<span class=\"bt-rank rank-2\">2</span> ");
            builder.OpenElement(46, "span");
            builder.AddAttribute(47, "class", "visually-hidden");
            builder.AddContent(48, L["Silver"].Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(49, "\r\n                    ");

            builder.OpenElement(50, "th");
            builder.AddAttribute(51, "scope", "col");
            builder.AddAttribute(52, "class", "text-end");
            builder.AddMarkupContent(53, "<span class=\"bt-rank rank-3\">3</span> ");
            builder.OpenElement(54, "span");
            builder.AddAttribute(55, "class", "visually-hidden");
            builder.AddContent(56, L["Bronze"].Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(57, "\r\n                    ");

            builder.OpenElement(58, "th");
            builder.AddAttribute(59, "scope", "col");
            builder.AddAttribute(60, "class", "text-end");
            builder.AddContent(61, L["Total"].Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(62, "\r\n            ");

            builder.OpenElement(63, "tbody");
            // Rank follows the list position as returned by GetMedalsByNationAsync, not the
            // counts; three rows get 1, 2 and 3 even when two nations have equal medals.
            var rank = 1;
            foreach (var row in medals)
            {
                builder.OpenElement(64, "tr");

                builder.OpenElement(65, "td");
                builder.OpenElement(66, "span");
                builder.AddAttribute(67, "class", "bt-startno");
                builder.AddContent(68, rank++);
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(69, "\r\n                        ");

                builder.OpenElement(70, "td");
                builder.OpenElement(71, "span");
                builder.AddAttribute(72, "class", "bt-nat");
                builder.OpenComponent<Flag>(73);
                // The same nationality string feeds both the flag and the visible label.
                builder.AddComponentParameter(74, "Code", row.Nationality);
                builder.CloseComponent();
                builder.AddContent(75, " ");
                builder.AddContent(76, row.Nationality);
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(77, "\r\n                        ");

                builder.OpenElement(78, "td");
                builder.AddAttribute(79, "class", "text-end num fs-4");
                builder.AddContent(80, row.Gold);
                builder.CloseElement();
                builder.AddMarkupContent(81, "\r\n                        ");

                builder.OpenElement(82, "td");
                builder.AddAttribute(83, "class", "text-end num fs-4");
                builder.AddContent(84, row.Silver);
                builder.CloseElement();
                builder.AddMarkupContent(85, "\r\n                        ");

                builder.OpenElement(86, "td");
                builder.AddAttribute(87, "class", "text-end num fs-4");
                builder.AddContent(88, row.Bronze);
                builder.CloseElement();
                builder.AddMarkupContent(89, "\r\n                        ");

                builder.OpenElement(90, "td");
                builder.AddAttribute(91, "class", "text-end num fs-3 fw-bold");
                // Total is shown as the row supplies it and is not summed here.
                builder.AddContent(92, row.Total);
                builder.CloseElement();

                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(93, "\r\n    ");

            // The legend maps the rank badges to medals, because the column heads show only
            // numbers on screen.
            builder.OpenElement(94, "p");
            builder.AddAttribute(95, "class", "text-caption");
            builder.AddContent(96, L["Gold"].Value);
            builder.AddMarkupContent(97, " · ");
            builder.AddContent(98, L["Silver"].Value);
            builder.AddMarkupContent(99, " · ");
            builder.AddContent(100, L["Bronze"].Value);
            builder.AddContent(101, " = ");
            builder.AddContent(102, L["1st place"].Value);
            builder.AddContent(103, ", ");
            builder.AddContent(104, L["2nd place"].Value);
            builder.AddContent(105, ", ");
            builder.AddContent(106, L["3rd place"].Value);
            builder.CloseElement();
        }

        /// <summary>
        /// The name is fetched before the medals, and medals is replaced only after its await
        /// finishes, so on a reload the previous table stays on screen instead of falling back to
        /// Loading.
        /// </summary>
        protected override async Task LoadAsync()
        {
            var competition = await CompetitionService.GetCompetitionByIdAsync(SelectedCompetitionId);
            // A missing competition yields a null name rather than an error.
            competitionName = competition?.Name;
            medals = await ResultsService.GetMedalsByNationAsync(SelectedCompetitionId);
        }
    }
}
