/*
 * Selection panel for upgradable buildings: it filters which items it accepts and picks its layout
 * from upgrade and inventory state.
 */
using PearlsPeril.GameState;
using PearlsPeril.Island.IsoItems;
using PearlsPeril.Shared;
using TMPro;
using UnityEngine;
using Alsanor.MinMVC;

namespace PearlsPeril.Island
{
    public class PanelSelectionBuildings : AUpgradableSelectionPanel
    {
        [Inject] public IIsoItemManager isoItems;

        protected override bool ShouldShow(IsoItem isoItem)
        {
            // Level -1 is rejected unless the config id is "25".
            return isoItem.IsBuilding && !isoItem.HasUpgradeTimer && !isoItem.IsInPreviewMode && (isoItem.Level != -1 || isoItem.Config.id == "25");
        }

        protected override void Show(IsoItem item)
        {
            // True for an item below max level with no timer, or for a max-level one when the
            // building inventory is unlocked. The value goes straight to SetPanelLayout, without
            // calling base.Show.
            bool isInvalidState = (!item.IsMaxLevel && !item.HasUpgradeTimer) || (item.IsMaxLevel && isoItems.BuildingInventory.unlocked);
            SetPanelLayout(isInvalidState);
        }
    }
}
