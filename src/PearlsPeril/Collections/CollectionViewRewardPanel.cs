/*
 * Holds inspector-assigned references to a reward panel's canvas group, reward-set object and
 * claim button.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PearlsPeril.Collections
{
    public class CollectionViewRewardPanel : MonoBehaviour
    {
        public CanvasGroup canvasGroup;
        public GameObject rewardSetPanel;
        public Button claimButton;
    }
}
