/*
 * Drives the rating dialog as a small state machine whose states map one-to-one onto the panels
 * array by index. The dialog opens on the like/dislike question and moves to a feedback or rate
 * panel after the answer. Every closing button goes through CloseWithParamaters, which sends a
 * tracking event, updates the rating service and closes the view. Whether the service keeps asking
 * depends only on remindMe: true schedules the next threshold, false stops asking.
 */
namespace PearlsPeril.RatingFilter {
    using System;
    using Environment;
    using Shared;
    using UnityEngine;
    using UnityEngine.UI;
	using Alsanor.MinMVC;

    public class RatingUIRoot : ABaseSceneRoot {
        #region Fields
        public const bool DID_CLOSE_EXPLICIT = true;
        public const bool SHOULD_REMIND_ME = true;
        public const bool LIKES_GAME = true;
        public const bool DID_RATE = true;

        [SerializeField]
        private GameObject[] panels;
        [SerializeField]
        private Button mainBackgroundButton, buttonLike, buttonDislike, buttonNoThanks, 
                       buttonRemindLater, buttonRate, buttonContinue;
        [SerializeField]
        private Button closeButtonFilter, closeButtonFeedback, closeButtonRate, closeButtonContinue;
        [Inject]
        public IEnvironment environment;
        [Inject]
        public TrackingService trackingService;
        [Inject]
        public IRatingFilterService ratingFilterService;

        private State currentState;

        /// True if the user likes the game, false if not. Null if the user has not answered yet.
        private bool? likesToPlayGame = null;
        #endregion
        
        #region Behaviour Callbacks
        protected override void Awake() {
            base.Awake();
            // Set in Awake so only the question panel is active before the first frame; the button
            // handlers are added later in Start.
            SetState(State.Filter);
        }

        void Start() {
            AddButtonHandlers();
        }

        protected override void OnEnable() {
            // Added here and removed in OnDisable, so each enable registers the back handler once.
            onBackButtonSignal.AddListener(HandleBackButton);
            base.OnEnable();
        }

        protected override void OnDisable() {
            onBackButtonSignal.RemoveListener(HandleBackButton);
            base.OnDisable();
        }
        #endregion

        #region Private API
        private void SetState(State state) {
            currentState = state;
            for (int i = 0; i < panels.Length; i++) {
                // Relies on panels being ordered like State: Filter at 0, Feedback 1, Rate 2,
                // Continue 3; every other panel is deactivated.
                panels[i].SetActive(i == (int)currentState);
            }
        }

        private void AddButtonHandlers() {
            mainBackgroundButton .onClick.AddListener(HandleBackButton);
            buttonLike           .onClick.AddListener(() => HandleLikeButton(true));
            buttonDislike        .onClick.AddListener(() => HandleLikeButton(false));
            // The background, the back button and the filter and rate close buttons all pass
            // remindMe true, so closing without a choice only moves to the next threshold. No
            // thanks and closing the feedback panel stop asking.
            closeButtonFilter    .onClick.AddListener(() => CloseWithParamaters(remindMe: true, explicitClose: true, didRate: false));
            buttonNoThanks       .onClick.AddListener(() => CloseWithParamaters(remindMe: false, explicitClose: false, didRate: false));
            buttonRemindLater    .onClick.AddListener(() => CloseWithParamaters(remindMe: true, explicitClose: false, didRate: false));
            closeButtonFeedback  .onClick.AddListener(() => CloseWithParamaters(remindMe: false, explicitClose: true, didRate: false));
            buttonRate           .onClick.AddListener(HandleRateButton);
            closeButtonRate      .onClick.AddListener(() => CloseWithParamaters(remindMe: true, explicitClose: true, didRate: false));
            buttonContinue       .onClick.AddListener(CloseView);
            closeButtonContinue  .onClick.AddListener(CloseView);
        }

        private void HandleLikeButton(bool likesGame) {
            likesToPlayGame = likesGame;
            bool usePostponedRating = ratingFilterService.UsePostponedRating();
            State rateState = usePostponedRating ? State.Continue : State.Rate;
            // Disliking shows the feedback panel; liking shows Rate, or Continue when postponed
            // rating is on.
            SetState(!likesGame ? State.Feedback : rateState);
            
            // In the postponed case the dialog stays open on its panel while the decision is
            // already recorded as remind-me.
            if (usePostponedRating) {
                ratingFilterService.PostponeRating();
                HandleDecision (remindMe: true, explicitClose: false, didRate: false);
            }
        }

        private void HandleBackButton() {
            CloseWithParamaters(remindMe: true, explicitClose: true, didRate: false);
        }

        private void HandleRateButton() {
            // Records the decision and closes the view before opening the store page; remindMe is
            // false, so the service stops asking.
            CloseWithParamaters(remindMe: false, explicitClose: false, didRate: true);
            RateGame();
        }

        private void RateGame() {
            string url = environment.Config.storeRatingUrl;
            // Without a configured store URL nothing is opened, but the decision above is still
            // recorded.
            if (!url.IsNullOrEmpty())
                Application.OpenURL(url);
        }

        public void CloseWithParamaters(bool remindMe, bool explicitClose, bool didRate) {
            HandleDecision(remindMe, explicitClose, didRate);
            CloseView();
        }

        private void HandleDecision(bool remindMe, bool explicitClose, bool didRate) {
            SendTrackingCall(remindMe, explicitClose, didRate);
            ratingFilterService.UpdateRatingFilterInfo(remindMe);
        }

        private void SendTrackingCall(bool remindMe, bool explicitClose, bool didRate) {
            AppRatingTrackingCall call = new AppRatingTrackingCall(remindMe, explicitClose, didRate, likesToPlayGame);
            if (!string.IsNullOrEmpty(call.Action)) {
                trackingService.TrackAppRating(call.Action, call.Decision);
            }
        }

        public class AppRatingTrackingCall {
            public string Action { get; private set; }
            public string Decision { get; private set; }

            const string LATER = "later", RATE = "rate", NO = "no", CLOSE = "close";

            /// <summary>
            /// Decision follows a fixed priority: explicit close, then remind-me, then rate, else
            /// no. Example: Remind later after liking gives app_rating__yes with later; closing the
            /// question before answering gives app_rating__close with an empty decision.
            /// </summary>
            public AppRatingTrackingCall(bool remindMe, bool explicitClose, bool didRate, bool? likesGame) {
                if (likesGame == null) {
                    Action = "app_rating__close";
                                        Decision = string.Empty;
                    return;
                } else {
                    Action = !likesGame.Value ? "app_rating__no" : "app_rating__yes";
                }
                if (explicitClose) { Decision = CLOSE; }
                else if(remindMe) { Decision = LATER; }
                else if (didRate) { Decision = RATE; }
                else { Decision = NO; }
            }
        }
        #endregion

        private enum State { Filter = 0, Feedback, Rate, Continue }
    }
}
