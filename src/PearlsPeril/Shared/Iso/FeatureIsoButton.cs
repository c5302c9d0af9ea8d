using UnityEngine;
using UnityEngine.EventSystems;
using Alsanor.Signals;

namespace PearlsPeril.Shared.Iso
{
	/// <summary>
	/// A feature's building on the island (clubs, tournament, collections...): a tap on it
	/// dispatches onButtonClick, and hovering its tooltip outlines it.
	/// </summary>
	public class FeatureIsoButton : MonoBehaviour, IPointerClickHandler
	{
		public readonly PPSignal onButtonClick = new PPSignal();

		[SerializeField] private GameObject outline;

		public void OnPointerClick(PointerEventData eventData)
		{
			onButtonClick.Dispatch();
		}

		public void ToggleOutline(bool active)
		{
			outline.SetActive(active);
		}
	}
}
