/*
 * Renders the discipline list for the selected competition as a hand-built Blazor render tree, and
 * shows it only to users in the Admin or Manager role. LoadAsync fills the disciplines field from
 * DisciplineService for SelectedCompetitionId. While that field is null a loading indicator shows,
 * an empty list shows an empty state, and otherwise the table gets one row per discipline. The add
 * and edit buttons hand a Discipline to the captured edit modal, while delete first asks the
 * captured confirmation dialog. A modal close, a modal submit and a confirmed delete each end in
 * the inherited ReloadAsync.
 */
using CompetitionManager.Components.Shared;
using CompetitionManager.Data;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;

namespace CompetitionManager.Components.Pages;

/// <summary>
/// Reached at the relative path "/disciplines", which the header's catalog link and each row's
/// catalog link sit beside.
/// </summary>
[Route("/disciplines")]
public class DisciplinesList : CompetitionPageBase
{
    [Inject]
    private IStringLocalizer<SharedResource> L { get; set; } = default!;

    [Inject]
    private DisciplineService DisciplineService { get; set; } = default!;

    /// <summary>
    /// Both references are set by reference capture only after the authorized content has rendered
    /// once, so they stay null before that and for visitors who are not signed in.
    /// </summary>
    private DisciplineEditModal? disciplineEditModal;
    private ConfirmationDialog? confirmationDialog;
    /// <summary>
    /// Null means not loaded yet and selects the loading indicator, which is why it is kept apart
    /// from an empty list.
    /// </summary>
    private List<Discipline>? disciplines;
    /// <summary>
    /// Holds whichever discipline was last handed to the modal, and starts as a blank instance so
    /// it is never null.
    /// </summary>
    private Discipline currentDiscipline = new Discipline();

    /// <summary>
    /// Sequence numbers are fixed per source location so the diff can match frames between renders:
    /// the outer tree uses 0 to 6, the authorized fragment 10 to 102 and the not-authorized
    /// fragment 110 to 112.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, L["Disciplines"].Value)));
        builder.CloseComponent();

        builder.OpenComponent<AuthorizeView>(3);
        // AuthorizeView reads Roles as a comma-separated list, so a user in either role sees the
        // Authorized fragment.
        builder.AddComponentParameter(4, "Roles", "Admin, Manager");
        builder.AddAttribute(5, "Authorized", (RenderFragment<AuthenticationState>)(context => content =>
        {
            content.OpenComponent<PageHeader>(10);
            content.AddComponentParameter(11, "Tag", L["Management"].Value);
            content.AddComponentParameter(12, "Title", L["Disciplines"].Value);
            content.AddAttribute(13, "Description", (RenderFragment)(description =>
                description.AddContent(14, L["What is thrown at this competition and how each discipline is scored."].Value)));
            content.AddAttribute(15, "Actions", (RenderFragment)(actions =>
            {
                actions.OpenElement(16, "a");
                actions.AddAttribute(17, "class", "btn btn-secondary");
                actions.AddAttribute(18, "href", "discipline-catalog");
                actions.OpenComponent<Icon>(19);
                actions.AddComponentParameter(20, "Name", "book");
                actions.CloseComponent();
                actions.AddContent(21, " ");
                actions.AddContent(22, L["Discipline catalog"].Value);
                actions.CloseElement();

                actions.OpenElement(23, "button");
                actions.AddAttribute(24, "class", "btn btn-primary");
                actions.AddAttribute(25, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AddNew));
                actions.OpenComponent<Icon>(26);
                actions.AddComponentParameter(27, "Name", "plus");
                actions.CloseComponent();
                actions.AddContent(28, " ");
                actions.AddContent(29, L["Add New Discipline"].Value);
                actions.CloseElement();
            }));
            content.CloseComponent();

            // The modal and dialog are rendered ahead of the loading, empty and table branches, so
            // they exist in every state and their references are captured whatever the list holds.
            content.OpenComponent<DisciplineEditModal>(30);
            // Both closing and submitting reload the list, so the table is refreshed whether the
            // user saves or cancels.
            content.AddComponentParameter(31, "OnClose", EventCallback.Factory.Create(this, ReloadAsync));
            content.AddComponentParameter(32, "OnFormSubmit", EventCallback.Factory.Create(this, ReloadAsync));
            content.AddComponentReferenceCapture(33, value => disciplineEditModal = (DisciplineEditModal)value);
            content.CloseComponent();

            content.OpenComponent<ConfirmationDialog>(34);
            content.AddComponentReferenceCapture(35, value => confirmationDialog = (ConfirmationDialog)value);
            content.CloseComponent();

            // The three branches map null to Loading, a count of zero to EmptyState and anything
            // else to the table.
            if (disciplines == null)
            {
                content.OpenComponent<Loading>(36);
                content.CloseComponent();
            }
            else if (disciplines.Count == 0)
            {
                content.OpenComponent<EmptyState>(37);
                content.AddComponentParameter(38, "IconName", "knife");
                content.AddComponentParameter(39, "Title", L["No disciplines yet."].Value);
                content.CloseComponent();
            }
            else
            {
                content.OpenElement(40, "div");
                content.AddAttribute(41, "class", "table-responsive");
                content.OpenElement(42, "table");
                content.AddAttribute(43, "class", "table");
                content.AddAttribute(44, "data-testid", "disciplines-table");

                content.OpenElement(45, "thead");
                content.OpenElement(46, "tr");
                content.OpenElement(47, "th");
                content.AddAttribute(48, "scope", "col");
                content.AddContent(49, L["Name"].Value);
                content.CloseElement();
                content.OpenElement(50, "th");
                content.AddAttribute(51, "scope", "col");
                content.AddContent(52, L["Discipline catalog"].Value);
                content.CloseElement();
                content.OpenElement(53, "th");
                content.AddAttribute(54, "scope", "col");
                content.AddContent(55, L["Men and women separately"].Value);
                content.CloseElement();
                content.OpenElement(56, "th");
                content.AddAttribute(57, "scope", "col");
                content.AddContent(58, L["Has Positions Instead of Points"].Value);
                content.CloseElement();
                content.OpenElement(59, "th");
                content.AddAttribute(60, "scope", "col");
                content.AddContent(61, L["Has Decimal Points"].Value);
                content.CloseElement();
                content.OpenElement(62, "th");
                content.AddAttribute(63, "scope", "col");
                content.AddAttribute(64, "class", "text-end bt-actions-col");
                content.AddContent(65, L["Actions"].Value);
                content.CloseElement();
                content.CloseElement();
                content.CloseElement();

                content.OpenElement(66, "tbody");
                // Rows carry no key, so the diff matches them by position, and each pass reuses
                // sequence numbers 67 to 102 for its row.
                foreach (var discipline in disciplines)
                {
                    content.OpenElement(67, "tr");

                    content.OpenElement(68, "td");
                    content.OpenElement(69, "strong");
                    content.AddContent(70, discipline.Name);
                    content.CloseElement();
                    content.CloseElement();

                    content.OpenElement(71, "td");
                    content.OpenElement(72, "a");
                    content.AddAttribute(73, "href", $"discipline-catalog/{discipline.DisciplineDefinitionId}");
                    content.AddAttribute(74, "title", L["Statistics"].Value);
                    // Both DisciplineDefinition and its DisciplineGroup are dereferenced here, so
                    // every loaded discipline needs these navigation properties filled or
                    // rendering throws.
                    content.AddContent(75, discipline.DisciplineDefinition.Name);
                    content.CloseElement();
                    content.OpenElement(76, "small");
                    content.AddAttribute(77, "class", "text-caption d-block");
                    content.AddContent(78, discipline.DisciplineDefinition.DisciplineGroup.Name);
                    content.CloseElement();
                    content.CloseElement();

                    content.OpenElement(79, "td");
                    // Each of the three flag columns goes through YesNo, which turns the bool into
                    // a badge or plain text.
                    content.AddContent(80, YesNo(discipline.IsDividedByGender));
                    content.CloseElement();
                    content.OpenElement(81, "td");
                    content.AddContent(82, YesNo(discipline.HasPositionsInsteadPoints));
                    content.CloseElement();
                    content.OpenElement(83, "td");
                    content.AddContent(84, YesNo(discipline.HasDecimalPoints));
                    content.CloseElement();

                    content.OpenElement(85, "td");
                    content.AddAttribute(86, "class", "bt-actions-col");
                    content.OpenElement(87, "div");
                    content.AddAttribute(88, "class", "bt-row-actions");

                    content.OpenElement(89, "button");
                    content.AddAttribute(90, "class", "btn btn-secondary btn-icon btn-sm");
                    // C# foreach gives each pass its own discipline variable, so every row's
                    // lambda targets that row and not the last item in the loop.
                    content.AddAttribute(91, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => EditDiscipline(discipline)));
                    content.AddAttribute(92, "title", L["Edit"].Value);
                    content.AddAttribute(93, "aria-label", $"{L["Edit"].Value} {discipline.Name}");
                    content.OpenComponent<Icon>(94);
                    content.AddComponentParameter(95, "Name", "edit");
                    content.CloseComponent();
                    content.CloseElement();

                    content.OpenElement(96, "button");
                    content.AddAttribute(97, "class", "btn btn-outline-danger btn-icon btn-sm");
                    // Delete passes only the Id, while edit passes the list's own Discipline
                    // instance.
                    content.AddAttribute(98, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DeleteDiscipline(discipline.Id)));
                    content.AddAttribute(99, "title", L["Delete"].Value);
                    content.AddAttribute(100, "aria-label", $"{L["Delete"].Value} {discipline.Name}");
                    content.OpenComponent<Icon>(101);
                    content.AddComponentParameter(102, "Name", "trash");
                    content.CloseComponent();
                    content.CloseElement();

                    content.CloseElement();
                    content.CloseElement();
                    content.CloseElement();
                }
                content.CloseElement();

                content.CloseElement();
                content.CloseElement();
            }
        }));
        builder.AddAttribute(6, "NotAuthorized", (RenderFragment<AuthenticationState>)(context => content =>
        {
            content.OpenComponent<PageHeader>(110);
            content.AddComponentParameter(111, "Title", L["Disciplines"].Value);
            content.CloseComponent();
            content.OpenComponent<NotSignedIn>(112);
            content.CloseComponent();
        }));
        builder.CloseComponent();
    }
 
    /// <summary>
    /// Returns a fragment whose sequence numbers start again at 0 in its own builder. The true
    /// branch uses 0 to 6 and the false branch 7 to 9, so switching a value changes which frames
    /// the diff matches. For example, true renders a check icon with the localized "Yes" and false
    /// renders the localized "No" in steel-coloured text.
    /// </summary>
    private RenderFragment YesNo(bool value) => builder =>
    {
        if (value)
        {
            builder.OpenElement(0, "span");
            builder.AddAttribute(1, "class", "bt-badge bt-badge--ok");
            builder.OpenComponent<Icon>(2);
            builder.AddComponentParameter(3, "Name", "check");
            builder.AddComponentParameter(4, "Class", "bt-icon--sm");
            builder.CloseComponent();
            builder.AddContent(5, " ");
            builder.AddContent(6, L["Yes"]);
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(7, "span");
            builder.AddAttribute(8, "class", "text-steel");
            builder.AddContent(9, L["No"]);
            builder.CloseElement();
        }
    };

    /// <summary>
    /// Overrides the base page's load step and replaces the whole list, which moves rendering out
    /// of the loading state once the await completes.
    /// </summary>
    protected override async Task LoadAsync()
    {         
         disciplines =  await DisciplineService.GetDisciplinesWithCatalogAsync(SelectedCompetitionId);
    }  

    private async Task AddNew()
    {
       // A fresh instance with CompetitionId set means a discipline created through the modal
       // belongs to the competition currently selected.
       currentDiscipline = new Discipline { CompetitionId = SelectedCompetitionId };
       // If the modal has not been captured yet, the click does nothing, and the same holds for
       // edit.
       if (disciplineEditModal != null)
           await disciplineEditModal.Open(currentDiscipline);
    }

    private async Task EditDiscipline(Discipline discipline)
    {
        // Handing over the displayed instance rather than a copy gives the modal the same object
        // that the table row renders.
        currentDiscipline = discipline;
        if (disciplineEditModal != null)
            await disciplineEditModal.Open(currentDiscipline);
    }

    private async Task DeleteDiscipline(int disciplineId)
    {
        // Without a captured dialog there is nothing to ask, so delete quietly does nothing
        // instead of deleting unconfirmed.
        if (confirmationDialog == null) return;
        // The four localized strings are the title, message, confirm label and cancel label, and
        // the await resumes only once the user answers.
        bool confirmed = await confirmationDialog.ShowAsync(
            L["Confirmation"].Value,
            L["Are you sure you want to delete this discipline?"].Value,
            L["Yes"].Value,
            L["Cancel"].Value
        );
        // Only a true answer deletes, so cancelling leaves the data and the list untouched.
        if (confirmed)
        {
            // The reload follows the delete, so an exception from DeleteDisciplineAsync skips the
            // reload and leaves the old rows shown.
            await DisciplineService.DeleteDisciplineAsync(disciplineId);
            await ReloadAsync();                
        }
    }
}
