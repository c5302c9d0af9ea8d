/*
 * Fills the settings screen's two labels once, on Awake, with the stored user id and the build
 * version prefixed with "v". The injected service is only read after Context.Inject has run.
 */
using PearlsPeril.GameState;
using PearlsPeril.Shared;
using Alsanor.MinMVC;
using UnityEngine;
using TMPro;


namespace PearlsPeril.Island {
    public class SettingsVersionAndIdView : ContextBehaviour {

        [SerializeField] private TextMeshProUGUI LabelUserId;
        [SerializeField] private TextMeshProUGUI LabelVersion;

        [Inject]
        public IPlayerPrefsService playerPrefsService;


        void Awake() {
            Context.Inject(this);
            LabelUserId.text = playerPrefsService.Auth.userId;
            LabelVersion.text = "v" + BuildVersion.Instance;
        }


    }
}
