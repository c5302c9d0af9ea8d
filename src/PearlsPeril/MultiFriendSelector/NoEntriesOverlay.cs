namespace PearlsPeril.MultiFriendSelector
{
	using Alsanor.MinMVC;
	using PearlsPeril.Localization;
	using PearlsPeril.Shared;
	using TMPro;

	public class NoEntriesOverlay : ContextBehaviour
	{
		[Inject] public ILocalizationService localization;

		[UnityEngine.SerializeField] private TextMeshProUGUI label;

		private void Awake()
		{
			Context.Inject(this);
		}

		// Shown only when there is nothing to list; an empty key leaves the text empty.
		public void InitOverlay(bool noTotalRequests, string tkey)
		{
			gameObject.SetActive(noTotalRequests);
			label.text = string.IsNullOrEmpty(tkey) ? string.Empty : localization.GetText(tkey);
		}
	}
}
