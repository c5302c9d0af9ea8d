/*
 * Upgradable selection panel for monuments that adds a one-based level label to the base layout.
 */
using PearlsPeril.GameState;
using PearlsPeril.Island.IsoItems;
using PearlsPeril.Shared;
using TMPro;
using UnityEngine;
using Alsanor.MinMVC;

namespace PearlsPeril.Island
{
    public class PanelSelectionMonuments : AUpgradableSelectionPanel
    {
        [SerializeField] private TextMeshProUGUI labelLevel = null;

        protected override bool ShouldShow(IsoItem isoItem)
        {
            return isoItem.IsMonument && !isoItem.HasUpgradeTimer && !isoItem.IsInPreviewMode;
        }

        protected override void Show(IsoItem item)
        {
            base.Show(item);
            // Levels are zero-based, so Level 0 of MaxLevel 4 shows as "1/5".
            labelLevel.text = string.Format("{0}/{1}", item.Level + 1, item.MaxLevel + 1);
        }
    }
}
