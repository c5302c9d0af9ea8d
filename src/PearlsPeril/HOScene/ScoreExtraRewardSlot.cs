/*
 * Holds serialized references to one extra-reward slot's image, name and amount labels, open and
 * closed chest images and label group; it has no behaviour.
 */
using PearlsPeril.Shared;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace PearlsPeril.HOScene
{
    public class ScoreExtraRewardSlot : ContextBehaviour {
        public Image image;
        public TextMeshProUGUI nameLabel;
        public TextMeshProUGUI amountLabel;
        public TextMeshProUGUI doubleAmountLabel;
        public Image chestOpen;
        public Image chestClosed;
        public CanvasGroup labelGroup;
    }
}
