/*
 * The namespace that ResultDto and ThrowerService import; the pages themselves live in
 * CompetitionManager.Components.Pages.
 */
namespace CompetitionManager.Pages
{
}
