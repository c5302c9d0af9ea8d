/*
 * Drives a shop card that shows one of three panels: a buy offer, a free reward to activate, or a
 * running timer. Each Show method turns the card on, picks a panel by index and fills that panel's
 * label, while Hide turns the whole card off.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace PearlsPeril.Shop
{
    public class UnlimitedEnergyCard : MonoBehaviour
    {
        [SerializeField] GameObject unlimitedEnergyOfferPanel;
        [SerializeField] GameObject unlimitedEnergyRewardPanel;
        [SerializeField] GameObject unlimitedEnergyActivePanel;
        [SerializeField] TMPro.TextMeshProUGUI unlimitedEnergyActiveTimerLabel;
        [SerializeField] TMPro.TextMeshProUGUI unlimitedEnergyAmountLabel;
        public Button buyButton;
        public Button activateButton;
        
        GameObject[] panels;
        /// <summary>
        /// The array is built on first use, so this order fixes the indices 0, 1 and 2 that the
        /// Show methods pass.
        /// </summary>
        GameObject[] Panels => panels ?? (panels = new[]
        {
            unlimitedEnergyOfferPanel,
            unlimitedEnergyRewardPanel,
            unlimitedEnergyActivePanel,
        });

        public void ShowRunningUnlimitedEnergy(System.TimeSpan timespan)
        {
            gameObject.SetActive(true);
            ActivatePanel(2);
            unlimitedEnergyActiveTimerLabel.text = timespan.ToHourAndMinuteAndSecondsString(true);
        }

        public void ShowActivateFreeUnlimitedEnergy(int amount)
        {
            gameObject.SetActive(true);
            ActivatePanel(1);
            unlimitedEnergyAmountLabel.text = amount.ToString();
        }
        public void ShowBuyUnlimitedEnergy(string price)
        {
            gameObject.SetActive(true);
            ActivatePanel(0);
            // The true argument includes inactive children, and the price goes into the first
            // label found.
            buyButton.GetComponentsInChildren<TMPro.TextMeshProUGUI>(true)[0].text = price;
        }

        void ActivatePanel(int panelIndex)
        {
            for (int i = 0; i < Panels.Length; i++)
            {
                // Every panel except the chosen one is turned off, so an index outside 0 to 2
                // hides all three.
                Panels[i].SetActive(i == panelIndex);
            }
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }
    }
}
