/*
 * Completes an item's construction or upgrade when CanAdvanceLevel allows it, and logs a warning
 * otherwise. The order matters: the timer is removed and Level rises by one before prestige is
 * credited, because the credit reads Level - 1 as the level just left. An optional monument reward
 * is given locally, then passed to both the item manager and the backend, and the instant flag
 * chooses InstantFinish over Finish. Bundles, sprite, info bubble, contract, sound and tracking
 * follow.
 */
using PearlsPeril.Config;
using PearlsPeril.Backend;
using PearlsPeril.GameState;
using PearlsPeril.Island.Tooltip;
using PearlsPeril.Shared;
using Shared.Audio;
using Alsanor.MinMVC;
using PearlsPeril.Tracking;

namespace PearlsPeril.Island.IsoItems
{
	public class UpgradeIsoItem
	{
		[Inject]
		public IContext context;

		[Inject]
		public IIsoItemSpriteRegistry isoItemSpriteRegistry;

		[Inject]
		public IPanelInfoBubbleService panelInfoBubbleService;

		[Inject]
		public IResourceManager resourceManager;

		[Inject]
		public IIsoItemManager isoItemManager;

		[Inject]
		public Config.IConfigService configService;

		[Inject]
		public IIsoBackendService backendService;

		[Inject]
		public IIsoLoaderService isoLoaderService;

		[Inject]
		public IIsoItemUpgradeTimerService upgradeTimerService;

		[Inject]
		public AudioController audioController;

		[Inject]
		public RewardService rewardService;

		[Inject]
		public TrackingService trackingService;

		[Inject]
		public Logging.ILog log;

		public void Execute(IsoItem isoItem, bool isDiscounted = false, bool isInstant = false)
		{
			if (isoItem.CanAdvanceLevel)
			{
				StopUpgradeTimer(isoItem);
				SetLevelAndState(isoItem);
				AddPrestigeToResources(isoItem);

				var upgradeReward = GetUpgradeReward(isoItem);

				isoItemManager.FinishUpgrade(isoItem, upgradeReward);
				PersistChangesInTheBackend(isoItem, upgradeReward, isDiscounted, isInstant);

				LoadBundlesForUpgradables(isoItem);
				UpdateIsoItemView(isoItem);
				HidePanelBubbleInfoView(isoItem);
				// Pairs with StopContract in StartIsoItemUpgrade, which stops the item's contract
				// when its timer starts.
				RestartContract(isoItem);
				audioController.PlaySFX("iso_build_complete.mp3", false, 1f, 1f);
				trackingService.TrackUpgradedIsoItem(isoItem);
			}
			else
			{
				log.Warn("Illegal attempt to advance the level of iso item: " + isoItem);
			}
		}

		private void StopUpgradeTimer(IsoItem isoItem)
		{
			this.upgradeTimerService.Remove(isoItem);
		}

		private static void SetLevelAndState(IsoItem isoItem)
		{
			isoItem.Level += 1;
			isoItem.State = IsoItemState.Default;
		}

		private void AddPrestigeToResources(IsoItem isoItem)
		{
			// Credits only the gain. Moving to level 2, with config prestige 10 for level 1 and an
			// item Prestige of 25, adds 15.
			var prestigeFromLastLevel = isoItem.Config.GetPrestigeForLevel(isoItem.Level - 1);
			var diffPrestigeFromCurrentLevel = isoItem.Prestige - prestigeFromLastLevel;
			resourceManager.Prestige += diffPrestigeFromCurrentLevel;
		}

		private Reward<Resource> GetUpgradeReward(IsoItem isoItem)
		{
			// Only monuments get a reward, drawn at random from MonumentRewardConfig. The backend
			// later receives just its item name, or null for other items.
			var reward = isoItem.IsMonument
				? rewardService.GetMonumentReward(this.configService.Get<MonumentRewardConfig>().GetRandomItem())
				: null;

			if (reward != null)
			{
				this.rewardService.GiveRewardLocally(reward);
			}

			return reward;
		}

		private void PersistChangesInTheBackend(IsoItem isoItem, Reward<Resource> upgradeReward, bool isDiscounted, bool isInstant)
		{
			var upgradeRewardName = upgradeReward?.Item.Name;

			if (isInstant)
			{
				this.backendService.InstantFinish(isoItem, isDiscounted, upgradeRewardName, null);
			}
			else
			{
				this.backendService.Finish(isoItem, isDiscounted, upgradeRewardName, null);
			}
		}

		private void LoadBundlesForUpgradables(IsoItem isoItem)
		{
			// Checked after the level bump, so it reflects the item at its new level.
			if (isoItem.IsUpgradeable)
			{
				isoLoaderService.LoadBundles();
			}
		}

		private void UpdateIsoItemView(IsoItem isoItem)
		{
			this.isoItemSpriteRegistry.SwapIsoItemSprite(isoItem);
		}

		private void HidePanelBubbleInfoView(IsoItem isoItem)
		{
			this.panelInfoBubbleService.HidePanel(isoItem);
		}

		private void RestartContract(IsoItem isoItem)
		{
			context.Get<RestartContract>().Execute(isoItem);
		}
	}
}
