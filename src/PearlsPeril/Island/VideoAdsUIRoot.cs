/*
 * Popup around rewarded video ads with three panels: a start panel, a follow-up panel and an error
 * panel. The follow-up panel shows the reward just earned and may offer another ad. Each public
 * Show method sets the watch button's text and click action, then makes its own panel the visible
 * one. Watching runs the caller's action and then closes the popup, and every close, including one
 * from the back button, is tracked.
 */
using System;
using Alsanor.MinMVC;
using Alsanor.UguiExtensions.SpriteLibrary;
using PearlsPeril.GameState;
using PearlsPeril.Localization;
using PearlsPeril.Logging;
using PearlsPeril.Shared;
using PearlsPeril.VideoAds;
using Shared.Audio;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace PearlsPeril.Island
{
    public class VideoAdsUIRoot : ABaseSceneRoot
    {
        [Inject] public ILocalizationService localization;
        [Inject] public ILog log;
        [Inject] public DailyVideoAdsService dailyVideoAdsService;
        [Inject] public TrackingService trackingService;
        [Inject, HideInInspector] public AudioController audioController;
        public Button watchButton;
        public GameObject watchPanel;
        public GameObject watchNextPanel;
        public GameObject handleErrorPanel;
        public TMP_Text buttonText;
        public TMP_Text comebackText;
        public TMP_Text watchNextText;
        public TMP_Text rewardText;
        public Image rewardIcon;
        public SpriteLibrary materials;
        public SpriteLibrary rewards;

        public void ShowErrorPanel()
        {
            // In the error case the watch button only closes the popup.
            SetupWatchButton("popup.video_ad_end2.button", ClosePopup);

            ActivatePanel(handleErrorPanel);
            trackingService.TrackUiUsage("ui_usage__daily_ads_error");
        }

        public void ShowWatchVideoAdPanel(Action onWatch)
        {
            SetupWatchButton("popup.video_ad_start.button", () => { ExecuteThenClose(onWatch); });

            ActivatePanel(watchPanel);
            trackingService.TrackUiUsage("ui_usage__daily_ads_open");
        }

        public void ShowWatchNextAdPanelWithReward(Resource reward, Action onWatch)
        {
            SetReward(reward);

            audioController.PlaySFX("ho_highscore_chest.mp3", false);

            ShowWatchNextAdPanel(onWatch);
            trackingService.TrackUiUsage("ui_usage__daily_ads_open");
        }

        private void ShowWatchNextAdPanel(Action onWatch)
        {
            bool shouldShowDailyAds = dailyVideoAdsService.ShouldSeeDailyAds;

            // When no more daily ads should be seen, the button's parent and the next-ad text are
            // hidden and the come-back text is shown instead. In that case no click action is
            // added.
            buttonText.transform.parent.gameObject.SetActive(shouldShowDailyAds);
            watchNextText.gameObject.SetActive(shouldShowDailyAds);
            comebackText.gameObject.SetActive(!shouldShowDailyAds);

            if (shouldShowDailyAds)
            {
                // Precaching starts only when another ad will be offered.
                FyberPlugin.CacheManager.StartPrecaching();
                log.Info("VideoAdsUIRoot: Start Precaching video ad");

                SetupWatchButton("popup.video_ad_another.button", () => { ExecuteThenClose(onWatch); });
            }

            ActivatePanel(watchNextPanel);
        }

        private void SetupWatchButton(string textKey, UnityAction call)
        {
            watchButton.enabled = true;
            watchButton.onClick.AddListener(call);
            // The text is set by key through the localizer component rather than assigned
            // directly.
            buttonText.transform.GetComponent<PPTextLocalizer>().SetKey(textKey);
        }

        private void ExecuteThenClose(Action action)
        {
            action?.Invoke();
            ClosePopup();
        }

        private void ActivatePanel(GameObject panel)
        {
            // When one of the three panels is passed, exactly that panel is active; any other
            // object hides all three.
            watchPanel.SetActive(panel == watchPanel);
            watchNextPanel.SetActive(panel == watchNextPanel);
            handleErrorPanel.SetActive(panel == handleErrorPanel);
        }

        private void SetReward(Resource reward)
        {
            if (reward == null)
            {
                // A null reward leaves the previously shown text and icon in place.
                return;
            }

            string rewardName = localization.GetText(reward.LocalizedNameKey);
            // For example, an amount of 5 gives "+5 " followed by the localized name.
            rewardText.text = string.Format("+{0} {1}", reward.Amount, rewardName);

            Sprite sprite = null;
            if (reward.Type == ResourceType.Material)
            {
                // Material sprites are keyed by type and id, so id 3 gives "Material-3". Other
                // rewards are looked up by name.
                sprite = materials[reward.Type + $"-{reward.Id}"];
            }
            else
            {
                sprite = rewards.FindSprite(reward.Name);
            }

            rewardIcon.SetSprite(sprite);
        }

        protected override void OnEnable()
        {
            onBackButtonSignal.AddListener(ClosePopup);
            base.OnEnable();
        }

        protected override void OnDisable()
        {
            onBackButtonSignal.RemoveListener(ClosePopup);
            base.OnDisable();
        }

        private void ClosePopup()
        {
            trackingService.TrackUiUsage("ui_usage__daily_ads_close");
            CloseView();
        }
    }
}
