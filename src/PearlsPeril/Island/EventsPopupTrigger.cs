/*
 * Trigger for an active event whose tutorial still needs showing. It first opens a blocking
 * overlay with the character sprite and intro text from the event bundle; any click dismisses it
 * and the overlay is unloaded. Then the main events popup opens, and completion is signalled only
 * once that popup is destroyed.
 */
using PearlsPeril.Events;
using PearlsPeril.Tutorial;
using UnityEngine;
using Alsanor.MinMVC;
using Alsanor.TriggerManager;

namespace PearlsPeril.Island
{
    public class EventsPopupTrigger : ATrigger
    {
        [Inject] public EventService eventService;

        public override bool IsPending => eventService.HasActiveEvent && eventService.NeedsToShowTutorial;

        public override void Trigger()
        {
            StartCoroutine(ShowEventPopup());
        }

        System.Collections.IEnumerator ShowEventPopup()
        {
            // Read once up front; the same bundle supplies both the character sprite and the intro
            // text.
            var bundle = eventService.ActiveEventBundle;

            var tutorialLoad = sceneManager.LoadScene<SimpleTutorialOverlayRoot>(true, null, true);
            yield return tutorialLoad;
            var tutorialPopup = tutorialLoad.ReturnValue;
            tutorialPopup.IsBlocking = true;
            tutorialPopup.SetCharacterSprite(bundle.GetSprite("ev-character.png"));
            tutorialPopup.ShowMessage(bundle.GetText("character_intro"));
            yield return tutorialPopup.AnyClickSignal.Await();
            // The overlay is unloaded before the main popup loads, so the two never overlap.
            sceneManager.Unload<SimpleTutorialOverlayRoot>();

            var eventLoad = sceneManager.LoadSceneAndAwaitInitialization<EventsMainPopupRoot>(true, true);
            yield return eventLoad;
            var eventPopup = eventLoad.ReturnValue;
            yield return eventPopup.onDestroyedSignal.Await();
            CompletedSignal.Dispatch();
        }
    }
}
