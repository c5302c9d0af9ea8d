/*
 * Forwards item selection, placeability and position from the isometric view to every popup panel
 * under this object, and exposes the building selection panel and the info-bubble prefab.
 */
using PearlsPeril.Shared;
using UnityEngine;

namespace PearlsPeril.Island
{
	public class IslandIsoUIController : ContextBehaviour
	{
#pragma warning disable 649
		[SerializeField] private PanelSelectionBuildings panelSelectionBuildings;
		[SerializeField] private PanelInfoBubble prefabInfoBubble;
		[SerializeField] private CanvasGroup tooltipCanvasGroup;
#pragma warning restore 649
		private IIsoPopupPanel[] popups;

		///<summary> A canvasgroup that will always be parent of a an info bubble </summary>
		public CanvasGroup TooltipCanvasGroup
		{
			get { return tooltipCanvasGroup; }
		}

		public PanelInfoBubble PrefabInfoBubble
		{
			get
			{
				return prefabInfoBubble;
			}
		}

		private IIsoPopupPanel[] Popups
		{
			get
			{
				if(popups == null)
					popups = GetComponentsInChildren<IIsoPopupPanel>(true);
				return popups;
			}
		}

		public PanelSelectionBuildings PanelSelectionBuildings
		{
			get { return panelSelectionBuildings; }
		}

		public void HandleItemSelected(bool isSelected, IsoItem item)
		{
			foreach(IIsoPopupPanel popup in Popups)
			{
				popup.HandleItemSelected(isSelected, item);
			}
		}

		public void SetPlaceable(bool placeable)
		{
			foreach(IIsoPopupPanel popup in Popups)
			{
				popup.SetPlaceable(placeable);
			}
		}

		public void SetPosition(Vector3 position)
		{
			foreach(IIsoPopupPanel popup in Popups)
			{
				popup.SetPosition(position);
			}
		}

		void Start()
		{
			Context.Inject(this);
		}
	}
}
