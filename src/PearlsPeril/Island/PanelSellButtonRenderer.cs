/*
 * Shows either the sell or the non-sell button, depending on whether the item's config is
 * sellable. Both buttons open a generic notification popup built by the injected factory from the
 * item's config. For a non-sellable item, any popup button deselects the item and clears the
 * panel. For a sellable item, the panel is cleared, then the right button sells the item and any
 * other button deselects it. The popup is loaded through the scene manager, and the callback is
 * registered once on its button signal.
 */
using UnityEngine;
using UnityEngine.UI;
using PearlsPeril.Island.IsoItems;
using Alsanor.UnityFramework;

namespace PearlsPeril.Island
{
    public class PanelSellButtonRenderer : IsoPanelRenderer
    {
        [SerializeField] private Button buttonSell;
        [SerializeField] private Button buttonNonSell;
        [SerializeField] private PanelConfirmCancel panelConfirmCancel;
        [Alsanor.MinMVC.Inject] public IsoItemSellPopupParamsFactory isoItemSellPopupParamsFactory;

        private void Start()
        {
            buttonSell.onClick.AddListener(Sell);
            buttonNonSell.onClick.AddListener(DontSell);
        }

        public override void Render()
        {
            ShowSellButton(IsoPanel.Item.Config.IsSellable);
        }

        private void ShowSellButton(bool isSellable)
        {
            buttonSell.gameObject.SetActive(isSellable);
            buttonNonSell.gameObject.SetActive(!isSellable);
        }

        private void DontSell()
        {
            var popupParameters = isoItemSellPopupParamsFactory.GetPopupParameters(IsoPanel.Item.Config);

            ShowWarningPopup(popupParameters, (buttonId =>
            {
                Context.Get<DeselectIsoItem>().Execute();
                IsoPanel.Clear();
            }));
        }

        private void Sell()
        {
            // The item is captured before the popup opens, so the sale still targets it after
            // IsoPanel.Clear runs.
            IsoItem isoItem = IsoPanel.Item;
            var popupParameters = isoItemSellPopupParamsFactory.GetPopupParameters(isoItem.Config);

            ShowWarningPopup(popupParameters, (buttonId => 
            {
                IsoPanel.Clear();

                // Only the right button sells. Every other button deselects the item instead.
                if (buttonId == (int)PearlsPeril.Shared.GenericNotificationPopupRoot.Button.Right)
                {
                    Context.Get<SellIsoItem>().Execute(isoItem);
                }
                else
                {
                    Context.Get<DeselectIsoItem>().Execute();
                }
            }));
        }

        private void ShowWarningPopup(Shared.GenericNotificationPopupParameters parameters, System.Action<int> onPopupButtonClicked = null)
        {
            sceneManager.LoadScene<PearlsPeril.Shared.GenericNotificationPopupRoot>(true, (root) =>
            {
                root.Show(parameters);

                // Registered inside the load callback, once the popup root exists. AddListenerOnce
                // handles the first click only.
                if (onPopupButtonClicked != null)
                {
                    root.buttonClickedSignal.AddListenerOnce(onPopupButtonClicked);
                }
            }, true);
        }
    }
}
