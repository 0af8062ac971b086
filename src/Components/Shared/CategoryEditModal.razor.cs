/*
 * Edits one category in a modal form, working on a copy so the caller's object stays untouched
 * until the save. A parent holds a reference and calls Open, which copies Id, Name and
 * CompetitionId and shows the dialog. On a valid submit a new category (Id 0) is added and an
 * existing one updated through CategoryService, then the dialog closes and OnFormSubmit is raised;
 * Cancel or the modal's own close raise OnClose.
 */
using System.Linq.Expressions;
using CompetitionManager.Data;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;

namespace CompetitionManager.Components.Shared;

/// <summary>
/// Edits one category through an EditForm built in code inside a Modal. Open copies the given
/// category into _category and shows the dialog. The form edits only that copy's Name. A valid
/// submit picks add or update from the copy's Id, hides the dialog and raises OnFormSubmit. Cancel
/// and the modal's own close raise OnClose instead. A parent therefore learns of a save only
/// through OnFormSubmit.
/// </summary>
public class CategoryEditModal : ComponentBase
{
    [Inject] private IStringLocalizer<SharedResource> L { get; set; } = default!;
    [Inject] private CategoryService CategoryService { get; set; } = default!;

    /// <summary>
    /// The working copy that the form is bound to. Before any Open it is a fresh Category with Id
    /// 0, so the title reads "Add category".
    /// </summary>
    private Category _category = new();

    public bool IsOpen { get; private set; }
    [Parameter] public EventCallback OnClose { get; set; }
    [Parameter] public EventCallback OnFormSubmit { get; set; }

    public void Open(Category category)
    {
        // Copying only these three members means the caller's object is unchanged if the user
        // cancels. A new object also makes EditForm build a fresh EditContext, which clears old
        // validation messages.
        _category = new Category
        {
            Id = category.Id,
            Name = category.Name,
            CompetitionId = category.CompetitionId,
        };
        IsOpen = true;
        // Needed because a parent calls Open through a reference, outside this component's own
        // event handling.
        StateHasChanged();
    }

    private async Task HandleValidSubmit()
    {
        // Id 0 marks a category that is not stored yet. To add one, the caller passes Id 0 with
        // CompetitionId already set.
        if (_category.Id == 0)
        {
            await CategoryService.AddCategoryAsync(_category);
        }
        else
        {
            await CategoryService.UpdateCategoryAsync(_category);
        }

        // OnClose is not raised after a save, so a parent that listens only to OnClose will miss
        // saves.
        IsOpen = false;
        await OnFormSubmit.InvokeAsync();
    }

    private async Task Close()
    {
        IsOpen = false;
        await OnClose.InvokeAsync();
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Modal>(0);
        builder.AddAttribute(1, "IsOpen", IsOpen);
        builder.AddAttribute(2, "Title", _category.Id == 0 ? L["Add category"].Value : L["Edit category"].Value);
        builder.AddAttribute(3, "Size", "sm");
        builder.AddAttribute(4, "OnClose", EventCallback.Factory.Create(this, Close));
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(modal =>
        {
            modal.OpenComponent<EditForm>(6);
            modal.AddAttribute(7, "Model", _category);
            // EditForm calls this only after validation passes. An invalid form stays open with
            // its messages shown.
            modal.AddAttribute(8, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, HandleValidSubmit));
            modal.AddAttribute(9, "ChildContent", (RenderFragment<EditContext>)(context => form =>
            {
                // Checks the data-annotation attributes on Category. The ValidationSummary below
                // lists any failures.
                form.OpenComponent<DataAnnotationsValidator>(10);
                form.CloseComponent();

                form.OpenElement(11, "div");
                form.AddAttribute(12, "class", "bt-modal-body");
                form.OpenComponent<ValidationSummary>(13);
                form.CloseComponent();

                form.OpenElement(14, "div");
                form.AddAttribute(15, "class", "bt-field");
                form.OpenElement(16, "label");
                form.AddAttribute(17, "for", "category-name");
                form.AddContent(18, L["Name"].Value);
                form.CloseElement();
                form.OpenComponent<InputText>(19);
                form.AddAttribute(20, "id", "category-name");
                form.AddAttribute(21, "Value", _category.Name);
                form.AddAttribute(22, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { _category.Name = value; }));
                // InputText needs ValueExpression to know which field it edits. Validation
                // messages and the field's CSS state are tied to _category.Name through it.
                form.AddAttribute(23, "ValueExpression", (Expression<Func<string>>)(() => _category.Name));
                form.CloseComponent();
                form.CloseElement();
                form.CloseElement();

                form.OpenElement(24, "div");
                form.AddAttribute(25, "class", "bt-modal-footer");
                form.OpenElement(26, "button");
                // Type "button" keeps Cancel from submitting the form.
                form.AddAttribute(27, "type", "button");
                form.AddAttribute(28, "class", "btn btn-secondary");
                form.AddAttribute(29, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Close));
                form.AddContent(30, L["Cancel"].Value);
                form.CloseElement();
                form.OpenElement(31, "button");
                form.AddAttribute(32, "type", "submit");
                form.AddAttribute(33, "class", "btn btn-primary");
                form.OpenComponent<Icon>(34);
                form.AddAttribute(35, "Name", "check");
                form.CloseComponent();
                form.AddContent(36, " ");
                form.AddContent(37, L["Save changes"].Value);
                form.CloseElement();
                form.CloseElement();
            }));
            modal.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
