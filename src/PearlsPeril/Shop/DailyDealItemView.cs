/*
 * Shows one item of a daily deal: its sprite, name and amount, an info button for mystery items
 * and a prestige line for island items. Awake injects services, hides the info button and wires
 * its click. ShowItem fills the labels, shows the info button only when isMystery is true, and
 * shows prestige only when the item type is "iso_item".
 */
using Shared.Scripts.UI;
using UnityEngine;
using UnityEngine.UI;
using Alsanor.MinMVC;
using PearlsPeril.Config;
using PearlsPeril.Localization;
using PearlsPeril.Shared;
using TMPro;
using PearlsPeril.DailyDeals;
using PearlsPeril.Island;

namespace PearlsPeril.Shop
{
    public class DailyDealItemView : ContextBehaviour
    {
        [SerializeField]
        Image itemImage;

        [SerializeField]
        TextMeshProUGUI nameLabel;

        [SerializeField]
        TextMeshProUGUI amountlabel;

        [SerializeField]
        GameObject prestigePanel;

        [SerializeField]
        TextMeshProUGUI prestigeLabel;

        [SerializeField]
        Button infoButton;

        [Inject]
        public IContext context;

        [Inject]
        public ILocalizationService localizationService;

        [Inject]
        public IConfigService configService;

        protected void Awake()
        {
            Context.Inject(this);
            infoButton.gameObject.SetActive(false);
            infoButton.onClick.AddListener(OnShowInfo);
        }

        public void ShowItem(DailyDealItemData itemData, bool isMystery = false)
        {
            itemImage.SetSpritePair(itemData.ItemSprite);
            nameLabel.text = itemData.Name;
            amountlabel.text = itemData.Amount;
            infoButton.gameObject.SetActive(isMystery);
            ShowPrestige(itemData);
        }

        private void OnShowInfo()
        {
            // The command is resolved from the injected context at click time.
            context.Get<ShowMysteryContentInfo>().Execute();
        }

        private void ShowPrestige(DailyDealItemData itemData)
        {
            // For island items, ItemSubtype is then used as the key into IsoItemConfigDict.
            bool isIsoItem = itemData.ItemType == "iso_item";
            prestigePanel.SetActive(isIsoItem);

            if (isIsoItem)
            {
                ShowPrestigeAmount(itemData.ItemSubtype);
            }
        }

        private void ShowPrestigeAmount(string isoItemId)
        {
            IsoItemConfig isoItemConfig = configService.Get<IsoItemConfigDict>()[isoItemId];
            // The prestige shown is that of level 1.
            int prestige = isoItemConfig.GetPrestigeForLevel(1);
            // For example, a prestige of 5 builds "[[prestige_icon]] +5", which is then passed
            // through FormatText.
            string locaStr = "[[prestige_icon]] +" + prestige;
            prestigeLabel.text = localizationService.FormatText(locaStr);
        }
    }
}
