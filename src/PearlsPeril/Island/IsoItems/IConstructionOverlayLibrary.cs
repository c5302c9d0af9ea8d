/*
 * Looks up sprite data by an int size, with id defaulting to 0.
 */
using UnityEngine;

namespace PearlsPeril.Island.IsoItems
{
	public interface IConstructionOverlayLibrary
	{
		IsoItemSpriteData GetOverlay(int size, int id = 0);
	}
}
