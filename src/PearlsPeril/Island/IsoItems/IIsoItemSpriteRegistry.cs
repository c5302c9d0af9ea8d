/*
 * Sprite lookups per IsoItem: sprite data, a connectable index, a sprite swap and animation
 * frames, with Init taking an IConstructionOverlayLibrary, which yields the same IsoItemSpriteData
 * type.
 */
using PearlsPeril.Island.Interaction;
using UnityEngine;

namespace PearlsPeril.Island.IsoItems
{
	public interface IIsoItemSpriteRegistry
	{
		void Init(IConstructionOverlayLibrary constructionSpritesLibrary);

		IsoItemSpriteData GetSpriteData(IsoItem isoItem, bool skipConnectableIndex = false);

		int GetConnectableIndex(IsoItem isoItem);

		void SwapIsoItemSprite(IsoItem isoItem);

		Sprite[] GetAnimationFrames(IsoItem isoItem);
	}
}
