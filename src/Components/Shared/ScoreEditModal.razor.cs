/*
 * Provides a dialog for entering or correcting every discipline score of one competitor. A parent
 * holds a reference and calls Open with the competitor id; Open loads the competitor, the
 * competition's disciplines and the existing scores into EditableScores, then shows the Modal.
 * Each number input writes straight into its EditableScore. Submitting packs all scores, empty
 * ones as null, into a ThrowerScores and hands it to OnSave, while Cancel or the modal's own close
 * raise OnClose. Nothing is saved here; persisting is left to the OnSave handler.
 */
using CompetitionManager.Data;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using System.Globalization;

namespace CompetitionManager.Components.Shared;

public class ScoreEditModal : ComponentBase
{
    [Parameter] public EventCallback OnClose { get; set; }
    [Parameter] public EventCallback<ThrowerScores> OnSave { get; set; }

    public bool IsOpen { get; private set; } = false;
    public List<EditableScore> EditableScores { get; set; } = new();

    [Inject] private IStringLocalizer<SharedResource> L { get; set; } = null!;
    [Inject] private ResultService ResultService { get; set; } = null!;
    [Inject] private CompetitionThrowerService CompetitionThrowerService { get; set; } = null!;
    [Inject] private DisciplineService DisciplineService { get; set; } = null!;

    /// <summary>
    /// Starts with an empty Thrower so ThrowerTitle can be built before Open has loaded real data.
    /// </summary>
    public CompetitionThrower thrower { get; set; } = new CompetitionThrower { Thrower = new Thrower() };

    /// <summary>
    /// One form row per discipline: a null Score means no result yet, and the two flags choose the
    /// input step and the label.
    /// </summary>
    public class EditableScore
    {
        public int DisciplineId { get; set; }
        public string DisciplineName { get; set; } = "";
        public double? Score { get; set; }
        public bool HasDecimalPoints { get; set; }
        public bool HasPositionsInsteadPoints { get; set; }
    }

    /// <summary>
    /// Scores maps discipline id to score and keeps null entries, so a cleared field reaches the
    /// handler as null instead of being left out.
    /// </summary>
    public class ThrowerScores
    {
        public int ThrowerId { get; set; }
        public Dictionary<int, double?> Scores { get; set; } = new();
    }

    /// <summary>Number of disciplines that already have a score.</summary>
    private int FilledCount => EditableScores.Count(s => s.Score != null);

    /// <summary>
    /// D3 pads the starting number to three digits, so 7 shows as 007.
    /// </summary>
    private string ThrowerTitle => $"{thrower.StartingNumber:D3} · {thrower.Thrower.Name} {thrower.Thrower.Surname}";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Modal>(0);
        builder.AddComponentParameter(1, "IsOpen", IsOpen);
        builder.AddComponentParameter(2, "Title", ThrowerTitle);
        builder.AddComponentParameter(3, "Eyebrow", L["Edit scores"].Value);
        builder.AddComponentParameter(4, "Size", "lg");
        builder.AddComponentParameter(5, "OnClose", EventCallback.Factory.Create(this, Close));
        builder.AddAttribute(6, "ChildContent", new RenderFragment(RenderBody));
        builder.CloseComponent();
    }

    private void RenderBody(RenderTreeBuilder builder)
    {
        builder.OpenElement(7, "form");
        // Preventing the default stops the browser from posting the form, so a submit, including
        // Enter in an input, only runs SaveChanges.
        builder.AddAttribute(8, "onsubmit", EventCallback.Factory.Create<EventArgs>(this, SaveChanges));
        builder.AddEventPreventDefaultAttribute(9, "onsubmit", true);

        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "bt-modal-body");

        builder.OpenElement(12, "div");
        builder.AddAttribute(13, "class", "d-flex flex-wrap align-items-center gap-2 mb-3");
        builder.OpenElement(14, "span");
        builder.AddAttribute(15, "class", "bt-tag bt-tag--dark");
        builder.AddContent(16, L["Filled {0} of {1}", FilledCount, EditableScores.Count].Value);
        builder.CloseElement();
        builder.AddMarkupContent(17, "\r\n                ");
        builder.OpenElement(18, "span");
        builder.AddAttribute(19, "class", "text-caption");
        builder.AddContent(20, L["Empty field = no result yet."].Value);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(21, "\r\n            ");

        builder.OpenElement(22, "div");
        builder.AddAttribute(23, "class", "bt-score-grid");
        foreach (var score in EditableScores)
        {
            // The id ties the label to its input through the for attribute.
            var inputId = $"score-{score.DisciplineId}";

            builder.OpenElement(24, "div");
            // Inputs without a score get is-missing; when a score exists, null is appended and the
            // class ends with a space.
            builder.AddAttribute(25, "class", "bt-score " + (score.Score.HasValue ? null : "is-missing"));

            builder.OpenElement(26, "label");
            builder.AddAttribute(27, "for", inputId);
            builder.AddContent(28, score.DisciplineName);
            builder.AddMarkupContent(29, "\r\n                            ");
            builder.OpenElement(30, "span");
            builder.AddContent(31, score.HasPositionsInsteadPoints ? L["Position"].Value : L["Points"].Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(32, "\r\n                        ");

            builder.OpenElement(33, "input");
            builder.AddAttribute(34, "id", inputId);
            builder.AddAttribute(35, "type", "number");
            builder.AddAttribute(36, "inputmode", score.HasDecimalPoints ? "decimal" : "numeric");
            builder.AddAttribute(37, "step", score.HasDecimalPoints ? "0.01" : "1");
            // The value is formatted and parsed with the invariant culture because a number
            // input's value uses a dot as decimal separator; an emptied field binds back as null.
            builder.AddAttribute(38, "value", BindConverter.FormatValue(score.Score, CultureInfo.InvariantCulture));
            // The foreach variable is fresh on each iteration, so each binder writes into its own
            // EditableScore, and every keystroke rerenders the filled counter.
            builder.AddAttribute(39, "oninput", EventCallback.Factory.CreateBinder(this, (double? value) => score.Score = value, score.Score, CultureInfo.InvariantCulture));
            // Tells the renderer that this event updates the value attribute, so the diff stays in
            // step with what the user typed.
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();

            builder.CloseElement();
        }
        builder.CloseElement();

        builder.CloseElement();
        builder.AddMarkupContent(40, "\r\n        ");

        builder.OpenElement(41, "div");
        builder.AddAttribute(42, "class", "bt-modal-footer");
        builder.OpenElement(43, "button");
        builder.AddAttribute(44, "type", "button");
        builder.AddAttribute(45, "class", "btn btn-secondary");
        builder.AddAttribute(46, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Close));
        builder.AddContent(47, L["Cancel"].Value);
        builder.CloseElement();
        builder.AddMarkupContent(48, "\r\n            ");
        builder.OpenElement(49, "button");
        builder.AddAttribute(50, "type", "submit");
        builder.AddAttribute(51, "class", "btn btn-primary");
        builder.OpenComponent<Icon>(52);
        builder.AddComponentParameter(53, "Name", "check");
        builder.CloseComponent();
        builder.AddContent(54, " ");
        builder.AddContent(55, L["Save changes"].Value);
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// When the competitor is not found, this returns at once, leaving the dialog closed and
    /// earlier data in place.
    /// </summary>
    public async Task Open(int throwerId)
    {
        var data = await CompetitionThrowerService.GetByIdAsync(throwerId);
        if (data == null) return;

        thrower = data;
        var disciplines = await DisciplineService.GetAllDisciplinesAsync(thrower.CompetitionId);
        var scores = await ResultService.GetScoresAsync(thrower.Id);

        // Disciplines without a stored score get null, so each discipline of the competition gets
        // one row, in the order DisciplineService returns them.
        EditableScores = disciplines.Select(discipline => new EditableScore
        {
            DisciplineId = discipline.Id,
            DisciplineName = discipline.Name,
            HasDecimalPoints = discipline.HasDecimalPoints,
            HasPositionsInsteadPoints = discipline.HasPositionsInsteadPoints,
            Score = scores.TryGetValue(discipline.Id, out var score) ? score : null,
        }).ToList();

        IsOpen = true;
        // Open is called from outside, not through an event of this component, so the rerender is
        // requested explicitly.
        StateHasChanged();
    }

    private async Task Close()
    {
        // IsOpen is already false when the parent's close handler runs.
        IsOpen = false;
        await OnClose.InvokeAsync();
    }

    private async Task SaveChanges()
    {
        // ToDictionary throws if two disciplines share an id.
        var throwerScores = new ThrowerScores
        {
            ThrowerId = thrower.Id,
            Scores = EditableScores.ToDictionary(es => es.DisciplineId, es => es.Score)
        };
        // Saving closes the dialog but does not raise OnClose; only OnSave is invoked.
        IsOpen = false;
        await OnSave.InvokeAsync(throwerScores);
    }
}
