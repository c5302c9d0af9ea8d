/*
 * One tab in the set browser: it shows a character icon and a progress fill when unlocked, or only
 * a lock icon when locked. SetProgression writes the fill directly, so callers pass a value from 0
 * to 1.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PearlsPeril.Collections
{
    public class SetBrowserItemView : MonoBehaviour
    {
        public GameObject spacer;
        public GameObject lockIcon;
        public Image characterIcon;
        public Image progressionPanelImage;
        public Image progressionFill;

        public void SetCharacterImage(Sprite sprite)
        {
            characterIcon.SetSprite(sprite);
        }

        public void SetLocked(bool isLocked)
        {
            characterIcon.gameObject.SetActive(!isLocked);
            lockIcon.SetActive(isLocked);
            progressionPanelImage.gameObject.SetActive(!isLocked);
        }

        public void SetProgression(float progression)
        {
            progressionFill.fillAmount = progression;
        }
    }
}
