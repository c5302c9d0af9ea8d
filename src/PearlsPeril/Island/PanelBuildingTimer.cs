/*
 * Selection panel shown only for items that have an active upgrade timer. When the base class
 * activates it on selection, Init records the item, writes the prestige gain, subscribes to the
 * timer service and draws the remaining time at once. Each tick refreshes the time text, the
 * progress bar and the finish cost, which is derived from that progress. When the timer finishes,
 * or the panel is cleared, it unsubscribes and empties the timer text. The finish button creates a
 * speed-up command for the current item.
 */
using UnityEngine;
using UnityEngine.UI;
using PearlsPeril.GameState;
using PearlsPeril.Island.IsoItems;
using PearlsPeril.Shared;
using TMPro;
using System;
using Alsanor.UnityFramework;

namespace PearlsPeril.Island
{
    /// <summary>
    /// Panel for showing the prestige gain, speed up cost and remaining time
    /// of the upgrade of the selected island item
    /// </summary>
    public class PanelBuildingTimer : ASelectionPanel
    {
        [Alsanor.MinMVC.Inject]
        public IIsoItemUpgradeTimerService upgradeTimerService;

        [SerializeField] private Button buttonFinish;
        [SerializeField] private TextMeshProUGUI textBuildingTimer;
        [SerializeField] private TextMeshProUGUI textBuildingPrestige;
        [SerializeField] private TextMeshProUGUI textFinishCost;
        [SerializeField] private ProgressBar progressBar;

        protected override bool ShouldShow(IsoItem isoItem)
        {
            return isoItem.HasActiveUpgradeTimer;
        }

        public override void HandleItemSelected(bool isSelected, IsoItem isoItem)
        {
            base.HandleItemSelected(isSelected, isoItem);
            // The base class decides visibility through ShouldShow, so the panel is initialized
            // only when it ends up shown.
            if (gameObject.activeSelf)
            {
                Init(isoItem);
            }
        }

        private void Init(IsoItem isoItem)
        {
            this.isoItem = isoItem;
            UpdatePrestige();
            upgradeTimerService.Subscribe(isoItem, HandleTimerUpdated, HandleTimerFinished);
            // Draws immediately rather than waiting for the first timer tick.
            HandleTimerUpdated(upgradeTimerService.GetTimeRemaining(isoItem));
        }

        public override void Clear()
        {
            // ClearTimer runs first, so it unsubscribes using the item this panel subscribed with.
            ClearTimer();
            base.Clear();
        }

        private void ClearTimer()
        {
            if (isoItem == null) return;

            // Unsubscribes only while the service still holds a timer for the item.
            if (upgradeTimerService.HasTimer(isoItem))
            {
                upgradeTimerService.Unsubscribe(isoItem, HandleTimerUpdated, HandleTimerFinished);
            }
            textBuildingTimer.text = string.Empty;
        }

        protected override void Start()
        {
            base.Start();
            buttonFinish.onClick.AddListener(SpeedUp);
        }

        private void HandleTimerUpdated(TimeSpan timeLeft)
        {
            textBuildingTimer.text = timeLeft.ToSimpleString();

            var constructionProgress = upgradeTimerService.GetUpgradeProgress(isoItem);
            progressBar.Progress = constructionProgress;

            Price completionPrice = isoItem.Config.GetCompletionPrice(constructionProgress);
            // Only the amount of the price's first resource is shown.
            textFinishCost.text = completionPrice.Resources[0].Amount.ToString();
        }

        private void HandleTimerFinished()
        {
            Clear();
        }

        private void SpeedUp()
        {
            SpeedUpIsoItemUpgrade speedUp = Context.Create<SpeedUpIsoItemUpgrade>();
            speedUp.Execute(isoItem);
        }

        private void UpdatePrestige()
        {
            var itemConfig = isoItem.Config;
            int prestige = itemConfig.prestige;

            // Other items show the flat prestige value from their config.
            if (itemConfig.IsBuilding || itemConfig.IsMonument)
            {
                // A level below 0 counts as 0 prestige, so the gain equals level 0's prestige. For
                // example, with level 1 at 30 and level 2 at 50, the label shows "+20".
                int currentLevelPrestige = isoItem.Level < 0 ? 0 : itemConfig.level[isoItem.Level].prestige;
                int nextLevelPrestige = itemConfig.level[isoItem.Level + 1].prestige;
                prestige = nextLevelPrestige - currentLevelPrestige;
            }

            textBuildingPrestige.text = "+" + prestige;
        }
    }
}
