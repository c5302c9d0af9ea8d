/*
 * Scene root for the Facebook login popup: on start it saves a flag marking the popup as seen, and
 * while enabled the back button closes it, the listener added on enable and removed on disable.
 */
using PearlsPeril.GameState;
using Alsanor.MinMVC;

namespace PearlsPeril.Island
{
    public class FbLoginUIRoot : ABaseSceneRoot
    {
        [Inject]
        public IPlayerPrefsService playerPrefsService;

        void Start()
        {
            playerPrefsService.Save(data =>
            {
                data.playerData.hasSeenFacebookLoginPopup = true;
            }, false);
        }

        protected override void OnEnable()
        {
            onBackButtonSignal.AddListener(CloseView);
            base.OnEnable();
        }

        protected override void OnDisable()
        {
            onBackButtonSignal.RemoveListener(CloseView);
            base.OnDisable();
        }
    }
}
