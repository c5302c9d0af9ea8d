/*
 * Currency shop item that adds a title, free-bonus text, a best-value badge and minimum-required
 * highlighting to the base item fields.
 */
using PearlsPeril.Shared;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace PearlsPeril.Shop
{
    public class CurrencyShopItemView : AShopItemView<CurrencyShopItemViewModel>
    {
        [SerializeField]
        TextMeshProUGUI title;

        [SerializeField]
        TextMeshProUGUI free;

        [SerializeField]
        GameObject bestValue;

        [SerializeField]
        GameObject minimumRequiredHighlight;

        [SerializeField]
        Image backgroundImage;

        [SerializeField]
        Sprite regularBackground;

        [SerializeField]
        Sprite goldBackground;

        public override void Show (CurrencyShopItemViewModel data, int index)
        {
            base.Show (data, index);

            title.text = data.productTitle;
            free.text = data.freeText;

            // The free label is shown only when freeText has content.
            free.gameObject.SetActive (!data.freeText.IsNullOrEmpty ());
            bestValue.SetActive (data.isBestValue);

            // The button is made interactable again each time the item is shown.
            button.interactable = true;

            // Both references are optional; when a background is set, a minimum-required item gets
            // goldBackground and any other item gets regularBackground.
            if (minimumRequiredHighlight != null)
                minimumRequiredHighlight.SetActive (data.isMinimumRequired);
            if (backgroundImage != null)
                backgroundImage.SetSprite (data.isMinimumRequired ? goldBackground : regularBackground);
        }
    }
}
