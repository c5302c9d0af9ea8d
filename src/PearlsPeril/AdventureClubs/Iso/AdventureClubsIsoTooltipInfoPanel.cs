/*
 * Fills the locked club tooltip's info panel with a fixed title and a body. The body shows the
 * still-locked text when the feature is available and a teaser text when it is not.
 */
using PearlsPeril.Localization;
using PearlsPeril.Shared;
using TMPro;
using UnityEngine;
using Alsanor.MinMVC;

namespace PearlsPeril.AdventureClubs.Iso {
    public class AdventureClubsIsoTooltipInfoPanel : ContextBehaviour {
        [SerializeField]
        private TextMeshProUGUI titel;

        [SerializeField]
        private TextMeshProUGUI body;

        [Inject]
        public ILocalizationService localization;

        [Inject]
        public AdventureClubsService adventureClubsService;

        private void Awake ()
        {
            // Start runs after Awake, so the injected services exist by the time the texts are
            // set.
            Context.Inject(this);
        }

        private void Start ()
        {
            titel.text = localization.GetText("popup.families.families");

            if (adventureClubsService.IsFeatureAvailable) {
                body.text = localization.GetText("popup.families.unlock.locked");
            }
            else {
                body.text = localization.GetText("popup.ios.families.teaser");
            }
        }
    }
}
