/*
 * Shows a settings toggle for challenge mode and keeps its label in step with it. The toggle's
 * state is stored inverted, as the automatedHintsOn player preference. The whole container stays
 * hidden when the hints feature is disabled, and then no listener is attached.
 */
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using PearlsPeril.Shared;
using PearlsPeril.GameState;
using PearlsPeril.Localization;
using PearlsPeril.GameScenes;
using Alsanor.MinMVC;

namespace PearlsPeril.HOScene
{
    public class SettingsAutomatedHintsView : ContextBehaviour
    {
        [SerializeField]
        GameObject containerObject;

        [SerializeField]
        Toggle challengeModeToggle;

        [SerializeField]
        TMP_Text toggleLabel;

        #region injects
        [Inject, UsedImplicitly]
        public IPlayerPrefsService playerPrefsService;

        [Inject, UsedImplicitly]
        public IHintsService hintsService;

        [Inject, UsedImplicitly]
        public ILocalizationService localizationService;
        #endregion

        void Awake()
        {
            Context.Inject(this);
        }

        void Start()
        {
            bool featureEnabled = hintsService.IsFeatureEnabled;

            containerObject.SetActive(featureEnabled);

            if(featureEnabled)
            {
                // The saved state is applied before the listener is attached, so loading it does
                // not trigger a save. The toggle is on when automated hints are off.
                challengeModeToggle.isOn = !playerPrefsService.Data.settings.automatedHintsOn;
                challengeModeToggle.onValueChanged.AddListener(ToggleChallengeMode);
                UpdateLabel();
            }
        }

		void ToggleChallengeMode(bool challengeModeEnabled)
        {
            // Saves the inverse of the toggle: turning challenge mode on saves automatedHintsOn as
            // false.
            playerPrefsService.Save(data => data.settings.automatedHintsOn = !challengeModeEnabled);

            UpdateLabel();
        }

        void UpdateLabel()
        {
            // The label follows the toggle: when it is on (challenge mode, no automated hints),
            // the .on text is used.
            string locaId = (challengeModeToggle.isOn) ?
                "automatedhints.body.on" :
                "automatedhints.body.off";
            toggleLabel.text = localizationService.GetText(locaId);
        }
    }
}
