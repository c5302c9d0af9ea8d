/*
 * Shows a popup that offers to extend a booster token by watching a video ad, and reports the
 * outcome through two signals. Init fills the icons and labels for the given resource, wires both
 * buttons and reveals the popup panel, which Start hides. The watch button blocks input and asks
 * the video ad service to play an ad. Its callback then switches the popup into a success or error
 * state, and where no retry is offered it rewires the watch button to deactivate the popup. The
 * close button dispatches the cancel signal and closes the view.
 */
using TMPro;
using Alsanor.MinMVC;
using UnityEngine;
using UnityEngine.UI;
using System;
using PearlsPeril.GameState;
using Alsanor.Signals;
using PearlsPeril.VideoAds;
using PearlsPeril.Tracking;
using PearlsPeril.Config;
using PearlsPeril.Localization;

namespace PearlsPeril.BoosterTokens
{
    public class BoosterTokenVideoAdsPopupRoot : ABaseSceneRoot
    {
        [Inject]
        public ILocalizationService localizationService;
        [Inject]
        public IBoosterTokenVideoAdsService boosterVideoAdsService;
        [Inject]
        public IVideoAdsService videoAdsService;
        [Inject]
        public PearlsPeril.Config.IConfigService configService;

        [SerializeField]
        private Button closeButton;
        [SerializeField]
        private Button watchButton;
        [SerializeField]
        private Alsanor.UguiExtensions.SpriteLibrary.SpriteLibrary libTokenImages;
        [SerializeField]
        private Image stopwatchImage;
        [SerializeField]
        private Image tokenIconImage;
        [SerializeField]
        private GameObject errorIcon;
        [SerializeField]
        private GameObject blockingPanel;

        [SerializeField]
        private GameObject popup;
        [SerializeField]
        private TMP_Text amountLabel;
        [SerializeField]
        private TMP_Text headerLabel;
        [SerializeField]
        private TMP_Text messageLabel;
        [SerializeField]
        private TMP_Text buttonLabel;

        /// <summary>
        /// Set by Init and used later both for the success text and as the payload of both signals.
        /// </summary>
        private Resource resource;
        /// <summary>
        /// Both signals are created inside Init, so they stay null until Init runs, and anything
        /// subscribed before a later Init call is dropped.
        /// </summary>
        public PPSignal<Resource> OnVideoAdWatchComplete
        {
            get;
            private set;
        }

        public PPSignal<Resource> OnVideoAdWatchCancel
        {
            get;
            private set;
        }

        private void Start()
        {
            popup.SetActive(false);
        }

        /// <summary>
        /// Each call also adds the button listeners again, so the handlers stay attached once per
        /// call.
        /// </summary>
        public void Init(Resource resource)
        {
            OnVideoAdWatchComplete = new PPSignal<Resource>();
            OnVideoAdWatchCancel = new PPSignal<Resource>();

            this.resource = resource;
            var stopwatchIcon = BoosterTokenViewUtils.GetStopWatchIcon(resource, libTokenImages);
            stopwatchImage.SetSprite(stopwatchIcon);
            var tokenIcon = BoosterTokenViewUtils.GetBoosterTokenIcon(resource, libTokenImages);
            tokenIconImage.SetSprite(tokenIcon);

            amountLabel.text = resource.Amount.ToString();
            headerLabel.text = localizationService.GetText("boosttoken.extension.title.offer");
            messageLabel.text = localizationService.GetText("boosttoken.extension.offer");
            buttonLabel.text = localizationService.GetText("popup.video_ad_start.button");

            watchButton.onClick.AddListener(HandleOnWatchVideo);
            closeButton.onClick.AddListener(HandleDismissVideo);

            // Resets the error visuals so the popup always opens in its offer state, with the
            // stopwatch showing.
            errorIcon.SetActive(false);
            stopwatchImage.gameObject.SetActive(true);

            popup.SetActive(true);
        }

        protected override void OnEnable()
        {
            // The back button only deactivates this object; it neither dispatches the cancel
            // signal nor calls CloseView.
            onBackButtonSignal.AddListener(Deactivate);
            base.OnEnable();
        }

        protected override void OnDisable()
        {
            onBackButtonSignal.RemoveListener(Deactivate);
            base.OnDisable();
        }

        private void Deactivate()
        {
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Error and Cancelled keep HandleOnWatchVideo on the watch button so the player can retry,
        /// while Unavailable turns it into a continue button. Any other result leaves the text
        /// unchanged, but input is unblocked in every case.
        /// </summary>
        private void OnVideoCallback(VideoAdResult result)
        {
            switch(result)
            {
                case VideoAdResult.Success:
                    ShowSuccess();
                    // The text is switched to success before the service and the listeners are
                    // told, so they already see the final state.
                    boosterVideoAdsService.VideoAdWatchComplete();
                    OnVideoAdWatchComplete.Dispatch(resource);
                    break;
                case VideoAdResult.Error:
                case VideoAdResult.Cancelled:
                    ShowVideoError(true);
                    break;
                case VideoAdResult.Unavailable:
                    ShowVideoError(false);
                    break;
            }
            BlockInteraction(false);
        }

        private void ShowSuccess()
        {
            headerLabel.text = localizationService.GetText("boosttoken.extension.title.offer");
            // The message shows the current amount plus the configured extension; for example, an
            // Amount of 3 and an extension of 2 display 5.
            var tokenAmount = resource.Amount + configService.Get<VideoAdsRewardsConfig>().boosterTokenRewardExtension;
            messageLabel.text = localizationService.GetText("boosttoken.extension.success", 
                new LocaParam("token_duration", tokenAmount),
                new LocaParam("boost_type", localizationService.GetTextForResource(resource.Type, resource.Id)));

            buttonLabel.text = localizationService.GetText("button.continue");
            var tokenIcon = BoosterTokenViewUtils.GetBoosterTokenIcon(resource, libTokenImages);
            tokenIconImage.SetSprite(tokenIcon);
            // Swapping the listener makes the continue press close the popup instead of starting
            // another ad.
            watchButton.onClick.RemoveListener(HandleOnWatchVideo);
            watchButton.onClick.AddListener(Deactivate);
        }

        private void ShowVideoError(bool canRetry)
        {
            headerLabel.text = localizationService.GetText("boosttoken.extension.title.fail");
            if(canRetry)
            {
                messageLabel.text = localizationService.GetText("boosttoken.extension.fail");
                buttonLabel.text = localizationService.GetText("boosttoken.extension.button.retry");
            }
            else
            {
                messageLabel.text = localizationService.GetText("popup.video_ad.error_ios.body");
                buttonLabel.text = localizationService.GetText("button.continue");
                watchButton.onClick.RemoveListener(HandleOnWatchVideo);
                watchButton.onClick.AddListener(Deactivate);
            }
            errorIcon.SetActive(true);
            stopwatchImage.gameObject.SetActive(false);
            gameObject.SetActive(true);
        }

        /// <summary>
        /// The parameter defaults to true, so calling BlockInteraction() with no argument blocks
        /// input.
        /// </summary>
        private void BlockInteraction(bool block = true)
        {
            blockingPanel.SetActive(block);
        }
        
        private void HandleOnWatchVideo()
        {
            // The panel stops further presses while the ad is pending, and OnVideoCallback clears
            // it on every result.
            BlockInteraction();
            videoAdsService.ShowVideoAd(TrackingSource.ADS_FROM_BOOSTER, OnVideoCallback);
        }

        private void HandleDismissVideo()
        {
            // The cancel signal is dispatched before the view closes, so listeners receive the
            // resource first.
            OnVideoAdWatchCancel.Dispatch(resource);
            CloseView<BoosterTokenVideoAdsPopupRoot>();
        }
    }
}
