/*
 * Turns clicks on the landing page's OK button into the public OnOKButtonSignal, so other code can
 * listen to the signal instead of the button.
 */
using PearlsPeril.Shared;
using Shared.Scripts.DataStructures;
using UnityEngine;
using UnityEngine.UI;
using Alsanor.Signals;

namespace PearlsPeril.AdventureClubs.Scripts.LandingPage {
    public class AdventureClubsLandingPageView : ContextBehaviour {
        [SerializeField]
        private Button okButton;

        public readonly PPSignal OnOKButtonSignal = new PPSignal();
        private readonly DisposableList subscribers = new DisposableList();

        private void Awake ()
        {
            subscribers.Add(okButton.onClick.AddDisposableListener(() => {
                OnOKButtonSignal.Dispatch();
            }));
        }

        private void OnDestroy ()
        {
            // Releases the button listener. Listeners on OnOKButtonSignal are not removed here.
            subscribers.Dispose();
        }
    }
}
