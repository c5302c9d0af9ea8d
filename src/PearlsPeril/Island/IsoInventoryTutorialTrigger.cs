/*
 * Runs the one-time item inventory tutorial once the player has at least 150 badges, has not seen
 * it and has not unlocked the inventory. The routine shows the intro scene until it is destroyed,
 * then highlights the inventory button in an overlay until the button is released. After that it
 * unlocks the inventory and waits for the inventory scene and its focus signal. Finally it focuses
 * the iso item tab, records the tutorial as seen and signals completion.
 */
using System.Collections;
using PearlsPeril.GameState;
using PearlsPeril.GameStateServices;
using PearlsPeril.Tutorial;
using UnityEngine;
using UnityEngine.UI;
using Alsanor.Coroutines;
using Alsanor.MinMVC;
using Alsanor.Signals;
using Alsanor.TriggerManager;
using Alsanor.UnityFramework;

namespace PearlsPeril.Island
{
  public class IsoInventoryTutorialTrigger : ATrigger
  {
    const int BADGES_TO_UNLOCK = 150;
    [SerializeField]
    Button buttonInventory;

    [Inject]
    public IResourceManager resourceManager;
    [Inject]
    public IIsoItemManager isoItemManager;

    [Inject]
    public IGameStateService gameStateService;

    [Inject]
    public IContext context;

    public override bool IsPending { get { return NeedsTutorial; } }

    public override bool IsFinal { get { return true; } }

    bool NeedsTutorial
    {
      get
      {
        // Example: 149 badges is not pending. Once the inventory is unlocked or the tutorial is
        // marked seen, the trigger stays not pending whatever the badge count.
        return resourceManager.Badges >= BADGES_TO_UNLOCK
            && !gameStateService.GameData.HasSeenInventoryTutorial
            && !gameStateService.GameData.iso_item_inventory.unlocked;
      }
    }

    public override void Trigger ()
    {
      StartCoroutine(TutorialRoutine());
    }

    IEnumerator TutorialRoutine ()
    {
      var scene = sceneManager.LoadScene<InventoryTutorialUIRoot>(true);

      yield return scene;

      yield return scene.ReturnValue.onDestroyedSignal.Await();

      var coLoad = sceneManager.LoadScene<TutorialOverlayRoot>(true);
      yield return coLoad;
      var overlay = coLoad.ReturnValue;

      overlay.ShowElement(buttonInventory.gameObject, null, new TutorialArrowInstruction(true, ArrowManager.ArrowOrientation.TopToBottom, false), false);
      yield return AwaitSignal.WaitFor(overlay.elementReleasedSignal);

      // Prevents a second unlock if the inventory became unlocked while the routine was waiting.
      if (!gameStateService.GameData.iso_item_inventory.unlocked)
      {
        isoItemManager.UnlockIsoItemInventory();
      }

      var awaitSignal = sceneManager.Await<IslandInventoryRoot>();
      yield return awaitSignal;

      var islandInventoryRoot = awaitSignal.ReturnValue;
      yield return AwaitSignal.WaitFor(islandInventoryRoot.focusChangedSignal);

      islandInventoryRoot.FocusOn(InventoryTabType.IsoItems);
      gameStateService.GameData.MarkInventoryTutorialAsSeen();
      sceneManager.Unload<TutorialOverlayRoot>();

      CompletedSignal.Dispatch();
    }
  }
}
