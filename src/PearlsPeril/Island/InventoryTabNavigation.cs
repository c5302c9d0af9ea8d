/*
 * Drives the inventory's tab strip and shows one content prefab for the active tab. Awake maps
 * each child InventoryTab by its type and hooks the toggle group. OnEnable recomputes which tabs
 * are visible and deselects them all. A toggle change or FocusOn then swaps the content, and
 * OnDisable clears the content, the active type and the manager's pending item to store.
 */
using System.Collections.Generic;
using System.Linq;
using PearlsPeril.GameState;
using PearlsPeril.GameStateServices;
using PearlsPeril.Shared;
using UnityEngine;
using UnityEngine.UI;
using Alsanor.MinMVC;

namespace PearlsPeril.Island
{
  public class InventoryTabNavigation : ContextBehaviour
  {
    [Inject]
    public IGameStateService gameStateService;

    [Inject]
    public IIsoItemManager isoItemManager;

    [SerializeField]
    ToggleGroup toggleGroup;

    [SerializeField]
    RectTransform contentContainer;

    InventoryTabType activeTabType;

    readonly Dictionary<InventoryTabType, InventoryTab> tabs = new Dictionary<InventoryTabType, InventoryTab>();
    readonly List<InventoryTabType> visibleTabs = new List<InventoryTabType>();

    void Awake ()
    {
      Context.Inject(this);

      foreach (var tab in gameObject.GetComponentsInChildren<InventoryTab>())
      {
        // A later child with the same TabType replaces an earlier one.
        tabs[tab.TabType] = tab;
      }

      toggleGroup.AddChangedListener(HandleTabChanged);
    }

    void OnEnable ()
    {
      SetVisibleTabs();
    }

    void OnDisable ()
    {
      DestroyContent();
      activeTabType = InventoryTabType.None;
      isoItemManager.PendingItemToStore = null;
    }

    public void FocusOn (InventoryTabType tabType)
    {
      if (tabType == InventoryTabType.None)
      {
        // None picks the last visible tab: Rewardables when that tab is shown, otherwise
        // Materials.
        tabType = visibleTabs.Last();
      }

      tabs[tabType].IsSelected = true;
      UpdateContent(tabType);
    }

    void SetVisibleTabs ()
    {
      visibleTabs.Clear();
      visibleTabs.Add(InventoryTabType.UnlimitedEnergy);
      visibleTabs.Add(InventoryTabType.Materials);

      if (gameStateService.GameData.iso_item_inventory.unlocked)
      {
        visibleTabs.Insert(0, InventoryTabType.IsoItems);
      }

      if (gameStateService.GameData.building_inventory.unlocked)
      {
        // Inserting at 0 puts Buildings ahead of IsoItems, so with every condition met the order
        // is Buildings, IsoItems, UnlimitedEnergy, Materials, Rewardables.
        visibleTabs.Insert(0, InventoryTabType.Buildings);
      }

      if (!gameStateService.GameData.rewardable_iso_inventory.IsEmpty())
      {
        visibleTabs.Add(InventoryTabType.Rewardables);
      }

      foreach (var tab in tabs.Values)
      {
        tab.IsVisible = visibleTabs.Contains(tab.TabType);
        tab.IsSelected = false;
      }
    }

    void HandleTabChanged (Toggle toggle)
    {
      var tabType = toggle.gameObject.GetComponent<InventoryTab>();

      UpdateContent(tabType.TabType);
    }

    void UpdateContent (InventoryTabType tabType)
    {
      // A second request for the already active tab, for example from a toggle event after
      // FocusOn, leaves the content alone instead of rebuilding it.
      if (activeTabType == tabType)
      {
        return;
      }

      activeTabType = tabType;
      DestroyContent();
      CreateContent();
    }

    void CreateContent ()
    {
      var tab = tabs[activeTabType];

      Instantiate(tab.ContentPrefab, contentContainer, false);
    }

    void DestroyContent ()
    {
      while (contentContainer.childCount > 0)
      {
        var child = contentContainer.GetChild(0);
        // Destroy takes effect only at the end of the frame, so detaching the child first is what
        // lowers childCount and lets the loop finish.
        child.SetParent(null);
        Destroy(child.gameObject);
      }
    }
  }
}
