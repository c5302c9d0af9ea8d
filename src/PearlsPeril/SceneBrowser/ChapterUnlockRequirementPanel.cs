/*
 * Shows one requirement row. SetState turns on one of three panels, and SetProgress turns a
 * current and a target value into a 0 to 1 bar fill.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PearlsPeril.SceneBrowser
{
    public class ChapterUnlockRequirementPanel : MonoBehaviour
    {
        [SerializeField] private GameObject lockedPanel;
        [SerializeField] private GameObject inProgressPanel;
        [SerializeField] private GameObject unlockedPanel;
        [SerializeField] private Image progressBarImage;

        /// <summary>
        /// For a Locked, InProgress or Unlocked state, exactly one panel ends up active.
        /// </summary>
        public void SetState(ChapterUnlockState state) {
            lockedPanel.SetActive(state == ChapterUnlockState.Locked);
            inProgressPanel.SetActive(state == ChapterUnlockState.InProgress);
            unlockedPanel.SetActive(state == ChapterUnlockState.Unlocked);
        }

        public void SetProgress(int currentValue, int valueToAchieve) {
            float normalizedProgress = NormalizeProgress(currentValue, valueToAchieve);
            SetProgressNormalized(normalizedProgress);
        }

        private void SetProgressNormalized(float normalizedProgress) {
            progressBarImage.fillAmount = normalizedProgress;
        }

        private static float NormalizeProgress(int currentValue, int valueToAchieve) {
            // Order matters: a current value of 0 or less gives 0 even when the target is also 0
            // or less. Only after that does a target of 0 or less count as full, which avoids
            // dividing by zero.
            if (currentValue <= 0) {
                return 0f;
            }

            if (valueToAchieve <= 0) {
                return 1f;
            }

            // For example, 3 of 6 gives 0.5, and 9 of 6 is clamped to 1.
            return Mathf.Clamp(currentValue / (float) valueToAchieve, 0f, 1f);
        }
    }
}
