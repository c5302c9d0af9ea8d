/*
 * Selection panel for decoration items that adds selling. ShouldShow limits the panel to items
 * without timers, upgrades or preview state, outside the clouds and rewardables categories. Sell
 * subscribes to the shared confirm panel, opens it and hides this panel. The confirmation result
 * sells the item on true, and the subscription is removed after either answer or when the panel
 * clears.
 */
using PearlsPeril.Localization;
using PearlsPeril.Shared;
using PearlsPeril.GameState;
using UnityEngine.UI;
using System;
using PearlsPeril.Camera;
using PearlsPeril.Sound;
using UnityEngine;

namespace PearlsPeril.Island {
    public class PanelSelectionDecorations : PanelSelectionRewardables {
        [SerializeField]
        private Button buttonSell;
        [SerializeField]
        private PanelConfirmCancel panelConfirmCancel;
        
        /// <summary>
        /// Starting with an empty handler lets the event be raised without a null check.
        /// </summary>
        public event Action<IsoItem> ItemSold = a => { };
        static Action<IsoItem> bin;

        protected override bool ShouldShow(IsoItem item) {
            return !item.HasTimer() && !item.IsUpgradeable() && !item.IsPreview() && item.Config.category != "clouds" && item.Config.category != "rewardables";
        }

        public override void HandleItemSelected(bool state, IsoItem item) {
            base.HandleItemSelected(state, item);
            // The base call may leave item null, in which case the buttons are not refreshed.
            if(this.item != null) {
                UpdateButtons();
            }
        }
        
        protected override void Start() {
            base.Start();
            buttonSell.onClick.AddListener(Sell);
        }

        void Sell() {
            // Subscribed before Show so the answer reaches this panel; each Sell adds one
            // subscription that ConfirmedSell later removes.
            panelConfirmCancel.Confirmed += ConfirmedSell;
            panelConfirmCancel.Show(localizationService.GetText("popup.sell_iso_item.title"), item);

            gameObject.SetActive(false);
            RemoveHandlers();
        }

        void ConfirmedSell(bool state) {
            if(state) {
                item.Sell();
            } 
            // Runs for both confirm and cancel, so a later Sell starts with a single subscription.
            ClearConfirmationHookUps();
        }

        void ClearConfirmationHookUps() {
            //remove handler for confirm panel sell action
            panelConfirmCancel.Confirmed -= ConfirmedSell;
        }

        void UpdateButtons() {
            buttonSell.interactable = IsoCategory.IsSellable(item.Config.category);
            buttonStore.gameObject.SetActive(Context.Get<IsoItemManager>().Inventory.unlocked);

            // Layout depends on whether either button is active.
            SetPanelLayout(buttonSell.IsActive() || buttonStore.IsActive());
        }

        protected override void Clear() {
            base.Clear();
            ClearConfirmationHookUps();
        }

    }
}
