/*
 * Yes/no popup panel for an iso item. It opens only through Show and never on selection. Each
 * button dispatches Confirmed with true or false and the item, then clears the panel. Confirmed is
 * created in Start, so listeners can attach only after Start has run.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using PearlsPeril.Island.IsoItems;
using PearlsPeril.GameState;
using PearlsPeril.Shared;
using Alsanor.Signals;

namespace PearlsPeril.Island
{
    /// <summary>
    /// Confirmation or cancelation Panel for IsoItems
    /// </summary>
    public class PanelConfirmCancel : AIsoPopupPanel
    {
        public PPSignal<bool, IsoItem> Confirmed { get; private set; }

        [SerializeField] private Button buttonCancel;
        [SerializeField] private Button buttonConfirm;

        [SerializeField] private TextMeshProUGUI labelTitle;

        protected override void Start()
        {
            base.Start();

            Confirmed = new PPSignal<bool, IsoItem>();

            buttonConfirm.onClick.AddListener(HandleButtonConfirm);
            buttonCancel.onClick.AddListener(HandleButtonCancel);
        }

        protected override bool ShouldShow(IsoItem isoItem)
        {
            // Selection never opens this panel; callers use Show instead.
            return false;
        }

        public void Show(string labelText, IsoItem isoItem)
        {
            gameObject.SetActive(true);
            this.isoItem = isoItem;
            labelTitle.text = labelText;
        }

        private void HandleButtonCancel()
        {
            // Dispatches before Clear, so listeners receive the item the panel was shown for.
            Confirmed.Dispatch(false, isoItem);
            Clear();
        }

        private void HandleButtonConfirm()
        {
            Confirmed.Dispatch(true, isoItem);
            Clear();
        }
    }
}
