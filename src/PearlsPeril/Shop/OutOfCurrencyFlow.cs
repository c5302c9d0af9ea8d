/*
 * Shows the out-of-currency screen for a missing resource and waits for it to close. Trigger
 * stores the resource, tracking source, optional object and item config in fields, then starts a
 * coroutine. That coroutine hides the object, loads and shows the screen, waits for the screen's
 * disabled signal and then reactivates the object. Callers can yield on the returned Coroutine to
 * wait until the screen has closed.
 */
using UnityEngine;
using Alsanor.Coroutines;
using PearlsPeril.GameState;
using PearlsPeril.Tracking;
using PearlsPeril.Island;
using Alsanor.MinMVC;
using Alsanor.UnityFramework;
using System.Collections;
using Alsanor.Signals;

namespace PearlsPeril.Shop
{
    public class OutOfCurrencyFlow
    {
        Resource missingResource;

        GameObject objectToActivate;

        TrackingSource paymentDetailsTrackingSource;

        IsoItemConfig isoItemConfig;

        [Inject]
        public IWooroutineRunner wooroutineRunner;

        [Inject]
        public ISceneManager sceneManager;

        public Coroutine Trigger(Resource missingResource, TrackingSource paymentDetailsTrackingSource, GameObject objectToActivate = null, IsoItemConfig isoItemConfig = null)
        {
            this.missingResource = missingResource;
            this.objectToActivate = objectToActivate;
            this.paymentDetailsTrackingSource = paymentDetailsTrackingSource;
            this.isoItemConfig = isoItemConfig;

            return TriggerFlow();
        }

        Coroutine TriggerFlow()
        {
            return wooroutineRunner.StartCoroutine(ShowOutOfCurrencyUIRoutine());
        }

        IEnumerator ShowOutOfCurrencyUIRoutine()
        {
            // Unity's object truth check also treats a destroyed object as absent, so a destroyed
            // object is skipped.
            if (objectToActivate)
            {
                objectToActivate.SetActive(false);
            }

            Wooroutine<OutOfCurrencyUIRoot> outOfCurrencyRoutine = sceneManager.LoadSceneAndAwaitInitialization<OutOfCurrencyUIRoot>();
            yield return outOfCurrencyRoutine;

            // The fields are read only after the scene has loaded, so a second Trigger call before
            // then replaces the values this run shows.
            outOfCurrencyRoutine.ReturnValue.Show(missingResource.Id, missingResource.Amount, paymentDetailsTrackingSource, isoItemConfig);
            yield return AwaitSignal.WaitFor(outOfCurrencyRoutine.ReturnValue.onDisabledSignal);
            if (objectToActivate)
            {
                objectToActivate.SetActive(true);
            }
        }
    }
}
