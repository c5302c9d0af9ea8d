/*
 * Trigger that opens the notifications inbox in send-ticket mode when the tournament service asks
 * for it. It marks the prompt as shown first, then starts loading the popup and sets up its
 * request type once the popup is initialized.
 */
using PearlsPeril.MultiFriendSelector;
using PearlsPeril.Shared;
using PearlsPeril.Tournament.Service;
using Alsanor.Coroutines;
using Alsanor.MinMVC;
using Alsanor.TriggerManager;
using Alsanor.UnityFramework;

namespace PearlsPeril.Tournament
{
    public class SendTournamentTicketsTrigger : ATrigger
    {
        [Inject]
        public TournamentService tournamentService;

        public override bool IsPending
        {
            get
            {
                return tournamentService.ShouldShowSendTickets;
            }
        }

        public override bool IsFinal
        {
            get
            {
                return true;
            }
        }

        public override void Trigger()
        {
            tournamentService.HasShownSendTickets();
            
            sceneManager.LoadSceneAndAwaitInitialization<NotificationsInboxPopupRoot>(true, true)
                .OnComplete += wooRoot =>
                {
                    // Runs only after the popup has loaded and initialized, so it can run after
                    // CompletedSignal below has already fired.
                    wooRoot.ReturnValue.Init(FacebookRequestService.RequestType.send_ticket, false);
                };
            
            // Completion is signalled right after the load starts, without waiting for the popup.
            CompletedSignal.Dispatch();
        }
    }
}
