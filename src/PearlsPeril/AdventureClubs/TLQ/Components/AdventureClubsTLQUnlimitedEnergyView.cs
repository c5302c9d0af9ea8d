/*
 * Fills a reward card for a booster-token progression reward. It resolves the reward through
 * rewardService, looks up the token's configured duration, and picks the background and icon
 * sprites from a named sprite library using names built from the token's type and id. Show relies
 * on the services injected in Awake. HideIcon only plays the scale-out tween.
 */
using PearlsPeril.Backend;
using PearlsPeril.BoosterTokens;
using PearlsPeril.GameState;
using PearlsPeril.Shared;
using TMPro;
using UnityEngine;
using Alsanor.MinMVC;
using Alsanor.UguiExtensions.SpriteLibrary;
using UI = UnityEngine.UI;

namespace PearlsPeril.AdventureClubs.TLQ.Components
{
    /// <summary>
    /// Shows the booster/unlimited energy configured as progressions reward to claim.
    /// </summary>
    public class AdventureClubsTLQUnlimitedEnergyView : ContextBehaviour
    {
        [Inject]
        public RewardService rewardService;

        [Inject]
        public IBoosterTokenService boosterTokenService;

        [SerializeField]
        private UI.Image background;

        [SerializeField]
        private UI.Image unlimitedEnergyIcon;

        [SerializeField]
        private TextMeshProUGUI timeLabel;

        [SerializeField]
        private NamedSpriteLibrary spriteLibrary;

        [SerializeField]
        private DG.Tweening.DOTweenAnimation scaleOuTweenAnimation;

        private void Awake()
        {
            // Injection happens here, so rewardService and boosterTokenService are set before any
            // Show call made after Awake.
            Context.Inject(this);
        }

        /// <summary>
        /// Sets up and starts showing the booster to the user.
        /// </summary>
        public void Show(AdventureClubsTlqProgressionReward progressionReward)
        {
            Reward<Resource> reward = rewardService.GetAdventureClubTlqProgressionReward(progressionReward);
            BoosterTokenConfigEntry config = boosterTokenService.GetBoosterTokenConfigEntry(reward.Item.Name);
            // The duration is shown as the raw config number, with no unit formatting.
            int time = config.duration;

            background.sprite = spriteLibrary.FindSprite(BackgroundSpriteNameForResource(reward.Item));
            unlimitedEnergyIcon.sprite = spriteLibrary.FindSprite(SpriteNameForResource(reward.Item));
            timeLabel.text = time.ToString();
        }

        private string SpriteNameForResource(Resource resource)
        {
            string resourceName = BoosterTokenId.IdToType(resource.Id).ToString();
            // Joins the type name and the id with an underscore, so for id 12 the name is the type
            // name followed by "_12".
            return $"{resourceName}_{resource.Id}";
        }

        private string BackgroundSpriteNameForResource(Resource resource)
        {
            string spriteName = SpriteNameForResource(resource);
            // Appends "_background" to the icon name, so the two sprite names differ only by that
            // suffix.
            return $"{spriteName}_background";
        }

        public void HideIcon()
        {
            scaleOuTweenAnimation.DOPlay();
        }
    }
}
