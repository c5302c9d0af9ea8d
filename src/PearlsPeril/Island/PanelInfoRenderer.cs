/*
 * Shows the panel item's localized name, using the key "iso.items." plus the config id, together
 * with its prestige.
 */
using UnityEngine;
using TMPro;
using Alsanor.MinMVC;
using PearlsPeril.Localization;

namespace PearlsPeril.Island
{
    public class PanelInfoRenderer : IsoPanelRenderer
    {
        [SerializeField] protected TextMeshProUGUI labelPrestige;
        [SerializeField] protected TextMeshProUGUI labelName;
        [Alsanor.MinMVC.Inject] public ILocalizationService localizationService;

        public override void Render()
        {
            IsoItem isoItem = IsoPanel.Item;
            IsoItemConfig isoConfig = isoItem.Config;

            labelName.text = localizationService.GetText("iso.items." + isoConfig.id);
            int pestige = isoConfig.prestige;
            // Uses the current level's prestige when the config has levels and the item's level is
            // 0 or more. Otherwise, for example at level -1, the flat config value stays.
            if (isoConfig.level != null && isoItem.Level>-1)
            {
                pestige = isoConfig.level[isoItem.Level].prestige;
            }
            labelPrestige.text = pestige.ToString();
        }
    }
}
