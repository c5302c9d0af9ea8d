using UnityEngine;
using PearlsPeril.Shared;

namespace PearlsPeril.Island
{
	/// <summary>
	/// A panel beside the selected item: it shows itself for the items its ShouldShow accepts and
	/// hides again when the selection goes.
	/// </summary>
	public abstract class AIsoPopupPanel : ContextBehaviour, IIsoPopupPanel
	{
		protected IsoItem isoItem;

		public IsoItem Item
		{
			get { return isoItem; }
		}

		protected abstract bool ShouldShow(IsoItem isoItem);

		/// <summary>
		/// Injected on activation, since panels start inactive and are first shown by a selection.
		/// </summary>
		protected virtual void Awake()
		{
			Context.Inject(this);
		}

		/// <summary>
		/// A panel that starts without an item hides itself.
		/// </summary>
		protected virtual void Start()
		{
			if (isoItem == null)
			{
				gameObject.SetActive(false);
			}
		}

		public virtual void HandleItemSelected(bool isSelected, IsoItem isoItem)
		{
			if (isSelected && isoItem != null && ShouldShow(isoItem))
			{
				this.isoItem = isoItem;
				gameObject.SetActive(true);
			}
			else
			{
				Clear();
			}
		}

		public virtual void Clear()
		{
			isoItem = null;
			gameObject.SetActive(false);
		}

		public void SetPosition(Vector3 worldPosition)
		{
			transform.position = worldPosition;
		}

		public void SetPlaceable(bool placeable)
		{
			OnPlaceableChanged(placeable);
		}

		protected virtual void OnPlaceableChanged(bool placeable)
		{
		}
	}
}
