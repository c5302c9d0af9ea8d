/*
 * Selection panel for items that are neither upgradeable nor upgrading, and are not previews or
 * clouds.
 */
using PearlsPeril.Island.IsoItems;
using PearlsPeril.Shared;
using UnityEngine;

namespace PearlsPeril.Island
{
    public class PanelSelectionMiscellaneous : AResizeableSelectionPanel
    {
        [SerializeField] private PanelConfirmCancel panelConfirmCancel = null;

        protected override bool ShouldShow(IsoItem isoItem)
        {
            return !isoItem.HasUpgradeTimer && !isoItem.IsUpgradeable && !isoItem.IsInPreviewMode && !isoItem.IsCloud;
        }
    }
}
