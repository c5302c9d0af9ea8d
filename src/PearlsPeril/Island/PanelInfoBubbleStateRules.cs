/*
 * Decides which bubble state an iso item shows. Null items and blockers give None; otherwise the
 * island mode picks the rules. In friend mode, only a friend reward on a non-cloud item is
 * reported. Normal mode checks in priority order: a finished contract, then an unlockable cloud
 * region, then a lock, then the item's build state. In the default build state, construction or an
 * upgrade is offered when the item isn't at max level and all resources are at hand. Any other
 * mode gives None.
 */
using MinMVCInject = Alsanor.MinMVC.InjectAttribute;
using PearlsPeril.GameState;

namespace PearlsPeril.Island
{
    public class PanelInfoBubbleStateRules
    {
        [MinMVCInject]
        public IResourceManager resourceManager;

        [MinMVCInject]
        public PearlsPeril.Island.IRegionManager regionManager;

        [MinMVCInject]
        public PearlsPeril.Island.IIslandModel islandModel;

        public PanelInfoBubbleState Evaluate(IsoItem isoItem)
        {
            if (isoItem == null || isoItem.IsBlocker)
            {
                return PanelInfoBubbleState.None;
            }

            switch (islandModel.Mode)
            {
                case PearlsPeril.Island.IslandModus.Normal: return EvaluateNormalState(isoItem);
                case PearlsPeril.Island.IslandModus.Friend: return EvaluateFriendState(isoItem);
                default: return PanelInfoBubbleState.None;
            }
        }

        private static PanelInfoBubbleState EvaluateFriendState(IsoItem isoItem)
        {
            if (!isoItem.IsCloud && isoItem.IsFriendReward)
            {
                return PanelInfoBubbleState.FriendReward;
            }

            return PanelInfoBubbleState.None;
        }

        private PanelInfoBubbleState EvaluateNormalState(IsoItem isoItem)
        {
            // A finished contract wins over every later check, including the lock check.
            if (isoItem.IsContractFinished)
            {
                return PanelInfoBubbleState.ContractFinished;
            }

            // A cloud that can't be unlocked yet falls through to the lock and state checks.
            if (isoItem.IsCloud && regionManager.IsUnlockableForUser(isoItem))
            {
                return PanelInfoBubbleState.EligibleForRegionUnlock;
            }

            if (isoItem.IsLocked)
            {
                return PanelInfoBubbleState.None;
            }

            switch (isoItem.State)
            {
                case IsoItemState.UnderConstruction:    return PanelInfoBubbleState.ConstructionInProgress;
                case IsoItemState.ConstructionComplete: return PanelInfoBubbleState.ConstructionFinished;
                case IsoItemState.Upgrading:            return PanelInfoBubbleState.UpgradingInProgress;
                case IsoItemState.UpgradeComplete:      return PanelInfoBubbleState.UpgradingFinished;
                case IsoItemState.Default:
                    if (!isoItem.IsMaxLevel && resourceManager.HasAllResourcesToUpgrade(isoItem))
                    {
                        // In the default state, an item flagged as under construction is offered
                        // construction, and any other item an upgrade.
                        return isoItem.IsUnderConstruction ? PanelInfoBubbleState.EligibleForConstruction : PanelInfoBubbleState.EligibleForUpgrade;
                    }
                    // Items at max level, or lacking resources, end as None.
                    break;
            }
            return PanelInfoBubbleState.None;
        }
    }
}
