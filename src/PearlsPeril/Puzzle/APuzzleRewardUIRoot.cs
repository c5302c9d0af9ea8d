/*
 * Base for puzzle reward popups. It holds the UI references, links the back button to ClosePopup
 * while enabled, and picks the reward image from a sprite library according to the reward
 * resource.
 */
using DG.Tweening;
using JetBrains.Annotations;
using PearlsPeril.Localization;
using PearlsPeril.Shared;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace PearlsPeril.Puzzle
{
    public abstract class APuzzleRewardUIRoot : ABaseSceneRoot
    {
        [Alsanor.MinMVC.Inject]
        public ILocalizationService localizationService;
        
        private const string MATERIAL_SPRITE_PATTERN = "Material-{0}";

        public TMP_Text rewardTitle;
        public TMP_Text rewardAmountText;
        public Image rewardImage;
        public Image rotatingImage;
        public Button closeBtn;
        public Alsanor.UguiExtensions.SpriteLibrary.ASpriteLibrary spriteLibrary;

        public float displayTime = 5f;

        protected Tweener tween;
        
        protected Reward<GameState.Resource> Reward { get; set; }

        protected override void OnEnable()
        {
            base.OnEnable();
            onBackButtonSignal.AddListener(ClosePopup);
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            onBackButtonSignal.RemoveListener(ClosePopup);
        }

        /// <summary>
        /// Material rewards are found by id, so id 7 gives "Material-7"; other types use the item
        /// name. A missing sprite throws instead of leaving the old image in place.
        /// </summary>
        protected void SetRewardSprite()
        {
            var spriteName = Reward.Item.Name;
            if (Reward.Item.Type == GameState.ResourceType.Material)
                spriteName = string.Format(MATERIAL_SPRITE_PATTERN, Reward.Item.Id);

            var sprite = spriteLibrary.FindSprite(spriteName);

            if (sprite != null)
                rewardImage.SetSprite(sprite);
            else
                throw new System.Exception(
                    "Could not find Sprite for the reward of type: " + Reward.Item.Name);
        }

        /// <summary>
        /// Subclasses define how the popup closes; the back button also triggers this while the
        /// popup is enabled.
        /// </summary>
        protected abstract void ClosePopup();
    }
}
