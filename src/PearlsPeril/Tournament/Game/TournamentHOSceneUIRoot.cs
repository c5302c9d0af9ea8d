/*
 * Scene root for the tournament hidden-object screen. It exposes its view through the shared
 * interface, finds the camera from the canvas, and answers the back button by showing the pause
 * screen.
 */
using Alsanor.UnityFramework;
using PearlsPeril.GameStateServices;
using PearlsPeril.HOScene;
using PearlsPeril.Shared;
using UnityEngine;
using Alsanor.MinMVC;

namespace PearlsPeril.Tournament.Game
{
    public class TournamentHOSceneUIRoot : AGameSceneUIRoot, IHOSceneUIRoot
    {
        public TournamentHOSceneUIView uiView;

        public IHOSceneUIView UIView => uiView;

        public Camera GetCamera()
        {
            // Uses the world camera of the first Canvas found among this object's children.
            return GetComponentInChildren<Canvas>().worldCamera;
        }
        
        protected override void HandleBackButton()
        {
            sceneManager.Get<HOScenePauseUIRoot>().Show();
        }
    }
}
