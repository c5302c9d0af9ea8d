/*
 * Scene root for the island UI. Start blocks input, counts the visit, sets up the left sidebar and
 * starts loading extra UI assets for the active season and the current sale theme. Input is
 * unblocked when the trigger manager reports that its popup triggers are finished. The back button
 * is wired only after ActivateInteraction and is unwired on disable. Destruction marks the island
 * as seen and unloads the loaded assets.
 */
using PearlsPeril.Config;
using PearlsPeril.GameState;
using PearlsPeril.GameStateServices;
using PearlsPeril.Shared;
using PearlsPeril.Shop;
using System.Collections;
using UnityEngine;
using Alsanor.Signals;
using Alsanor.MinMVC;
using Alsanor.TriggerManager;
using Alsanor.UnityFramework;
using PearlsPeril.Interstitials;

namespace PearlsPeril.Island
{
    public class IslandUIRoot : ABaseSceneRoot
    {
        public IslandUIView islandUIView;
        public IslandLeftSidebarPanel islandLeftSidebar;
        public PPTriggerManager triggerManager;
        [Inject] public PPDownloadService ppDownloadService;
        [Inject] public SalesManager salesManager;
        [Inject] public IConfigService configService;
        [Inject] public SessionService sessionService;
        [Inject] public IInterstitialsService interstitialsService;

        public readonly IslandAdditionalUILoader islandUiLoader = new IslandAdditionalUILoader();

        private string SalesTheme
        {
            get
            {
                var product = salesManager.TimeLimitedOffer;
                // Yields null when there is no time-limited offer or the offer has no sales
                // config, and the loader receives that null as it is.
                return product == null || product.salesConfig == null ? null : product.salesConfig.theme;
            }
        }

        private void Start()
        {
            // AddListenerOnce makes the handler run for a single firing only.
            triggerManager.triggersFinished.AddListenerOnce(HandlePopupTriggerSignals);
            islandUIView.BlockInteraction(false);
            // Every Start of this root counts as one island visit.
            sessionService.IslandVisits++;

            islandLeftSidebar.Init();

            StartCoroutine(LoadRoutine());
        }

        public void Refresh()
        {
            // Re-runs the sidebar's Init so button visibility is recomputed from current state.
            islandLeftSidebar.Init();
        }

        private IEnumerator LoadRoutine()
        {
            // Waits for the loader to finish before the view receives saleAssets.
            yield return islandUiLoader.Load(SalesTheme, configService.Get<IsoConfig>().active_season, ppDownloadService);
            islandUIView.Init(islandUiLoader.saleAssets);
        }

        private void HandlePopupTriggerSignals()
        {
            islandUIView.UnblockInteraction();
            // Once the popup triggers are done, interstitial eligibility is cleared along with the
            // unblock.
            interstitialsService.EligibleForInterstitial = false;
        }

        public void ActivateInteraction()
        {
            onBackButtonSignal.AddListener(HandleBackButton);
        }

        protected override void OnDisable()
        {
            onBackButtonSignal.RemoveListener(HandleBackButton);
            base.OnDisable();
        }

        private void HandleBackButton()
        {
            sceneManager.LoadScene<QuitGameUIRoot>();
        }

        protected override void OnDestroy()
        {
            if (sessionService != null)
            {
                // Guarded because the injected service may still be null if the root is destroyed
                // early.
                sessionService.islandSeen = true;
            }

            // Loaded assets are released before the base class tears down the scene root.
            islandUiLoader.Unload();
            base.OnDestroy();
        }
    }
}
