/*
 * Scene root for the inventory tutorial UI, with no behaviour of its own.
 */
using PearlsPeril.Shared;
using UnityEngine.UI;

namespace PearlsPeril.Island
{
	public class InventoryTutorialUIRoot : ABaseSceneRoot
	{
	}
}
