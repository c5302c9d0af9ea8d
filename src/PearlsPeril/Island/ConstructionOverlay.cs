/*
 * Shows or hides a sprite layer depending on whether sprite data is passed in, and places the
 * sprite at the data's offset while keeping its own depth.
 */
using PearlsPeril.Island.IsoItems;
using UnityEngine;

namespace PearlsPeril.Island
{
	
	[RequireComponent(typeof(SpriteRenderer))]
	public class ConstructionOverlay : MonoBehaviour
	{
		public SpriteRenderer SpriteRenderer;

		void Awake()
		{
			SpriteRenderer = GetComponent<SpriteRenderer>();
		}

		public void SetSprite(IsoItemSpriteData spriteData)
		{
			// Null data deactivates the whole game object rather than only clearing the sprite.
			var haveSprite = spriteData != null;
			gameObject.SetActive(haveSprite);

			if (haveSprite)
			{
				SpriteRenderer.sprite = spriteData.sprite;
				// Only x and y come from the offset; z is kept so the overlay's depth does not
				// change.
				transform.localPosition = new Vector3(spriteData.offset.x, spriteData.offset.y, transform.localPosition.z);
			}
		}
	}
}
