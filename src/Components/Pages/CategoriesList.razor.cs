/*
 * Renders the category management page for the selected competition and handles its add, edit and
 * delete actions. Users in the Admin or Manager role get the header, an edit modal, a confirmation
 * dialog, an optional error alert and the category table; anyone else gets a title and a sign-in
 * notice. LoadAsync fills the category list, and the render shows a loading placeholder until that
 * list is set. Adding and editing both pass a Category to the captured modal, whose close and
 * submit callbacks reload the page. Deleting asks for confirmation through the captured dialog,
 * records an error message when the service refuses, and then reloads.
 */
using CompetitionManager.Components.Shared;
using CompetitionManager.Data;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;

namespace CompetitionManager.Components.Pages;

[Route("/categories")]
public class CategoriesList : CompetitionPageBase
{
    /// <summary>
    /// Every visible string goes through this localizer. The keys are the English texts themselves,
    /// and .Value takes the translated string.
    /// </summary>
    [Inject] private IStringLocalizer<SharedResource> L { get; set; } = null!;

    [Inject] private CategoryService CategoryService { get; set; } = null!;

    /// <summary>
    /// Both references are captured during rendering, so they stay null until the authorized branch
    /// has rendered once. The action methods check for null before using them.
    /// </summary>
    private CategoryEditModal? categoryEditModal;
    private ConfirmationDialog? confirmationDialog;

    private Category currentCategory = new();

    /// <summary>
    /// A null value means not loaded yet and shows the Loading component; an empty list shows the
    /// empty state instead of the table.
    /// </summary>
    private List<Category>? categories;

    /// <summary>
    /// A non-null value draws the alert. Only DeleteCategory sets it, and only a later successful
    /// deletion clears it.
    /// </summary>
    private string? deleteError;

    /// <summary>
    /// The sequence numbers are unique across all render methods. Each call site keeps its fixed
    /// number, so diffing between renders can match the frames; the loop reuses numbers 58 to 81
    /// for every row.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, L["Categories"].Value)));
        builder.CloseComponent();
        builder.AddMarkupContent(3, "\r\n\r\n");

        builder.OpenComponent<AuthorizeView>(4);
        builder.AddComponentParameter(5, "Roles", "Admin, Manager");
        // The authentication state argument is ignored, and the lambda simply returns the method
        // as the fragment.
        builder.AddAttribute(6, "Authorized", (RenderFragment<AuthenticationState>)(context => RenderAuthorized));
        builder.AddAttribute(82, "NotAuthorized", (RenderFragment<AuthenticationState>)(context => RenderNotAuthorized));
        builder.CloseComponent();
    }

    private void RenderAuthorized(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageHeader>(7);
        builder.AddComponentParameter(8, "Tag", L["Management"].Value);
        builder.AddComponentParameter(9, "Title", L["Categories"].Value);
        builder.AddAttribute(10, "Description", (RenderFragment)(description => description.AddContent(11,
            L["Each category is ranked on its own (e.g. Standard, Junior, Amateur); in disciplines for men and women separately also by gender."].Value)));
        builder.AddAttribute(12, "Actions", (RenderFragment)RenderHeaderActions);
        builder.CloseComponent();
        builder.AddMarkupContent(20, "\r\n\r\n        ");

        builder.OpenComponent<CategoryEditModal>(21);
        // Both callbacks reload, so the list is fetched again whether the modal is dismissed or
        // submitted.
        builder.AddComponentParameter(22, "OnClose", EventCallback.Factory.Create(this, ReloadAsync));
        builder.AddComponentParameter(23, "OnFormSubmit", EventCallback.Factory.Create(this, ReloadAsync));
        builder.AddComponentReferenceCapture(24, value => categoryEditModal = (CategoryEditModal)value);
        builder.CloseComponent();
        builder.AddMarkupContent(25, "\r\n        ");

        builder.OpenComponent<ConfirmationDialog>(26);
        builder.AddComponentReferenceCapture(27, value => confirmationDialog = (ConfirmationDialog)value);
        builder.CloseComponent();

        // The alert sits before the loading and empty checks, so it still shows when those
        // branches return early.
        if (deleteError != null)
        {
            builder.OpenElement(28, "div");
            builder.AddAttribute(29, "class", "alert alert-danger");
            builder.AddAttribute(30, "role", "alert");
            builder.AddAttribute(31, "data-testid", "category-error");
            builder.OpenComponent<Icon>(32);
            builder.AddComponentParameter(33, "Name", "alert");
            builder.CloseComponent();
            builder.AddContent(34, " ");
            builder.OpenElement(35, "span");
            builder.AddContent(36, deleteError);
            builder.CloseElement();
            builder.CloseElement();
        }

        // The early return keeps the table code from dereferencing a list that has not loaded.
        if (categories == null)
        {
            builder.OpenComponent<Loading>(37);
            builder.CloseComponent();
            return;
        }

        if (categories.Count == 0)
        {
            builder.OpenComponent<EmptyState>(38);
            builder.AddComponentParameter(39, "IconName", "layers");
            builder.AddComponentParameter(40, "Title", L["No categories yet."].Value);
            builder.CloseComponent();
            return;
        }

        builder.OpenElement(41, "div");
        builder.AddAttribute(42, "class", "table-responsive");
        builder.OpenElement(43, "table");
        builder.AddAttribute(44, "class", "table");
        builder.AddAttribute(45, "data-testid", "categories-table");

        builder.OpenElement(46, "thead");
        builder.OpenElement(47, "tr");
        builder.OpenElement(48, "th");
        builder.AddAttribute(49, "scope", "col");
        builder.AddContent(50, L["Name"].Value);
        builder.CloseElement();
        builder.AddMarkupContent(51, "\r\n                            ");
        builder.OpenElement(52, "th");
        builder.AddAttribute(53, "scope", "col");
        builder.AddAttribute(54, "class", "text-end bt-actions-col");
        builder.AddContent(55, L["Actions"].Value);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(56, "\r\n                    ");

        builder.OpenElement(57, "tbody");
        // Each iteration has its own category variable, so the edit and delete lambdas below act
        // on the row they were built for.
        foreach (var category in categories)
        {
            builder.OpenElement(58, "tr");
            builder.OpenElement(59, "td");
            builder.OpenElement(60, "strong");
            builder.AddContent(61, category.Name);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(62, "\r\n                                ");

            builder.OpenElement(63, "td");
            builder.AddAttribute(64, "class", "bt-actions-col");
            builder.OpenElement(65, "div");
            builder.AddAttribute(66, "class", "bt-row-actions");

            builder.OpenElement(67, "button");
            builder.AddAttribute(68, "class", "btn btn-secondary btn-icon btn-sm");
            // Creating the callback with this as receiver makes the component re-render after the
            // handler runs.
            builder.AddAttribute(69, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => EditCategory(category)));
            builder.AddAttribute(70, "title", L["Edit"].Value);
            builder.AddAttribute(71, "aria-label", L["Edit"].Value + " " + category.Name);
            builder.OpenComponent<Icon>(72);
            builder.AddComponentParameter(73, "Name", "edit");
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(74, "\r\n                                        ");

            builder.OpenElement(75, "button");
            builder.AddAttribute(76, "class", "btn btn-outline-danger btn-icon btn-sm");
            // Only the Id is passed, since that is all the delete path needs.
            builder.AddAttribute(77, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DeleteCategory(category.Id)));
            builder.AddAttribute(78, "title", L["Delete"].Value);
            builder.AddAttribute(79, "aria-label", L["Delete"].Value + " " + category.Name);
            builder.OpenComponent<Icon>(80);
            builder.AddComponentParameter(81, "Name", "trash");
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }

    private void RenderHeaderActions(RenderTreeBuilder builder)
    {
        builder.OpenElement(13, "button");
        builder.AddAttribute(14, "class", "btn btn-primary");
        // The button sits in the header's Actions slot, so it only appears for authorized users.
        builder.AddAttribute(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AddNew));
        builder.OpenComponent<Icon>(16);
        builder.AddComponentParameter(17, "Name", "plus");
        builder.CloseComponent();
        builder.AddContent(18, " ");
        builder.AddContent(19, L["Add New Category"].Value);
        builder.CloseElement();
    }

    private void RenderNotAuthorized(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageHeader>(83);
        builder.AddComponentParameter(84, "Title", L["Categories"].Value);
        builder.CloseComponent();
        builder.AddMarkupContent(85, "\r\n        ");
        builder.OpenComponent<NotSignedIn>(86);
        builder.CloseComponent();
    }

    /// <summary>
    /// The list is scoped to SelectedCompetitionId, which comes from the base page.
    /// </summary>
    protected override async Task LoadAsync()
    {
        categories = await CategoryService.GetAllCategoriesAsync(SelectedCompetitionId);
    }

    private void AddNew()
    {
        // A fresh Category starts with the currently selected competition's id, so the modal
        // begins with a category tied to that competition.
        currentCategory = new Category { CompetitionId = SelectedCompetitionId };
        // If the modal reference has not been captured yet, the click does nothing.
        categoryEditModal?.Open(currentCategory);
    }

    private void EditCategory(Category category)
    {
        // The instance taken from the loaded list is passed to the modal, not a new object.
        currentCategory = category;
        categoryEditModal?.Open(currentCategory);
    }

    private async Task DeleteCategory(int categoryId)
    {
        // Without a rendered dialog, nothing can be confirmed, so nothing is deleted.
        if (confirmationDialog == null) return;

        // The arguments are the title, message, confirm label and cancel label. Cancelling skips
        // the whole block, leaving deleteError and the list as they were.
        if (await confirmationDialog.ShowAsync(
                L["Confirmation"].Value,
                L["Are you sure you want to delete this category?"].Value,
                L["Yes"].Value,
                L["Cancel"].Value))
        {
            // The result decides the alert. True clears any earlier message, and false sets the
            // message about throwers still registered in the category.
            var deleted = await CategoryService.DeleteCategoryAsync(categoryId);
            deleteError = deleted
                ? null
                : L["The category cannot be deleted while throwers are registered in it. Move them to another category first."].Value;
            // Reloading runs after both outcomes, so a deleted row disappears and the alert
            // renders with the refreshed list.
            await ReloadAsync();
        }
    }
}
