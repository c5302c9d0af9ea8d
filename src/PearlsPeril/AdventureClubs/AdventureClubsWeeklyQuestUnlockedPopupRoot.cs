/*
 * Adds no members, so this scene root inherits all of its behaviour from ABaseSceneRoot.
 */
namespace PearlsPeril.AdventureClubs
{
	public class AdventureClubsWeeklyQuestUnlockedPopupRoot : ABaseSceneRoot
	{
	}
}
