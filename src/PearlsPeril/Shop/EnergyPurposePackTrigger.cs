/*
 * Trigger that is pending while EnergyManager holds an energy purpose pack offer. When fired, it
 * loads the purpose pack screen, shows it with the island tracking source, waits until that screen
 * is destroyed and only then signals completion.
 */
using System.Collections;
using PearlsPeril.GameState;
using PearlsPeril.Tracking;
using Alsanor.Coroutines;
using Alsanor.MinMVC;
using Alsanor.TriggerManager;

namespace PearlsPeril.Shop
{
    public class EnergyPurposePackTrigger : ATrigger
    {
        [Inject]
        public EnergyManager energyManager;

        public override void Trigger()
        {
            StartCoroutine(ShowEnergyPurposePackOffer());
        }

        public override bool IsPending
        {
            // Pending depends only on whether an offer is present.
            get { return energyManager.EnergyPurposePackOffer != null; }
        }

        IEnumerator ShowEnergyPurposePackOffer()
        {
            Wooroutine<PurposePackUIRoot> root = sceneManager.LoadScene<PurposePackUIRoot>();
            yield return root;

            PurposePackUIRoot purposePackUIRoot = root.ReturnValue;
            purposePackUIRoot.Show(TrackingSource.FROM_ISLAND);
            // Completion is signalled only after the screen is destroyed, so the trigger counts as
            // running while the screen is open.
            yield return root.ReturnValue.onDestroyedSignal.Await();
            CompletedSignal.Dispatch();
        }
    }
}
