/*
 * Runs joining a club as one coroutine: open a dialogue popup with a preloader, send the join
 * request, show the outcome, track it, wait for the popup to close and report whether the player
 * is now a member. The injected fields must be filled before ExecuteAsWooroutine runs. The caller
 * gets the result only through the signal passed to the constructor.
 */
using System.Collections;
using PearlsPeril.AdventureClubs.Shared;
using PearlsPeril.Backend;
using PearlsPeril.Localization;
using PearlsPeril.Shared;
using PearlsPeril.Tracking;
using Shared.Audio;
using Alsanor.Coroutines;
using Alsanor.MinMVC;
using Alsanor.Signals;
using Alsanor.UnityFramework;

namespace PearlsPeril.AdventureClubs.Join {
    public class AdventureClubsJoinFlow {
        [Inject]
        public AdventureClubsService adventureClubsService;

        [Inject]
        public ILocalizationService localizationService;

        [Inject]
        public TrackingService trackingService;

        [Inject]
        public AudioController audioController;

        [Inject]
        public IWooroutineRunner wooroutineRunner;

        [Inject]
        public ISceneManager sceneManager;

        private readonly AdventureClubModel club;
        private readonly PPSignal<bool> wasJoinClubSuccessfulSignal;

        //===========================================
        //CONSTRUCTORS
        //===========================================

        public AdventureClubsJoinFlow (AdventureClubModel club, PPSignal<bool> wasJoinClubSuccessfulSignal)
        {
            this.club = club;
            this.wasJoinClubSuccessfulSignal = wasJoinClubSuccessfulSignal;
        }

        //===========================================
        //GETTERS
        //===========================================
        private static string Open => MembershipType.Open.ToString();
        /// <summary>
        /// Both strings are compared with the membership_mode the server returns.
        /// </summary>
        private static string ApprovalNeeded => MembershipType.ApprovalNeeded.ToString();

        //===========================================
        //METHODS
        //===========================================

        public IEnumerator ExecuteAsWooroutine ()
        {
            // Stays false unless the request succeeded for an Open club. A successful request to a
            // club that needs approval still counts as not joined.
            bool wasJoinClubSuccessful = false;

            // Open Popup
            Wooroutine<AdventureClubsGenericDialoguePopupUIRoot> popupWooroutine =
                sceneManager
                    .LoadSceneAndAwaitInitialization<AdventureClubsGenericDialoguePopupUIRoot>(true, true);
            // Waits until the popup scene is loaded and initialized before any text is set on it.
            yield return popupWooroutine;
            AdventureClubsGenericDialoguePopupUIRoot popup = popupWooroutine.ReturnValue;
            popup.SetTitleText(localizationService.GetText("popup.families.ask_to_join.please_wait"));
            popup.SetPreloaderVisibility(true);

            // Send join-request
            Wooroutine<AdventureClubsJoinRequestResponseData> joinCoroutine =
                wooroutineRunner.StartWooroutine<AdventureClubsJoinRequestResponseData>(adventureClubsService.SendJoinRequest(club.ClubId, false));
            yield return joinCoroutine;
            AdventureClubsJoinRequestResponseData response = joinCoroutine.ReturnValue;

            // Once the response arrives, the preloader is replaced by a continue button.
            popup.SetButtonVisibility(true);
            popup.SetButtonText(localizationService.GetText("popup.families.unlock.continue"));
            popup.SetPreloaderVisibility(false);
            popup.SetTitleText(GetLocalisation(response.success, response.membership_mode, true));
            // Only the description gets the club name parameter, taken from the local model. The
            // name label uses the name from the response.
            popup.SetDescription(GetLocalisation(response.success, response.membership_mode, false,
                                                 new LocaParam("family_name", club.Name)));
            popup.SetClubNameVisibility(response.success);
            popup.SetClubName(response.name);
            // The request image shows only for a successful request to a club that needs approval.
            popup.SetRequestImageVisibility(response.success && response.membership_mode == ApprovalNeeded);

            if (response.success && response.membership_mode == Open) {
                wasJoinClubSuccessful = true;
                popup.SetCrest(response.crest_id);
                audioController.PlaySFX("ho_highscore_normal.mp3");
            }

            trackingService.TrackAdventureClubJoin(response.success, MembershipType.FromString(response.membership_mode));
            // Waits until the popup is disabled, so the signal fires only after the player
            // dismisses it.
            yield return AwaitSignal.WaitFor(popup.onDisabledSignal);

            wasJoinClubSuccessfulSignal.Dispatch(wasJoinClubSuccessful);
        }
        
        /// <summary>
        /// Picks a key from success, mode and headline-or-body, then localizes it with the given
        /// parameters. Any successful mode other than Open gets the success_open keys, not just
        /// ApprovalNeeded. For example, success with ApprovalNeeded and isHeadline true gives
        /// "popup.families.ask_to_join.success_open.headline2". On failure the mode is ignored.
        /// </summary>
        private string GetLocalisation (bool success, string mode, bool isHeadline, params LocaParam[] arr)
        {
            string locaKey = null;

            if (success) {
                if (mode == Open) {
                    if (isHeadline) {
                        locaKey = "popup.families.ask_to_join.success_auto_open.headline";
                    }
                    else {
                        locaKey = "popup.families.ask_to_join.success_auto_open2";
                    }
                }
                else if (isHeadline) {
                    locaKey = "popup.families.ask_to_join.success_open.headline2";
                }
                else {
                    locaKey = "popup.families.ask_to_join.success_open2";
                }
            }
            else if (isHeadline) {
                locaKey = "popup.families.ask_to_join.failure.headline";
            }
            else {
                locaKey = "popup.families.ask_to_join.failure";
            }

            return locaKey != null ? localizationService.GetText(locaKey, arr) : string.Empty;
        }
    }
}
