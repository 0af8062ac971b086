/*
 * The namespace that ConfirmationDialog and DisciplineDefinitionEditModal import; its texts are
 * looked up through SharedResource.
 */
namespace CompetitionManager.Resources
{
}
