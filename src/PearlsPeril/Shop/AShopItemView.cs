/*
 * Base view for one shop item. It fills the amount, image and price label from a model, keeps the
 * model's Id, and dispatches that Id on clickedSignal when its button is pressed. Each Show
 * restarts a pop-in scale tween whose delay grows with the item's index.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Alsanor.Signals;

namespace PearlsPeril.Shop
{
    public abstract class AShopItemView<T> : MonoBehaviour where T : AShopItemViewModel
    {
        [SerializeField]
        TextMeshProUGUI amount;

        [SerializeField]
        Image image;

        [SerializeField]
        protected Button button;

        [SerializeField]
        TextMeshProUGUI buttonLabel;

        [SerializeField]
        float scaleTweenDuration;

        string id;
        public readonly PPSignal<string> clickedSignal = new PPSignal<string>();

        private void Awake()
        {
            // The listener reads id at click time, so it reports the model shown most recently.
            button.onClick.AddListener (() => {
                clickedSignal.Dispatch (id);
            });
        }

        public virtual void Show (T displayModel, int index)
        {
            // Any running tween on the transform is stopped first so it does not clash with the
            // new one.
            gameObject.transform.DOKill();

            id = displayModel.Id;

            amount.text = displayModel.amountText;
            image.SetSprite (displayModel.productImage);
            buttonLabel.text = displayModel.priceText;

            gameObject.transform.localScale = Vector3.zero;
            // The delay is index times the duration minus half the duration; with a duration of
            // 0.2 that gives -0.1, 0.1 and 0.3 for indexes 0, 1 and 2.
            gameObject.transform.DOScale (Vector3.one, scaleTweenDuration).SetDelay ((index * scaleTweenDuration) - (scaleTweenDuration / 2f));
        }
    }
}
