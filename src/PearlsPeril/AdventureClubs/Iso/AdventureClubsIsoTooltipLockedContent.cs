/*
 * Shows the locked club tooltip's info panel briefly. It stays at full opacity for two seconds,
 * fades out over half a second, and then the tooltip is hidden.
 */
using System.Collections;
using DG.Tweening;
using PearlsPeril.Shared.Iso;
using UnityEngine;

namespace PearlsPeril.AdventureClubs.Iso {
    public class AdventureClubsIsoTooltipLockedContent : MonoBehaviour {
        [SerializeField]
        private AdventureClubsIsoTooltipInfoPanel infoPanel;

        public AdventureClubsIsoTooltipInfoPanel InfoPanel => infoPanel;

        public void ShowDescription (FeatureIsoTooltip featureIsoTooltip)
        {
            // In Unity UI the last sibling is drawn over the others, so the panel appears on top.
            transform.SetAsLastSibling();
            featureIsoTooltip.SetVisible(true);
            StartCoroutine(ShowDescriptionRoutine(featureIsoTooltip));
        }

        private IEnumerator ShowDescriptionRoutine (FeatureIsoTooltip featureIsoTooltip)
        {
            CanvasGroup canvasGroup = infoPanel.transform.GetComponent<CanvasGroup>();
            // Reset because an earlier run left the alpha at 0 after its fade.
            canvasGroup.alpha = 1;

            yield return new WaitForSeconds(2f);

            yield return canvasGroup.DOFade(0, 0.5f).WaitForCompletion();
            featureIsoTooltip.SetVisible(false);
        }
    }
}
