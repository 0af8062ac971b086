/*
 * Provides a dialog for entering the bullseye count of every discipline of one competitor. A
 * parent holds a reference and calls Open with the competitor id; Open loads the competitor and
 * its BullseyeEditEntry rows, then shows the Modal. Submitting saves the counts, empty ones as
 * null, through ResultService and closes the dialog, raising OnClose in both cases.
 */
using CompetitionManager.Data;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using System.Globalization;

namespace CompetitionManager.Components.Shared;

/// <summary>
/// Loads one competitor's bullseye counts into a hand-built Modal and writes them back. A parent
/// keeps a reference and calls Open, which fetches the competitor and its rows, sets IsOpen and
/// asks for a render. BuildRenderTree passes IsOpen and a title to Modal and renders RenderBody as
/// its content. RenderBody binds one number input to each entry's BullseyeCount, so typing changes
/// the Entries objects directly. Only SaveChanges sends Entries to ResultService. Cancel and the
/// modal's own close just hide the dialog.
/// </summary>
public class BullseyeEditModal : ComponentBase
{
    [Parameter] public EventCallback OnClose { get; set; }

    public bool IsOpen { get; private set; } = false;
    public List<BullseyeEditEntry> Entries { get; set; } = new();

    [Inject] private IStringLocalizer<SharedResource> L { get; set; } = null!;
    [Inject] private ResultService ResultService { get; set; } = null!;
    [Inject] private CompetitionThrowerService CompetitionThrowerService { get; set; } = null!;

    /// <summary>
    /// Starts as a placeholder with an empty Thrower, so ThrowerTitle can be read before the first
    /// Open without a null reference.
    /// </summary>
    public CompetitionThrower thrower { get; set; } = new CompetitionThrower { Thrower = new Thrower() };

    /// <summary>
    /// The D3 format pads the starting number to three digits. Starting number 7 gives "007 · "
    /// followed by the name and surname.
    /// </summary>
    private string ThrowerTitle => $"{thrower.StartingNumber:D3} · {thrower.Thrower.Name} {thrower.Thrower.Surname}";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Modal>(0);
        builder.AddComponentParameter(1, "IsOpen", IsOpen);
        builder.AddComponentParameter(2, "Title", ThrowerTitle);
        builder.AddComponentParameter(3, "Eyebrow", L["Bullseyes"].Value);
        builder.AddComponentParameter(4, "OnClose", EventCallback.Factory.Create(this, Close));
        builder.AddAttribute(5, "ChildContent", new RenderFragment(RenderBody));
        builder.CloseComponent();
    }

    private void RenderBody(RenderTreeBuilder builder)
    {
        builder.OpenElement(6, "form");
        builder.AddAttribute(7, "onsubmit", EventCallback.Factory.Create<EventArgs>(this, SaveChanges));
        // Stops the browser's own form post, so a submit only runs SaveChanges.
        builder.AddEventPreventDefaultAttribute(8, "onsubmit", true);

        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class", "bt-modal-body bt-score-grid");
        foreach (var entry in Entries)
        {
            // The id ties each label to its input, so it stays unique only while every entry in
            // Entries has a different DisciplineId.
            var inputId = $"bullseye-{entry.DisciplineId}";

            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "bt-score");
            builder.OpenElement(13, "label");
            builder.AddAttribute(14, "for", inputId);
            builder.AddContent(15, entry.DisciplineName);
            builder.CloseElement();
            builder.OpenElement(16, "input");
            builder.AddAttribute(17, "id", inputId);
            builder.AddAttribute(18, "type", "number");
            builder.AddAttribute(19, "inputmode", "numeric");
            builder.AddAttribute(20, "min", "0");
            builder.AddAttribute(21, "step", "1");
            builder.AddAttribute(22, "value", BindConverter.FormatValue(entry.BullseyeCount, CultureInfo.InvariantCulture));
            // Binds on oninput, so each keystroke writes the parsed value into this iteration's
            // entry. An empty field parses to null, which is how a count gets cleared.
            builder.AddAttribute(23, "oninput", EventCallback.Factory.CreateBinder(this, (int? value) => entry.BullseyeCount = value, entry.BullseyeCount, CultureInfo.InvariantCulture));
            // Tells the renderer that the browser also changes value, so the field and
            // BullseyeCount stay in step.
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.OpenElement(24, "div");
        builder.AddAttribute(25, "class", "bt-modal-footer");
        builder.OpenElement(26, "button");
        builder.AddAttribute(27, "type", "button");
        builder.AddAttribute(28, "class", "btn btn-secondary");
        builder.AddAttribute(29, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Close));
        builder.AddContent(30, L["Cancel"].Value);
        builder.CloseElement();
        builder.OpenElement(31, "button");
        builder.AddAttribute(32, "type", "submit");
        builder.AddAttribute(33, "class", "btn btn-primary");
        builder.OpenComponent<Icon>(34);
        builder.AddComponentParameter(35, "Name", "check");
        builder.CloseComponent();
        builder.AddContent(36, " ");
        builder.AddContent(37, L["Save changes"].Value);
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
    }

    public async Task Open(int throwerId)
    {
        var data = await CompetitionThrowerService.GetByIdAsync(throwerId);
        // For an unknown id the dialog stays shut, and the previous competitor and Entries are
        // kept.
        if (data == null) return;

        thrower = data;
        // Entries are fetched again on every Open, so edits left unsaved by a cancel are dropped.
        Entries = await ResultService.GetBullseyesAsync(thrower.Id);
        IsOpen = true;
        // Open is called from outside this component's event handlers, so nothing re-renders it
        // unless this is called.
        StateHasChanged();
    }

    private async Task Close()
    {
        IsOpen = false;
        await OnClose.InvokeAsync();
    }

    private async Task SaveChanges()
    {
        // If saving throws, Close is never reached and the dialog stays open with the typed
        // values.
        await ResultService.UpdateBullseyesAsync(thrower.Id, Entries);
        await Close();
    }
}
