/*
 * Popup that presents the next mastery reward and lets the player claim it. Show activates the
 * object and fetches the next reward from the model. It loads the reward's sprite pair through the
 * controller's loader, reads its prestige from the item config dictionary, then plays the tween
 * forward. Claiming notifies the controller and plays the tween backwards. Once the tween rewinds,
 * Close pauses it, hides the object and dispatches closeSignal so listeners can refresh.
 */
using DG.Tweening;
using PearlsPeril.Island;
using PearlsPeril.Localization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Alsanor.MinMVC;
using PearlsPeril.Config;
using Alsanor.Signals;
using PearlsPeril.Shared;

namespace PearlsPeril.Collections
{
    public class CollectionsMasteryRewardPopup : ContextBehaviour
    {
        [Inject] public CollectionsController collectionsController;
        [Inject] public CollectionsModel collectionsModel;
        [Inject] public PearlsPeril.Config.IConfigService configs;
        [SerializeField] private Button claimButton;

        [SerializeField] private IsoItemRewardView rewardView;

        [SerializeField] private DOTweenAnimation tween;
        public readonly PPSignal closeSignal = new PPSignal();

        void Awake()
        {
            Context.Inject(this);
            claimButton.onClick.AddListener(HandleClaim);
        }

        void OnDestroy()
        {
            tween.DOKill();
            claimButton.onClick.RemoveListener(HandleClaim);
        }

        public void Show()
        {
            gameObject.SetActive(true);

            // The reward is used without a null check, so Show assumes a next reward exists when
            // it is called.
            var collectionsItemReward = collectionsModel.GetNextMasteryReward(false);
            var assetId = collectionsItemReward.iso_item.ToString();
            var isoAssetConfig = GetIsoItemConfig(assetId);

            var spritePair = collectionsController.isoLoaderService.GetSpritePair(assetId, 0);
            rewardView.SetIcon(spritePair);
            rewardView.SetPrestige(isoAssetConfig.prestige);

            tween.DOPlayForward();
        }

        public void Close()
        {
            tween.DOPause();
            gameObject.SetActive(false);
            closeSignal.Dispatch();
        }

        void HandleClaim()
        {
            collectionsController.ClaimMasteryReward();
            tween.DOPlayBackwards();
            // Close is hooked to the rewind only after the backwards play has started, so it runs
            // once the tween reaches its start.
            tween.tween.OnRewind(Close);
        }
        
        private IsoItemConfig GetIsoItemConfig(string id)
        {
            var isoAssetDict = configs.Get<IsoItemConfigDict>();
            return isoAssetDict[id];
        }
    }
}
