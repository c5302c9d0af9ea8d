/*
 * Declares a scene root that adds nothing to ABaseSceneRoot.
 */
namespace PearlsPeril.Island
{
	public class BuildingInventoryTutorialUIRoot : ABaseSceneRoot
	{
	}
}
