/*
 * Runs leaving a club as one coroutine. It opens a dialogue popup with a preloader, lets
 * adventureClubsService remove the member from the club, then swaps in a success message with a
 * continue button. It ends once the popup is disabled. Nothing is reported back, so the caller
 * learns of completion only when the coroutine ends.
 */
using System.Collections;
using PearlsPeril.AdventureClubs.Shared;
using PearlsPeril.Localization;
using Alsanor.Coroutines;
using Alsanor.MinMVC;
using Alsanor.Signals;
using Alsanor.UnityFramework;

namespace PearlsPeril.AdventureClubs.Leave {
    public class AdventureClubsLeaveFlow {
        [Inject]
        public AdventureClubsService adventureClubsService;

        [Inject]
        public ILocalizationService localizationService;

        [Inject]
        public ISceneManager sceneManager;

        private readonly AdventureClubModel club;
        private readonly AdventureClubMemberModel member;

        //===========================================
        //CONSTRUCTORS
        //===========================================

        public AdventureClubsLeaveFlow (AdventureClubModel club, AdventureClubMemberModel member)
        {
            this.club = club;
            this.member = member;
        }

        public IEnumerator ExecuteAsWooroutine ()
        {
            //Open Popup
            Wooroutine<AdventureClubsGenericDialoguePopupUIRoot> popupWooroutine =
                sceneManager
                    .LoadSceneAndAwaitInitialization<AdventureClubsGenericDialoguePopupUIRoot>(true, true);
            // Waits until the popup scene is loaded and initialized before setting its texts.
            yield return popupWooroutine;
            AdventureClubsGenericDialoguePopupUIRoot popup = popupWooroutine.ReturnValue;

            popup.SetTitleText(localizationService.GetText("popup.families.family.leave"));
            popup.SetPreloaderVisibility(true);

            // The success text follows once LeaveClub finishes, which it does only when the
            // server has confirmed the leave.
            yield return adventureClubsService.LeaveClub(club, member);

            popup.SetTitleText(localizationService.GetText("popup.families.success_title"));
            popup.SetPreloaderVisibility(false);
            popup.SetDescription(localizationService.GetText("popup.families.ask_to_join.leave_success"));
            popup.SetButtonVisibility(true);
            popup.SetButtonText(localizationService.GetText("popup.families.unlock.continue"));

            // The coroutine ends only after the player dismisses the popup.
            yield return AwaitSignal.WaitFor(popup.onDisabledSignal);
        }
    }
}
