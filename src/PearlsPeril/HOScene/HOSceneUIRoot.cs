/*
 * Wraps the in-scene view behind IHOSceneUIRoot and exposes the view and the camera of the first
 * child canvas. It hides the view on game over and resets and reshows it on replay, while the back
 * button opens the pause screen.
 */
using PearlsPeril.Shared;
using Alsanor.MinMVC;

namespace PearlsPeril.HOScene
{
    /**
     * Panel for displaying locations, clue, timer, and hint buttons.
     * Send HO events to HOScene controller.
     */
    public class HOSceneUIRoot : AGameSceneUIRoot, IHOSceneUIRoot
    {
        public HOSceneUIView uiView;

        public IHOSceneUIView UIView => uiView;

        public UnityEngine.Camera GetCamera()
        {
            // Returns the world camera of the first Canvas found on this object or its children.
            return GetComponentInChildren<UnityEngine.Canvas>().worldCamera;
        }

        public void HandleGameOver(HOSceneModel model)
        {
            uiView.SetClueText(null);
            uiView.gameObject.SetActive(false);
        }

        public void HandleReplay()
        {
            uiView.ResetUI();
            uiView.gameObject.SetActive(true);

            // Back handling is switched on again after the view is reset.
            ActivateBackButton();
        }
		
        protected override void HandleBackButton()
        {
            var back = sceneManager.Get<HOScenePauseUIRoot>();
            back.Show();
        }
    }
}
