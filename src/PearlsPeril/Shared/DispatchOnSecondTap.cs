/*
 * Arms on a first release of Fire1 and, while armed, dispatches ExecuteSignal on each further
 * release. ActiveSignal reports true when the window opens and false when it closes
 * SecondsForSecondTap seconds later.
 */
using System.Collections;
using UnityEngine;
using Alsanor.Signals;

namespace PearlsPeril.Shared {
    public class DispatchOnSecondTap : MonoBehaviour
    {
        public PPSignal ExecuteSignal = new PPSignal();
        public PPSignal<bool> ActiveSignal = new PPSignal<bool>();
        public int SecondsForSecondTap = 3;

        private bool readyToSkip;

        private void Update() {
            if (Input.GetButtonUp("Fire1")) {
                if (readyToSkip) {
                    ExecuteSignal.Dispatch();
                } else {
                    // Taps inside the window don't restart it, so the window always ends
                    // SecondsForSecondTap seconds after the tap that opened it.
                    StartCoroutine(SetReadyToSkipRoutine());
                }
            }
        }

        private IEnumerator SetReadyToSkipRoutine() {
            readyToSkip = true;
            ActiveSignal.Dispatch(true);
            yield return new WaitForSeconds(SecondsForSecondTap);
            ActiveSignal.Dispatch(false);
            readyToSkip = false;
        }
    }
}
