/*
 * Renders a dropdown of the competitions the signed-in user may see, writes the chosen id into the
 * shared CompetitionStateService and mirrors it in browser localStorage. On initialization it
 * subscribes to the service's change event and loads the list. After the first render it reads the
 * stored id and applies the selection again. ApplySelectionAsync picks the selected id whenever
 * the list or the stored value changes, and any storage error turns off further storage use for
 * the rest of the component's life.
 */
using CompetitionManager.Data;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using System.Globalization;

namespace CompetitionManager.Components.Shared
{
    public class CompetitionDropdown : ComponentBase, IDisposable
    {
        /// <summary>
        /// The localStorage key holding the selected id, written as an invariant-culture integer
        /// string.
        /// </summary>
        private const string SelectedCompetitionStorageKey = "competitionmanager.selectedCompetitionId";
        private List<Competition> competitions = new();
        /// <summary>
        /// Id last read from or written to localStorage, or null if there is none;
        /// ApplySelectionAsync prefers it over the current shared selection.
        /// </summary>
        private int? persistedCompetitionId;
        /// <summary>
        /// Stays false until the first OnAfterRenderAsync, so the load started in
        /// OnInitializedAsync makes no storage calls; it is set back to false after any
        /// JSException.
        /// </summary>
        private bool canUseBrowserStorage;

        [Inject] private IJSRuntime JSRuntime { get; set; } = default!;
        [Inject] private IStringLocalizer<SharedResource> L { get; set; } = default!;
        [Inject] private AuthenticationStateProvider AuthenticationStateProvider { get; set; } = default!;
        [Inject] private CompetitionService CompetitionService { get; set; } = default!;
        [Inject] private CompetitionStateService CompetitionState { get; set; } = default!;
        [Inject] private NavigationManager NavigationManager { get; set; } = default!;

        private string errorMessage = string.Empty;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Treats a null list like an empty one, so the select is disabled and shows only the
            // placeholder option.
            var noCompetitions = competitions == null || competitions.Count == 0;

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "bt-comp-picker");

            builder.OpenElement(2, "label");
            builder.AddAttribute(3, "for", "bt-competition");
            builder.AddContent(4, L["Competition"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(5, "\r\n    ");

            builder.OpenElement(6, "select");
            builder.AddAttribute(7, "id", "bt-competition");
            builder.AddAttribute(8, "class", "form-select");
            // When there are no competitions the shared state is 0, which matches no option.
            builder.AddAttribute(9, "value", CompetitionState.SelectedCompetitionId);
            builder.AddAttribute(10, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnSelectionChange));
            builder.AddAttribute(11, "disabled", noCompetitions);

            if (noCompetitions)
            {
                // The placeholder is both disabled and selected so the select shows the message
                // but cannot choose it.
                builder.OpenElement(12, "option");
                builder.AddAttribute(13, "disabled");
                builder.AddAttribute(14, "selected");
                builder.AddContent(15, L["No competitions available"].Value);
                builder.CloseElement();
            }
            else
            {
                foreach (var competition in competitions!)
                {
                    builder.OpenElement(16, "option");
                    // The option value is the competition id, which OnSelectionChange parses back
                    // into an int.
                    builder.AddAttribute(17, "value", competition.Id);
                    builder.AddContent(18, competition.Name);
                    builder.CloseElement();
                }
            }

            builder.CloseElement();

            // Any error from a rejected selection is shown below the select until a valid choice
            // or an empty list clears it.
            if (!string.IsNullOrEmpty(errorMessage))
            {
                builder.OpenElement(19, "div");
                builder.AddAttribute(20, "class", "validation-message mt-2");
                builder.AddAttribute(21, "role", "alert");
                builder.AddContent(22, errorMessage);
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        /// <summary>
        /// The handler added here is removed in Dispose, so the service does not keep calling a
        /// discarded component.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            // Subscribe to changes from other components
            CompetitionService.OnCompetitionsChanged += HandleCompetitionsChanged;

            // Load initial list
            await LoadCompetitionsAsync();
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                canUseBrowserStorage = true;
                // Reading storage here also reapplies the selection, because the earlier load ran
                // before storage could be used.
                await RestorePersistedSelectionAsync();
            }
        }

        private async Task LoadCompetitionsAsync()
        {
            var authState = await AuthenticationStateProvider.GetAuthenticationStateAsync();
            var user = authState.User;
            competitions = await CompetitionService.GetVisibleCompetitionsAsync(user);

            // On the first load persistedCompetitionId is still null and storage is off, so this
            // only settles the in-memory selection.
            await ApplySelectionAsync();
        }

        public void Dispose()
        {
            CompetitionService.OnCompetitionsChanged -= HandleCompetitionsChanged;
        }

        private async Task OnSelectionChange(ChangeEventArgs e)
        {
            // A missing or non-numeric value sets the error and leaves the selection unchanged.
            if (!int.TryParse(e.Value?.ToString(), out var competitionId))
            {
                errorMessage = L["Invalid competition selection."];
                return;
            }

            // The id must be in the loaded list; if the list has changed since the options were
            // rendered, the choice is rejected.
            if (competitions?.Any(c => c.Id == competitionId) == true)
            {
                CompetitionState.SelectedCompetitionId = competitionId;
                persistedCompetitionId = competitionId;
                errorMessage = string.Empty;
                await PersistSelectionAsync(competitionId);
            }
            else
            {
                errorMessage = L["Invalid competition selection."];
                // do NOT reload the whole list here  HandleCompetitionsChanged owns that
            }
        }

        private void HandleCompetitionsChanged()
        {
            // Called from a non-Blazor context (CompetitionService.OnCompetitionsChanged event)
            // So we must use InvokeAsync to safely re-render and load competitions on the Blazor thread
            _ = InvokeAsync(async () =>
            {
                await LoadCompetitionsAsync();
                // The event does not come from a UI interaction, so Blazor will not re-render the
                // component unless StateHasChanged is called here.
                StateHasChanged();
            });
        }

        private async Task ApplySelectionAsync()
        {
            if (competitions == null || competitions.Count == 0)
            {
                // 0 stands for no selection, and the stored key is removed so a stale id is not
                // restored later.
                CompetitionState.SelectedCompetitionId = 0;
                persistedCompetitionId = null;
                await PersistSelectionAsync(null);
                errorMessage = string.Empty;
                return;
            }

            var currentSelection = CompetitionState.SelectedCompetitionId;
            var existsCurrent = competitions.Any(c => c.Id == currentSelection);
            // Example: ids [3, 7], stored 9 and current 7 gives existsPersisted false and
            // existsCurrent true, so 7 is chosen; with current 0 the first id, 3, is chosen.
            var existsPersisted = persistedCompetitionId.HasValue && competitions.Any(c => c.Id == persistedCompetitionId.Value);

            int nextSelection;
            if (existsPersisted)
            {
                nextSelection = persistedCompetitionId!.Value;
            }
            else if (existsCurrent && currentSelection != 0)
            {
                nextSelection = currentSelection;
            }
            else
            {
                nextSelection = competitions[0].Id;
            }

            // The shared state is written only when the chosen id differs from its current value.
            if (CompetitionState.SelectedCompetitionId != nextSelection)
                CompetitionState.SelectedCompetitionId = nextSelection;

            // Remembering the chosen id makes later reloads keep it while it is still in the list.
            persistedCompetitionId = nextSelection;
            await PersistSelectionAsync(nextSelection);
        }

        private async Task RestorePersistedSelectionAsync()
        {
            if (!canUseBrowserStorage)
                return;

            try
            {
                var persistedValue = await JSRuntime.InvokeAsync<string?>("localStorage.getItem", SelectedCompetitionStorageKey);
                // A missing or unparsable stored value becomes null, so ApplySelectionAsync falls
                // back to the current or first competition.
                persistedCompetitionId = int.TryParse(persistedValue, out var parsedId) ? parsedId : null;
            }
            catch (JSException)
            {
                // Storage is turned off for later calls and no selection is applied from it.
                canUseBrowserStorage = false;
                persistedCompetitionId = null;
                return;
            }

            await ApplySelectionAsync();
            // OnAfterRenderAsync does not trigger another render, so the restored selection is
            // shown only after this explicit call.
            await InvokeAsync(StateHasChanged);
        }

        private async Task PersistSelectionAsync(int? competitionId)
        {
            if (!canUseBrowserStorage)
                return;

            try
            {
                // A null id clears the key instead of storing an empty value.
                if (competitionId.HasValue)
                    await JSRuntime.InvokeVoidAsync("localStorage.setItem", SelectedCompetitionStorageKey, competitionId.Value.ToString(CultureInfo.InvariantCulture));
                else
                    await JSRuntime.InvokeVoidAsync("localStorage.removeItem", SelectedCompetitionStorageKey);
            }
            catch (JSException)
            {
                // The error is swallowed and storage use stops, but the in-memory selection is
                // kept.
                canUseBrowserStorage = false;
            }
        }
    }
}
