/*
 * Holds inspector references to a reward panel's canvas group, reward-set panel object and claim
 * button, and has no behaviour of its own.
 */
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Core.Enums;
using DG.Tweening.Plugins.Options;
using PearlsPeril.Island;
using UnityEngine;
using UnityEngine.UI;

public class CollectionViewRewardPanel : MonoBehaviour
{
    public CanvasGroup canvasGroup;
    public GameObject rewardSetPanel;
    public Button claimButton;
}
