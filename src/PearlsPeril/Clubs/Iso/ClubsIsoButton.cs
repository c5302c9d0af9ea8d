/*
 * Shows the clubs button only when the game data has a non-zero family_id, deciding once in Awake
 * after injection, and subscribes its click handler when shown.
 */
using UnityEngine;
using PearlsPeril.Shared;
using PearlsPeril.Shared.Iso;
using PearlsPeril.GameStateServices;


namespace PearlsPeril.Clubs.Iso
{
	public class ClubsIsoButton : ContextBehaviour
	{
		[SerializeField]
		private FeatureIsoButton featureIsoButton;

		[MinMVC.Inject]
		public IGameStateService gameDataService;

		public bool IsVisible
		{
			get { return HasClub; }
		}

        private bool HasClub
        {
            get { return gameDataService.data.family_id == 0 ? false : true; }
        }

		public void ActivateButton(bool isVisible = true)
		{
			gameObject.SetActive(isVisible);
			// Only a visible button subscribes its click handler.
			if (isVisible)
				featureIsoButton.onButtonClick.AddListener(HandleButtonClick);
		}

		void Awake()
		{
			Context.Inject(this);
			ActivateButton(IsVisible);
		}

		void HandleButtonClick()
		{
		}
	}
}
