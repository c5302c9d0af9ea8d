/*
 * Opens the island inventory scene as a wooroutine and focuses a tab. ExecuteAsync loads the scene
 * only when it is neither loaded nor loading, and waits for its root in either case. It then
 * clears the session's requested category, initializes the root if it is inactive and focuses the
 * tab. It also makes the island UI refresh its inventory notification when the inventory is
 * disabled, and last runs the optional callback.
 */
using System;
using System.Collections;
using PearlsPeril.Shared;
using Alsanor.Coroutines;
using Alsanor.UnityFramework;

namespace PearlsPeril.Island
{
  public class OpenInventory
  {
    [Alsanor.MinMVC.Inject]
    public ISceneManager sceneManager;

    [Alsanor.MinMVC.Inject]
    public IWooroutineRunner wooroutineRunner;

    [Alsanor.MinMVC.Inject]
    public SessionService sessionService;

    /// <summary>
    /// A call with only a tab type binds to this overload rather than the one with a callback,
    /// because C# prefers the candidate that needs no default arguments.
    /// </summary>
    public Wooroutine<IslandInventoryRoot> Execute (InventoryTabType tabType)
    {
      return wooroutineRunner.StartWooroutine<IslandInventoryRoot>(ExecuteAsync(tabType));
    }

    public Wooroutine<IslandInventoryRoot> Execute (Action<IslandInventoryRoot> onSceneLoadedAndReady = null)
    {
      // No tab is named here, so choosing the tab is left to the root's FocusOn.
      return Execute(InventoryTabType.None, onSceneLoadedAndReady);
    }

    public Wooroutine<IslandInventoryRoot> Execute (InventoryTabType tabType, Action<IslandInventoryRoot> onSceneLoadedAndReady = null)
    {
      return wooroutineRunner.StartWooroutine<IslandInventoryRoot>(ExecuteAsync(tabType, onSceneLoadedAndReady));
    }

    IEnumerator ExecuteAsync (InventoryTabType tabType, Action<IslandInventoryRoot> onSceneLoadedAndReady = null)
    {
      var sceneIsLoadedOrLoading = sceneManager.IsLoadedOrCurrentlyLoading(typeof(IslandInventoryRoot));

      if (!sceneIsLoadedOrLoading)
      {
        yield return sceneManager.LoadScene<IslandInventoryRoot>(true);
      }

      var awaitRoutine = sceneManager.Await<IslandInventoryRoot>();
      yield return awaitRoutine;
      // Resetting the request to None is what stops OpenInventoryTrigger from staying pending.
      sessionService.openInventoryWithCategory = InventoryTabType.None;

      var islandInventoryRoot = awaitRoutine.ReturnValue;

      InitializeInventory(tabType, islandInventoryRoot);
      RegisterForClosingEvent(islandInventoryRoot);
      ExecuteCallback(onSceneLoadedAndReady, islandInventoryRoot);
    }

    static void InitializeInventory (InventoryTabType tabType, IslandInventoryRoot islandInventoryRoot)
    {
      if (!islandInventoryRoot.isActiveAndEnabled)
      {
        islandInventoryRoot.Init();
      }

      islandInventoryRoot.FocusOn(tabType);
    }

    void RegisterForClosingEvent (IslandInventoryRoot islandInventoryRoot)
    {
      islandInventoryRoot.onDisabledSignal.AddListenerOnce(() =>
      {
        sceneManager.Get<IslandUIRoot>().islandUIView.SetupInventoryNotification();
      });
    }

    static void ExecuteCallback (Action<IslandInventoryRoot> onSceneLoadedAndReady, IslandInventoryRoot islandInventoryRoot)
    {
      if (onSceneLoadedAndReady != null)
      {
        onSceneLoadedAndReady(islandInventoryRoot);
      }
    }
  }
}
