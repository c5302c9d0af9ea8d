/*
 * Popup that sends the player to a teaser's URL. Show must be called with a config entry before
 * the "show more" button is pressed, because the click handler reads that entry's url. Listeners
 * are added on enable and removed on disable, so clicks and the back signal only act while the
 * popup is active.
 */
using PearlsPeril.Config;
using PearlsPeril.GameState;
using Alsanor.MinMVC;
using UnityEngine;
using UnityEngine.UI;


namespace PearlsPeril.Island
{
	public class TeaserPopupRoot : ABaseSceneRoot
	{
		[Inject]
		public IConfigService configService;

		[Inject]
		public IPlayerPrefsService playerPrefsService;

		[SerializeField] private Button showMoreButton;

		private TeaserConfigEntry teaserConfigEntry;

		public void Show(TeaserConfigEntry teaserConfigEntry)
		{
			this.teaserConfigEntry = teaserConfigEntry;
		}

		protected override void OnEnable()
		{
			showMoreButton.onClick.AddListener(HandleShowMoreClick);
			onBackButtonSignal.AddListener(ClosePopup);
			base.OnEnable();
		}

		private void HandleShowMoreClick()
		{
			// Records the teaser as seen under the key "feature_teasure" before the URL opens and
			// the popup closes.
			playerPrefsService.Save((PlayerPrefsData data) => { data.teasersInfo.MarkTeaserAsSeen("feature_teasure"); }, false);
			Application.OpenURL(teaserConfigEntry.url);
			ClosePopup();
		}

		protected override void OnDisable()
		{
			showMoreButton.onClick.RemoveListener(HandleShowMoreClick);
			onBackButtonSignal.RemoveListener(ClosePopup);
			base.OnDisable();
		}

		private void ClosePopup()
		{
			CloseView();
		}

	}
}
