/*
 * Fills one row of the tournament result leaderboard from its position. ApplyMedal first lets the
 * base class set the medal, then sets the row background, shows the rewards for that position, and
 * shows the numeric position label only below the top three. The rewards come from the tournament
 * service's reward for the position, turned into resources by the reward service.
 */
using PearlsPeril.GameState;
using PearlsPeril.Leaderboard;
using PearlsPeril.Shared;
using PearlsPeril.Tournament.Service;
using TMPro;
using UnityEngine;
using Alsanor.MinMVC;
using Alsanor.UguiExtensions.SpriteLibrary;

namespace PearlsPeril.Tournament.Result
{
    public class TournamentResultLeaderboardItemCell : LeaderboardItemCell
    {
        [SerializeField] private GameObject cashReward;
        [SerializeField] private GameObject energyReward;
        [SerializeField] private GameObject ticketReward;
        [SerializeField] private NamedSpriteLibrary backgroundSpriteLibrary;

        [Inject] public TournamentService tournamentService;
        [Inject] public RewardService rewardService;

        protected override void Awake()
        {
            base.Awake();
            // All reward icons start hidden, and only ones matching a reward are turned on later.
            HideRewards();
        }

        protected override void ApplyMedal(uint position)
        {
            base.ApplyMedal(position);

            UpdateBackground(position);
            UpdateRewards(position);
            UpdatePositionLabel(position);
        }

        private void UpdateBackground(uint position)
        {
            // Positions 1 to 3 use their own medal name for the background. Every other position,
            // including 0, uses medalNames[0].
            var spriteIndex = position <= 3 ? position : 0;
            var backgroundSpriteName = medalNames[spriteIndex];
            var backgroundSprite = backgroundSpriteLibrary[backgroundSpriteName];

            background.SetSprite(backgroundSprite);

            if (position <= 3)
            {
                // Top-three backgrounds are forced to full alpha. Other rows keep the alpha they
                // already have.
                background.SetAlpha(1);
            }
        }

        private void UpdateRewards(uint position)
        {
            // Hiding first clears icons left over from an earlier position.
            HideRewards();

            var tournamentReward = tournamentService.GetTournamentRewardForPosition((int)position);
            var resourceRewards = rewardService.GetTournamentRewards(tournamentReward);

            foreach (var reward in resourceRewards)
            {
                var resourceName = reward.Item.Name.ToLower();
                // Resource names are matched in lower case. A name other than cash, energy or
                // ticket shows nothing, and a repeated resource overwrites the earlier amount.
                switch (resourceName)
                {
                    case "cash":
                        UpdateReward(cashReward, reward);
                        break;
                    case "energy":
                        UpdateReward(energyReward, reward);
                        break;
                    case "ticket":
                        UpdateReward(ticketReward, reward);
                        break;
                }
            }
        }
        
        private void UpdateReward(GameObject rewardAsset, Reward<Resource> reward)
        {
            var rewardAmountLabel = rewardAsset.GetComponentInChildren<TextMeshProUGUI>();
            // Shows the amount with a leading plus, for example "+50".
            rewardAmountLabel.text = string.Format("+{0}", reward.Item.Amount);
            
            rewardAsset.SetActive(true);
        }

        private void UpdatePositionLabel(uint position)
        {
            var isPositionLabelVisible = position > 3;
            leaderboardPosition.gameObject.SetActive(isPositionLabelVisible);
        }
        
        private void HideRewards()
        {
            cashReward.SetActive(false);
            energyReward.SetActive(false);
            ticketReward.SetActive(false);
        }
    }
}
