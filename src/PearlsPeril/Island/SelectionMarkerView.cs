using UnityEngine;

namespace PearlsPeril.Island
{
	/// <summary>
	/// Tile-shaped marker under the selected item, tinted by its placement state.
	/// </summary>
	[RequireComponent(typeof(SpriteRenderer))]
	public class SelectionMarkerView : MonoBehaviour
	{
		public enum PlaceableState { Placeable, Placed, NotPlaceable }

		private static readonly Color[] colors = { Color.green, Color.white, Color.red };

		/// <summary>
		/// One sprite per item width, indexed by width minus one.
		/// </summary>
		[SerializeField]
		private Sprite[] sprites;

		private SpriteRenderer SpriteRenderer
		{
			get { return GetComponent<SpriteRenderer>(); }
		}

		public void Activate(IsoItem isoItem)
		{
			gameObject.SetActive(true);
			if (sprites != null && isoItem.Config.width > 0 && isoItem.Config.width <= sprites.Length)
			{
				SpriteRenderer.sprite = sprites[isoItem.Config.width - 1];
			}
			SetPlaceable(PlaceableState.Placed);
		}

		public void Deactivate()
		{
			gameObject.SetActive(false);
		}

		public void SetPosition(Vector3 worldPosition)
		{
			transform.position = worldPosition;
		}

		public void SetSortingOrder(int sortingOrder)
		{
			SpriteRenderer.sortingOrder = sortingOrder;
		}

		public void SetPlaceable(PlaceableState placeableState)
		{
			SpriteRenderer.color = colors[(int)placeableState];
		}
	}
}
