using Alsanor.Signals;
using PearlsPeril.Island.IsoItems;
using UnityEngine;
using UnityEngine.EventSystems;

namespace PearlsPeril.Shared.Iso
{
	/// <summary>
	/// A feature's building on the player's island, pressed like a button: a click dispatches
	/// onButtonClick and hovering draws the sprite's outline.
	/// </summary>
	public class FeatureIsoButton : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler
	{
		[SerializeField]
		private SpriteRenderer spriteRenderer;

		private SpriteOutlineRenderer outlineRenderer;

		public readonly PPSignal onButtonClick = new PPSignal();

		public PPSignal OnButtonClick
		{
			get { return onButtonClick; }
		}

		public void ToggleOutline(bool visible)
		{
			if (outlineRenderer == null)
			{
				outlineRenderer = new SpriteOutlineRenderer(spriteRenderer);
				outlineRenderer.Reset();
			}

			if (visible)
			{
				outlineRenderer.DrawOutline();
			}
			else
			{
				outlineRenderer.ClearOutline();
			}
		}

		public void OnPointerClick(PointerEventData eventData)
		{
			onButtonClick.Dispatch();
		}

		public void OnPointerEnter(PointerEventData eventData)
		{
			ToggleOutline(true);
		}

		public void OnPointerExit(PointerEventData eventData)
		{
			ToggleOutline(false);
		}
	}
}
