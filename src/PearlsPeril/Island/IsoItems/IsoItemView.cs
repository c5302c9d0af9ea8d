/*
 * Holds an iso item's main renderer, animation and construction overlays. It dispatches
 * OnViewInitialized from Unity's Start, so a listener runs only once the view is live. It also
 * applies one sorting layer to the main and animation renderers together.
 */
using UnityEngine;
using Alsanor.Signals;

namespace PearlsPeril.Island.IsoItems
{
	public class IsoItemView : MonoBehaviour
	{
		public readonly PPSignal OnViewInitialized = new PPSignal();

		[SerializeField]
		public ConstructionOverlay constructionOverlay;

		[SerializeField]
		public SpriteAnimator spriteAnimator;

		[SerializeField]
		public SpriteRenderer spriteRenderer;

		string defaultSortingLayerName;
		string sortingLayerName;

		public string SortingLayerName
		{
			set {
				if (defaultSortingLayerName == null)
				{
					// The first layer ever set is kept as the default and is not overwritten
					// later.
					defaultSortingLayerName = value;
				}

				sortingLayerName = value;

				// Unity's null checks here skip a renderer or animator that is missing or
				// destroyed.
				if (spriteRenderer)
				{
					spriteRenderer.sortingLayerName = sortingLayerName;
				}

				if (spriteAnimator)
				{
					spriteAnimator.SpriteRenderer.sortingLayerName = sortingLayerName;
				}
			}
		}

		public Sprite Sprite
		{
			get { return spriteRenderer.sprite; }
			set { spriteRenderer.sprite = value; }
		}

		void Start()
		{
			OnViewInitialized.Dispatch();
		}
	}
}
