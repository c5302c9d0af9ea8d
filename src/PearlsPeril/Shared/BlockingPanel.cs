/*
 * Shows blockingPanelCanvas as a fading overlay that swallows input, with an optional spinner, and
 * lifts it either on request or after secondsUntilBlockingTimeout seconds of real time.
 * BlockInteraction and UnblockInteraction share the timeout coroutine and the fade tween, and each
 * new fade cancels the one before.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;

namespace PearlsPeril.Shared
{
    public class BlockingPanel : MonoBehaviour
    {
        [SerializeField] 
        private GameObject blockingPanelSpinner;
        
        [SerializeField] 
        private CanvasGroup blockingPanelCanvas;

        public float secondsUntilBlockingTimeout = 10.0f;

        private Coroutine blockingTimeoutCoroutine = null;

        void OnEnable()
        {
            blockingPanelCanvas.alpha = 0;
            blockingPanelCanvas.blocksRaycasts = false;
        }

        void OnDisable()
        {
            if (blockingTimeoutCoroutine != null) StopCoroutine(blockingTimeoutCoroutine);
            blockingPanelCanvas.DOKill();
        }

        public void BlockInteraction(bool displaySpinner = false)
        {
            // Activation must come first: StartCoroutine cannot run on an inactive GameObject, and
            // activating calls OnEnable, which would otherwise reset blocksRaycasts to false after
            // it was set.
            gameObject.SetActive(true);

            blockingPanelCanvas.blocksRaycasts = true;
            blockingPanelSpinner.SetActive(displaySpinner);

            blockingTimeoutCoroutine = StartCoroutine(this.BlockingTimeout());

            FadeCanvasAlpha(1);
        }

        public void UnblockInteraction()
        {
            blockingPanelCanvas.blocksRaycasts = false;
            blockingPanelSpinner.SetActive(false);

            if (blockingTimeoutCoroutine != null) StopCoroutine(blockingTimeoutCoroutine);

            // The panel stays active at alpha 0 after unblocking; it is not deactivated.
            FadeCanvasAlpha(0);
        }

        private void FadeCanvasAlpha(float target)
        {
            blockingPanelCanvas.DOKill();
            blockingPanelCanvas.DOFade(target, 0.6f);
        }

        private IEnumerator BlockingTimeout()
        {
            // Real time ignores Time.timeScale, so the timeout still runs out while the game is
            // paused.
            yield return new WaitForSecondsRealtime(this.secondsUntilBlockingTimeout);

            this.UnblockInteraction();
        }
    }
}
