/*
 * Shows the text entries for the selected competition's local language and lets them be edited.
 * LoadAsync looks up the competition, keeps its local language, then fetches the translations in
 * that language. EditTranslation sets that language on the chosen row and passes the row to the
 * edit dialog.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using CompetitionManager.Components.Shared;
using CompetitionManager;
using System.Collections.Generic;
using Microsoft.AspNetCore.Components.Web;
using CompetitionManager.Data;
using CompetitionManager.Services;

namespace CompetitionManager.Components.Pages;

public partial class TranslationsList : CompetitionPageBase
{
    [Inject] private IStringLocalizer<SharedResource> L { get; set; } = null!;
    [Inject] private CompetitionService CompetitionService { get; set; } = null!;
    [Inject] private TranslationService TranslationService { get; set; } = null!;

    private TranslationEditModal? translationEditModal;
    private List<Translation>? translations;
    private Translation currentTranslation = new Translation();
    private string localLanguage = "";

    protected override async Task LoadAsync()
    {
        var competition = await CompetitionService.GetCompetitionByIdAsync(SelectedCompetitionId);
        // If no competition is found, the language falls back to an empty string rather than null.
        localLanguage = competition?.LocalLanguage ?? "";
        translations = await TranslationService.GetTranslationsByLanguageAsync(localLanguage);
    }

    private void EditTranslation(Translation tr)
    {
        currentTranslation = tr;
        // The language is set before opening, so the dialog receives it with the row.
        currentTranslation.LocalLanguage = localLanguage;
        // If the dialog reference has not been captured yet, the click does nothing.
        translationEditModal?.Open(currentTranslation);
    }
}
