/*
 * Trigger that, when an event has finished or expired, shows the end-of-event popup with that
 * event's bundle and waits until the popup is destroyed. It then finishes the event in the service
 * and signals completion. An expired event takes priority over a finished active one, both when
 * choosing the bundle and when choosing which finish call to make.
 */
using PearlsPeril.Events;
using PearlsPeril.Localization;
using PearlsPeril.Shared;
using UnityEngine;
using Alsanor.MinMVC;
using Alsanor.TriggerManager;

namespace PearlsPeril.Island
{
    public class EventOverPopupTrigger : ATrigger
    {
        [Inject] public EventService eventService;
        [Inject] public ILocalizationService localizationService;

        public override bool IsPending => eventService.HasFinishedActiveEvent || eventService.HasExpiredEvent;

        public override void Trigger()
        {
            StartCoroutine(ShowEventPopup());
        }

        System.Collections.IEnumerator ShowEventPopup()
        {
            // Checked again at run time; if neither condition holds, completion is dispatched
            // without showing anything.
            if (eventService.HasExpiredEvent || eventService.HasFinishedActiveEvent)
            {
                var bundle = eventService.HasExpiredEvent
                    ? eventService.ExpiredEventBundle
                    : eventService.ActiveEventBundle;
                var endSceneLoad = sceneManager.LoadSceneAndAwaitInitialization<EventOverPopupRoot>(true, true);
                endSceneLoad.OnComplete += (root) => { root.ReturnValue.Init(bundle); };
                yield return endSceneLoad;
                // The event is finished only after the popup is gone, so it stays unfinished while
                // the popup is open.
                yield return endSceneLoad.ReturnValue.onDestroyedSignal.Await();

                if (eventService.HasExpiredEvent)
                {
                    eventService.FinishExpiredEvent();
                }
                else
                {
                    eventService.FinishActiveEvent();
                }

                yield return null;
            }

            CompletedSignal.Dispatch();
        }
    }
}
