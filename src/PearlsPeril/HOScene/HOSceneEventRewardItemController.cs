/*
 * Fills one reward row with a name, an amount shown with a plus sign (5 becomes +5), and a sprite
 * set either on the main image or, as a pair, on the main and animation images.
 */
using PearlsPeril.Island;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using global::Shared.Scripts.UI;

namespace PearlsPeril.HOScene
{
    public class HOSceneEventRewardItemController : MonoBehaviour
    {
        public TextMeshProUGUI rewardName;
        public TextMeshProUGUI rewardAmount;
        public Image rewardImage;
        public Image rewardAnimationImage;

        public void SetName(string name)
        {
            rewardName.text = name;
        }

        public void SetAmount(int amount)
        {
            rewardAmount.text = string.Format("+{0}", amount);
        }

        public void SetSprite(Sprite sprite)
        {
            rewardImage.SetSpriteOrDisable(sprite);
        }

        /// <summary>
        /// The animation image is passed as the second target of the pair.
        /// </summary>
        public void SetSpritePair(SpritePair spritePair)
        {
            rewardImage.SetSpritePair(spritePair, rewardAnimationImage);
        }
    }
}
