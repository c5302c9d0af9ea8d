/*
 * Runs the inventory tutorial once the player has at least 150 badges, has not seen it and has not
 * unlocked the inventory. Trigger starts a coroutine that shows the tutorial scene and waits for
 * it to be destroyed. It then highlights the inventory button with an overlay arrow, unlocks the
 * inventory and waits for the inventory scene. Only then does it record the tutorial as seen,
 * unload the overlay and dispatch completion.
 */
using System.Collections;
using MinMVC;
using UnityEngine;
using UnityEngine.UI;
using Alsanor.Coroutines;
using Alsanor.Signals;
using PearlsPeril.GameState;
using PearlsPeril.GameStateServices;
using PearlsPeril.Tutorial;

#pragma warning disable 169

namespace PearlsPeril.Island
{
    public class InventoryPopupTrigger : Alsanor.TriggerManager.ATrigger
    {
        const int BADGES_TO_UNLOCK = 150;

        [Inject]
        public ResourceManager resourceManager;

        [Inject] 
        public IsoItemManager isoItemManager;

        [Inject] 
        public IGameStateService gameStateService;

        [SerializeField]
        Button buttonInventory;

        public override bool IsPending
        {
            get { return NeedsTutorial; }
        }

        public override bool IsFinal
        {
            get { return true; }
        }

        bool NeedsTutorial
        {
            get
            {
                // All three must hold; e.g. 150 badges with the tutorial unseen but the inventory
                // already unlocked leaves the trigger not pending.
                return resourceManager.Badges >= BADGES_TO_UNLOCK
                && !gameStateService.data.HasSeenInventoryTutorial
                && !gameStateService.data.iso_item_inventory.unlocked;
            }
        }

        public override void Trigger()
        {
            StartCoroutine(TutorialRoutine());
        }

        IEnumerator TutorialRoutine()
        {
            var scene = sceneManager.LoadScene<InventoryTutorialUIRoot>();
            yield return scene;

            yield return scene.ReturnValue.OnDestroyedSignal.Await();
             
            var coLoad = sceneManager.LoadScene<TutorialOverlayRoot>();
            yield return coLoad;

            var overlay = coLoad.ReturnValue;
            overlay.ShowElement(buttonInventory.gameObject, null, new TutorialArrowInstruction(true, ArrowManager.ArrowOrientation.TopToBottom));
            yield return AwaitSignal.WaitFor(overlay.elementReleasedSignal);

            // Guarded so an inventory that is already unlocked is not unlocked a second time.
            if (!gameStateService.data.iso_item_inventory.unlocked)
            {
                isoItemManager.UnlockInventory();
            }

            yield return sceneManager.Await<IslandInventoryRoot>();

            // The seen flag is written only after the inventory scene was reached, so a routine
            // stopped earlier leaves it unset.
            gameStateService.data.MarkInventoryTutorialAsSeen();
            sceneManager.Unload<TutorialOverlayRoot>();

            CompletedSignal.Dispatch();
        }
    }
}
