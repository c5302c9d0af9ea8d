/*
 * Shows why creating a club is locked. If Facebook user data exists, it shows a message with the
 * number of badges needed. Otherwise it shows a Facebook-connect prompt and a button. Clicking
 * that button blocks interaction on the adventure clubs UI root, if one is loaded.
 */
using UnityEngine;
using UnityEngine.UI;
using PearlsPeril;
using PearlsPeril.Shared;
using PearlsPeril.Localization;
using Alsanor.MinMVC;

namespace PearlsPeril.AdventureClubs.ClubCreation
{
    public class AdventureClubsClubCreationLockedView : ContextBehaviour
    {
        [Inject]
        public ILocalizationService localization;
        [Inject]
        public AdventureClubsService adventureClubsService;
        [Inject]
        public FacebookService facebookService;
        [Inject]
        public Alsanor.UnityFramework.ISceneManager sceneManager;

        [SerializeField]
        private Button fbButton;
        [SerializeField]
        private TMPro.TextMeshProUGUI descriptionLabel;

        private void Awake()
        {
            Context.Inject(this);
        }

        private void OnDisable()
        {
            // The listener is added in Start only when the button is switched on, so removal is
            // tied to the button being active and enabled.
            if (fbButton.IsActive())
            {
                fbButton.onClick.RemoveListener(HandleOnClickConnect);
            }
        }

        private void Start()
        {
            // The badge-count text is used only for users with Facebook data; the service's
            // ClubCreationBadgesNeeded fills its badge_count parameter.
            descriptionLabel.text = facebookService.HasUserData
                ? localization.GetText("popup.families.unlock3", new LocaParam("badge_count", adventureClubsService.ClubCreationBadgesNeeded.ToString()))
                : localization.GetText("popup.families.create.facebook");

            // Only users without Facebook data get the visible button and its click listener.
            if (!facebookService.HasUserData)
            {
                fbButton.gameObject.SetActive(true);
                fbButton.onClick.AddListener(HandleOnClickConnect);
            }
        }

        private void HandleOnClickConnect()
        {
            var adventureClubsUIRoot = sceneManager.Get<AdventureClubsUIRoot>();

            // When no AdventureClubsUIRoot is loaded, the click does nothing.
            if (adventureClubsUIRoot != null)
            {
                adventureClubsUIRoot.BlockInteraction(true);
            }
        }
    }
}
