/*
 * Fills one bundle entry from its view model: title text, amount text and the sprite passed to
 * SetSprite.
 */
using PearlsPeril.Shared;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace PearlsPeril.Shop
{
    public class SalesBundleItemView : MonoBehaviour
    {
        [SerializeField]
        private TextMeshProUGUI titleLabel;

        [SerializeField]
        private TextMeshProUGUI amountLabel;

        [SerializeField]
        private Image image;

        public void Setup(SalesBundleItemViewModel viewModel)
        {
            titleLabel.text = viewModel.title;
            amountLabel.text = viewModel.amount;
            image.SetSprite(viewModel.sprite);
        }
    }
}
