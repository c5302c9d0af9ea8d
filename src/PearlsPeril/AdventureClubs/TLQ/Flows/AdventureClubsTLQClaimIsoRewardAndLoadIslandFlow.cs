/*
 * Awards an iso item won as the final reward and takes the player to the island with the inventory
 * opened on the rewardables tab. Init stores the item id and returns the instance so it can be
 * chained into Execute. Execute starts the final-reward claim on the runner without waiting for
 * it, records the item and the inventory tab, then loads the loader and island scenes and sets up
 * the inventory notification.
 */
using PearlsPeril.Config;
using PearlsPeril.Island;
using PearlsPeril.Island.Inventory;
using PearlsPeril.Shared;
using System.Collections;
using Alsanor.Coroutines;
using Alsanor.MinMVC;
using Alsanor.UnityFramework;
using UnityEngine.SceneManagement;

namespace PearlsPeril.AdventureClubs.TLQ.Flows
{
    /// <summary>
    /// Claims an ISO ingredient of the tlq reward and awards it, then switches to the island scene.
    /// </summary>
    public class AdventureClubsTLQClaimIsoRewardAndLoadIslandFlow
    {
        [Inject]
        public IAdventureClubsTLQService tlqService;

        [Inject]
        public SessionService sessionService;

        [Inject]
        public IWooroutineRunner wooroutineRunner;

        [Inject]
        public ISceneManager sceneManager;

        [Inject]
        public IRecentlyAddedRewardables recentlyAddedRewardables;

        [Inject]
        public IConfigService configService;

        private int isoItemId;

        public AdventureClubsTLQClaimIsoRewardAndLoadIslandFlow Init(int isoItemId)
        {
            this.isoItemId = isoItemId;
            return this;
        }

        public IEnumerator Execute()
        {
            // claim iso
            wooroutineRunner.StartCoroutine(tlqService.ClaimFinalReward());

            // The recent-rewardable id and the inventory tab are set in session state before the
            // island scene loads.
            AddRewardableIsoItem();

            yield return sceneManager.LoadScene<LoaderSceneUIRoot>(false);
            // Waits for initialization so IslandUIRoot can be looked up straight afterwards.
            yield return sceneManager.LoadSceneAndAwaitInitialization<IslandRoot>(true, true);

            SetUpInventoryNotification();
        }

        private void AddRewardableIsoItem()
        {
            recentlyAddedRewardables.AddRewardableId(isoItemId.ToString());
            sessionService.openInventoryWithCategory = InventoryTabType.Rewardables;
        }

        private void SetUpInventoryNotification()
        {
            // Skipped when no IslandUIRoot is loaded.
            IslandUIRoot islandUi = sceneManager.Get<IslandUIRoot>();
            if (islandUi != null)
            {
                islandUi.islandUIView.SetupInventoryNotification();
            }
        }
    }
}
