/*
 * Shows the items of a bought offer, plays a sound and the root's animation, and closes after a
 * tap. A tap during the animation is passed as the skip check, and the flag is then cleared, so
 * closing always needs one more tap after the animation.
 */
using System.Collections;
using PearlsPeril.Shared;
using Shared.Audio;
using UnityEngine;
using Alsanor.Coroutines;
using Alsanor.MinMVC;
using Animation = UnityEngine.Animation;

namespace PearlsPeril.Shop
{
    public class TLOPurchaseSuccessUIRoot : ABaseSceneRoot
    {
        [SerializeField]
        private SalesBundleItemView[] saleItems;

        [HideInInspector, Inject]
        public AudioController audioController;

        private bool tapped = false;

        /// <summary>
        /// viewModels needs at least as many entries as saleItems; any extra entries are ignored.
        /// </summary>
        public void Show(SalesBundleItemViewModel[] viewModels)
        {
            for (var i = 0; i < this.saleItems.Length; i++)
            {
                this.saleItems[i].Setup(viewModels[i]);
            }
            this.gameObject.SetActive(true);
            StartCoroutine(PlayAnimationAndWaitForClick());
        }

        IEnumerator PlayAnimationAndWaitForClick()
        {
            audioController.PlaySFX("ho_highscore_epic.mp3");
            var animationComponent = GetComponent<Animation>();
            yield return this.StartCoroutine(animationComponent.PlayAnimationRoutine(animationComponent.clip, true, IsTapped));

            this.tapped = false;

            while (!IsTapped())
            {
                yield return null;
            }
            this.CloseView();
        }

        private bool IsTapped()
        {
            return this.tapped;
        }

        /// <summary>
        /// Any release of Fire1 counts as a tap, whatever the pointer is over.
        /// </summary>
        void Update()
        {
            if (Input.GetButtonUp("Fire1"))
            {
                this.tapped = true;
            }
        }
    }
}
