using TMPro;
using UnityEngine;

namespace PearlsPeril.EnergyShop
{
    /// <summary>
    /// The plain energy card, for any card type: its price label shows the amount the card costs.
    /// </summary>
    public class EnergyCardView : AEnergyCardView
    {
        [SerializeField]
        private TextMeshProUGUI priceLabel;

        public override void Show(IEnergyCardModel model)
        {
            base.Show(model);
            priceLabel.text = model.Cost.amount.ToString();
        }
    }
}
