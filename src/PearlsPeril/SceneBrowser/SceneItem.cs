/*
 * Adds mastery bars, a scene-complete status, an event icon, a leaderboard and a shop shortcut on
 * top of ASceneItem. The playable override shows mastery and the leaderboard button; the
 * progress-locked and previous-scene overrides hide both. The view reuses the same item for every
 * chapter. For that reason, Init clears the mastery fills and each listener is removed before it
 * is added again. The leaderboard loads its data only when a flip reaches its halfway point while
 * the leaderboard object is active.
 */
using PearlsPeril.Island;
using PearlsPeril.Leaderboard;
using PearlsPeril.Localization;
using PearlsPeril.Shared;
using Shared.Audio;
using PearlsPeril.Events;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Alsanor.MinMVC;

namespace PearlsPeril.SceneBrowser
{
    public class SceneItem : ASceneItem
    {
        public Button shopBtn;
        public Button leaderBoardBtn;
        public GameObject panelMasteryStatus;
        public TextMeshProUGUI textMasteryStatus;
        public ImageFillController[] masteries;
        public Animator animatorSceneUnlock;
        public LeaderboardPanel leaderboard;
        public Image eventIcon;

        [Inject]
        public AudioController audioController;
        [Inject]
        public EventService eventService;
        [Inject]
        public SessionService sessionService;

        public override void Init(SceneItemDisplayData displayData)
        {
            // Reset before base.Init, because fills are set only in the playable state. Without
            // this, a locked item would keep another chapter's bars.
            ResetMasteryProgress();

            base.Init(displayData);

            // The chapter number comes from the scene id, so each item checks its own chapter for
            // an event.
            if (eventService.HasActiveEvent && eventService.HasEventForChapter(SceneService.GetChapterNumber(displayData.id)))
            {
                eventIcon.SetSprite(eventService.ActiveEventBundle.GetSprite("ev-main-icon-small.png"));
                eventIcon.gameObject.SetActive(true);
            }
            else
            {
                eventIcon.gameObject.SetActive(false);
            }

            // Removed first, so reusing the item keeps one handler.
            shopBtn.onClick.RemoveListener(HandleShopButtonClicked);
            shopBtn.onClick.AddListener(HandleShopButtonClicked);
        }

        protected override void SetIsPlayable(SceneItemDisplayData displayData)
        {
            base.SetIsPlayable(displayData);

            // Progress values fill the bars in order. A value of 0.5 shows a half-filled bar.
            SetupMasteryProgresses(displayData.masteries);
            SetupMasteryStatus(displayData.masteries);

            ItemFlipper itemFlipper = GetComponent<ItemFlipper>();
            // Removed first, since the scene can become playable again on a reused item. The
            // leaderboard only loads once a flip has actually made it visible.
            itemFlipper.SignalHalfFlipped.RemoveListener(ItemFlipped);
            itemFlipper.SignalHalfFlipped.AddListener(ItemFlipped);
            leaderBoardBtn.gameObject.SetActive(true);

            // The view clears this flag after one read, so the animation and sound play once per
            // unlock.
            if (displayData.showUnlockAnimation)
            {
                animatorSceneUnlock.gameObject.SetActive(true);
                audioController.PlaySFX("iso_popup_unlock_scene.mp3");
            }
        }

        private void ItemFlipped(ItemFlipper flippedItem)
        {
            // An inactive leaderboard is skipped; it is only initialised when it is showing in the
            // hierarchy.
            if (leaderboard.gameObject.activeInHierarchy)
            {
                leaderboard.Init(sceneId);
            }
        }

        protected override void SetIsProgressLocked(SceneItemDisplayData displayData)
        {
            base.SetIsProgressLocked(displayData);

            // Shows the amount still needed, taken from valueToUnlock, in the localized text.
            unlockText.text = localizationService.GetText("popup.ios.scene_browser.prestige_left", new LocaParam("amount", displayData.valueToUnlock));

            panelMasteryStatus.SetActive(false);
            leaderBoardBtn.gameObject.SetActive(false);
        }

        protected override void SetNeedToPlayPreviousScene(SceneItemDisplayData displayData)
        {
            base.SetNeedToPlayPreviousScene(displayData);

            panelMasteryStatus.SetActive(false);
            leaderBoardBtn.gameObject.SetActive(false);
        }

        #region mastery

        private void ResetMasteryProgress()
        {
            for (int i = 0; i < masteries.Length; i++)
            {
                masteries[i].FillAmount = 0f;
            }
        }

        private void SetupMasteryProgresses(float[] progresses)
        {
            // Iterates over the progress array. The masteries array must hold at least that many
            // fills, and the default data has five.
            for (int i = 0; i < progresses.Length; i++)
            {
                masteries[i].FillAmount = progresses[i];
            }
        }

        private void SetupMasteryStatus(float[] progresses)
        {
            bool showStatus = false;

            //SCENE COMPLETE check
            if (progresses[4] >= 1f)
            {
                showStatus = true;
                textMasteryStatus.text = localizationService.GetText("popup.scene_browser.scene_complete");
            }

            panelMasteryStatus.SetActive(showStatus);
        }

        #endregion

        private void HandleShopButtonClicked()
        {
            // Stores the category on the session service before the island scenes load.
            sessionService.openShopWithCategory = "any";
            // Same scene order as the view's LoadIsland: the loader UI first, then the island
            // root.
            sceneManager.LoadScene<PearlsPeril.Island.LoaderSceneUIRoot>(false, null, true);
            sceneManager.LoadScene<PearlsPeril.Island.IslandRoot>(true, null, true);
        }
    }
}
