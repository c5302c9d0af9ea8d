/*
 * Shows mastery progress as "current/target" and the icon of the next mastery reward.
 * UpdateMasteryReward reads the current and maximum mastery from the model. If a next reward
 * exists, its mastery threshold replaces the maximum as the target and its item sprite pair goes
 * on the icon view. With mastery 12 and a next reward at 20 the label reads "12/20"; with no
 * reward left it shows the maximum and the icon keeps its previous sprite.
 */
using PearlsPeril.Collections;
using PearlsPeril.Config;
using PearlsPeril.Island;
using PearlsPeril.Shared;
using UnityEngine;
using UnityEngine.UI;
using Alsanor.MinMVC;

namespace PearlsPeril.Collections
{
    public class CollectionsMasteryRewardView : ContextBehaviour
    {
        public IsoItemRewardView isoItemRewardView;
        public RewardAmountView rewardAmountView;
        [Inject] public CollectionsController collectionsController;
        [Inject] public PearlsPeril.Config.IConfigService configs;
        [Inject] public CollectionsModel collectionsModel;

        void Awake()
        {
            Context.Inject(this);
        }

        public void UpdateMasteryReward()
        {
            var masteryAmount = collectionsModel.GetCurrentMastery();
            var nextMasteryAmount = collectionsModel.GetMaxMastery();
            var nextMasteryReward = collectionsModel.GetNextMasteryReward(false);
            if (nextMasteryReward != null)
            {
                nextMasteryAmount = nextMasteryReward.mastery;
                var assetId = nextMasteryReward.iso_item.ToString();
                
                var spritePair = collectionsController.isoLoaderService.GetSpritePair(assetId, 0);
                isoItemRewardView.SetIcon(spritePair);
            }

            var masteryText = masteryAmount + "/" + nextMasteryAmount;
            rewardAmountView.SetAmount(masteryText);
        }
        
        private IsoItemConfig GetIsoItemConfig(string id)
        {
            var isoAssetDict = configs.Get<IsoItemConfigDict>();
            return isoAssetDict[id];
        }
    }
}
