/*
 * Exposes imageFill's fill amount as Progress; reads and writes pass straight through to the
 * Image, which clamps the value to 0..1.
 */
using UnityEngine;

namespace UnityEngine.UI
{
    public class ProgressBar : MonoBehaviour
    {
        public Image imageFill;

        public float Progress
        {
            get
            {
                return imageFill.fillAmount;
            }

            set
            {
                imageFill.fillAmount = value;
            }
        }
    }
}
