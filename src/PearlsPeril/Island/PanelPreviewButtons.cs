/*
 * Buy and cancel buttons shown while an item is in preview mode. Changes in placeability enable or
 * disable the buy button. On selection, the cancel button is disabled for the item whose config id
 * matches the fountain id, so placing it can't be cancelled. A disabled button is made
 * non-interactable and half transparent through its CanvasGroup, which Start looks up. Either
 * button clears the panel, then creates and runs the cancel or confirm preview command.
 */
using UnityEngine;
using UnityEngine.UI;
using PearlsPeril.GameState;
using PearlsPeril.Island.IsoItems;

namespace PearlsPeril.Island
{
    public class PanelPreviewButtons : AIsoPopupPanel
    {
        /// <summary>
        /// Compared as text against the config id, through the string prepared in Start.
        /// </summary>
        private const int WHITE_FOUNTAIN_BUILDING_ID = 25;

        [SerializeField] private Button buttonCancel;
        [SerializeField] private Button buttonBuy;

        private CanvasGroup buttonBuyCanvasGroup;
        private CanvasGroup buttonCancelCanvasGroup;

        private string whiteFountainBuildingIdAsString;

        protected override bool ShouldShow(IsoItem isoItem)
        {
            return isoItem.IsInPreviewMode;
        }

        public override void HandleItemSelected(bool isSelected, IsoItem isoItem)
        {
            base.HandleItemSelected(isSelected, isoItem);
            if (gameObject.activeSelf)
            {
                HandlePlaceableChanged(isoItem);
            }
        }

        protected override void Start()
        {
            base.Start();

            whiteFountainBuildingIdAsString = WHITE_FOUNTAIN_BUILDING_ID.ToString();

            buttonBuy.onClick.AddListener(HandleButtonBuy);
            buttonCancel.onClick.AddListener(HandleButtonCancel);

            // Both buttons are expected to carry a CanvasGroup. The interactivity setters use it.
            buttonBuyCanvasGroup = buttonBuy.gameObject.GetComponent<CanvasGroup>();
            buttonCancelCanvasGroup = buttonCancel.gameObject.GetComponent<CanvasGroup>();
        }

        protected override void OnPlaceableChanged(bool placeable)
        {
            SetBuyButtonInteractive(placeable);
        }

        private void HandlePlaceableChanged(IsoItem isoItem)
        {
            SetCancelButtonInteractive(!IsTutorialItem(isoItem, whiteFountainBuildingIdAsString));
        }

        private static bool IsTutorialItem(IsoItem isoItem, string tutorialIsoItemId)
        {
            return isoItem.Config.id == tutorialIsoItemId;
        }

        private void SetCancelButtonInteractive(bool active)
        {
            buttonCancelCanvasGroup.interactable = active;
            // An alpha of 0.5 marks the button as disabled; 1 restores it.
            buttonCancelCanvasGroup.alpha = active ? 1f : 0.5f;
        }

        private void SetBuyButtonInteractive(bool active)
        {
            buttonBuyCanvasGroup.interactable = active;
            buttonBuyCanvasGroup.alpha = active ? 1f : 0.5f;
        }

        private void HandleButtonCancel()
        {
            // The panel is cleared before the command runs.
            Clear();
            CancelIsoItemPreview cancelCommand = Context.Create<CancelIsoItemPreview>();
            cancelCommand.Execute();
        }

        private void HandleButtonBuy()
        {
            Clear();
            ConfirmIsoItemPreview confirmCommand = Context.Create<ConfirmIsoItemPreview>();
            confirmCommand.Execute();
        }
    }
}
