/*
 * Shows the sales revenue from the panel item's config in the coin label.
 */
using UnityEngine;
using TMPro;

namespace PearlsPeril.Island
{
    public class PanelCoinsRenderer : IsoPanelRenderer
    {
        [SerializeField] private TextMeshProUGUI labelCoins;

        public override void Render()
        {
            IsoItem isoItem = IsoPanel.Item;
            IsoItemConfig isoConfig = isoItem.Config;
            labelCoins.text = isoConfig.sales_revenue.ToString();
        }
    }
}
