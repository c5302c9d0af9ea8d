/*
 * Drives the task card while a task is playable. On entry it sends a claimable task to the claim
 * state and a not-yet-active task to the wait state; otherwise it arms the play and skip controls.
 * Play opens the scene that matches the task's action string and sends a tracking event. Skip
 * either shows a confirmation popup and asks tlqService to skip the task, or flashes a tooltip
 * when the task cannot be skipped. Listeners added in UpdateTask are held in subscribers and
 * entry, and CleanUp releases them on re-entry and in OnExit so handlers do not stack.
 */
using DG.Tweening;
using PearlsPeril.Backend;
using PearlsPeril.Localization;
using PearlsPeril.Shared;
using Shared.Scripts.DataStructures;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using Alsanor.Coroutines;
using Alsanor.MinMVC;
using Alsanor.UnityFramework;
using UnityEngine.EventSystems;
using Alsanor.Signals;
using PearlsPeril.Island;
using PearlsPeril.Collections;
using PearlsPeril.Tournament.Service;
using PearlsPeril.SceneBrowser;
using PearlsPeril.Tournament;
using PearlsPeril.AdventureClubs.TLQ;
using TournamentRewardsUIRoot = PearlsPeril.Tournament.TournamentRewardsUIRoot;

namespace PearlsPeril.AdventureClubs.Scripts.TLQ.Components.Tasks.States
{
    /// <summary>
    /// This is the state that shows when a normal task gets displayed.
    /// </summary>
    public class AdventureClubsTLQTaskNormalState : ATLQTaskBaseState, ITLQState<AdventureClubsTlqTask>
    {
        [Inject]
        public SessionService sessionService;

        [Inject]
        public TrackingService trackingService;

        [Inject]
        public TournamentService tournamentService;

        [Inject]
        public IPPTime ppTime;

        /// <summary>
        /// Holds the disposable handle for the play-button listener; disposing it in CleanUp
        /// detaches that listener.
        /// </summary>
        private readonly DisposableList subscribers = new DisposableList();

        /// <summary>
        /// The skip click handler registered on SkipButtonTrigger, kept so CleanUp can remove
        /// exactly this entry; null while nothing is registered.
        /// </summary>
        private EventTrigger.Entry entry;

        public void OnEntry(AdventureClubsTlqTask task)
        {
            UpdateTask(task);
        }

        public override void OnExit(bool isReentry)
        {
            CleanUp();

            base.OnExit(isReentry);
        }

        private void CleanUp()
        {
            subscribers.Dispose();
            // The null check lets CleanUp run more than once in a row, for example from UpdateTask
            // and again from OnExit.
            if (entry != null)
            {
                view.SkipButtonTrigger.triggers.Remove(entry);
                entry = null;
            }
        }

        private void UpdateTask(AdventureClubsTlqTask task)
        {
            // Clears handlers left from an earlier visit before new ones are added.
            CleanUp();

            // Claimability is checked before activity, so a task whose current has reached goal
            // goes to the claim state even if its active_at is still in the future.
            if (IsTaskClaimable(task))
            {
                fsm.Fire(fsm.ShowClaimTaskTrigger, task);
            }
            else if (IsTaskActive(task))
            {
                view.TaskAnimator.SetTrigger("ShowTaskActiveTrigger");

                UnityAction playButtonAction = (() => HandleOnClickPlay(task.action));
                subscribers.Add(view.PlayButton.onClick.AddDisposableListener(playButtonAction));
                view.PlayButton.interactable = true;

                view.SkipButton.interactable = IsTaskSkippable(task);
                // Skip clicks come through an EventTrigger entry rather than onClick, and an
                // EventTrigger is not gated by Button.interactable, so taps on a non-skippable
                // task still reach HandleOnClickSkip and show the tooltip.
                UnityAction<BaseEventData> skipButtonAction = ((BaseEventData eventData) => HandleOnClickSkip(task));
                entry = new EventTrigger.Entry { eventID = EventTriggerType.PointerClick };
                entry.callback.AddListener(skipButtonAction);
                view.SkipButtonTrigger.triggers.Add(entry);
            }
            else
            {
                // The task is neither claimable nor active, because active_at is at or after now,
                // so the cooldown state takes over.
                fsm.Fire(fsm.ShowWaitTaskTrigger, task);
            }
        }

        private void HandleOnClickSkip(AdventureClubsTlqTask task)
        {
            // Skippability is read again at click time instead of relying on the interactable flag
            // set in UpdateTask.
            bool isSkippable = IsTaskSkippable(task);

            if (isSkippable)
            {
                view.StartCoroutine(SkipTaskRoutine(task));
            }
            else
            {
                view.StartCoroutine(FadeTooltip());
            }
        }
        private IEnumerator SkipTaskRoutine(AdventureClubsTlqTask task)
        {
            // Loads the generic popup scene and waits until it is initialized before filling it
            // in.
            Wooroutine<GenericNotificationPopupRoot> popupWooroutine = sceneManager.LoadSceneAndAwaitInitialization<GenericNotificationPopupRoot>(true, true);
            yield return popupWooroutine;

            GenericNotificationPopupRoot skipTaskConfirmationPopup = popupWooroutine.ReturnValue;
            GenericNotificationPopupParameters parameters = new GenericNotificationPopupParameters(localization.GetText("popup.families.challenge.skip2"), localization.GetText("popup.families.challanges.confirm_skip2"), localization.GetText("popup.families.family.cancel"), localization.GetText("popup.families.challenge.skip"))
            {
                leftButtonColor = GenericNotificationPopupParameters.ButtonColor.Red
            };
            skipTaskConfirmationPopup.Show(parameters);

            // Stays 0 unless the popup reports another button id; any non-zero id is taken as
            // confirming the skip.
            int result = 0;
            skipTaskConfirmationPopup.buttonClickedSignal.AddListenerOnce(buttonId => result = buttonId);
            yield return skipTaskConfirmationPopup.buttonClickedSignal.Await();

            if (result != 0)
            {
                // Input stays blocked from the out animation until the server skip has finished
                // and TaskSkippedSignal has been dispatched, so no tap can act on the task
                // mid-skip.
                BlockUIInteraction(true);
                yield return view.TriggerAndWaitForTaskAnimation("AdventureClubsTLQTaskActiveOutAnimation", "ShowTaskActiveOutTrigger");

                yield return tlqService.SkipTask(task);

                view.TaskSkippedSignal.Dispatch();
                BlockUIInteraction(false);

                // The loading animation plays only after input has been re-enabled.
                yield return view.TriggerAndWaitForTaskAnimation("AdventureClubsTLQTaskLoadingAnimation", "ShowLoadTaskTrigger");
            }
        }

        public void BlockUIInteraction(bool shouldBlock)
        {
            // Does nothing when no AdventureClubsUIRoot is loaded.
            AdventureClubsUIRoot uiRoot = sceneManager.Get<AdventureClubsUIRoot>();
            if (uiRoot != null)
            {
                uiRoot.BlockInteraction(shouldBlock);
            }
        }

        private void HandleOnClickPlay(string action)
        {
            // The button is disabled first so repeated taps cannot start a second scene load; an
            // unknown action still throws below and leaves the button disabled.
            view.PlayButton.interactable = false;
            IEnumerator enterAction;
            string trackingIdentifier;
            switch (action)
            {
                case "earn_badges":
                case "earn_coins":
                case "find_building_material":
                case "play_scenes":
                case "reach_score":
                case "master_scenes":
                    // forward to scene browser
                    enterAction = LoadScene<SceneBrowserRoot>();
                    trackingIdentifier = "ui_usage__families_tlq_forward_to_scene_browser";
                    break;
                case "reach_tournament_score":
                case "play_tournament_scene":
                    // forward to tournament
                    enterAction = tournamentService.UserHasRewardsToClaim ? LoadScene<TournamentRewardsUIRoot>() : LoadScene<TournamentUIRoot>();
                    trackingIdentifier = "ui_usage__families_tlq_forward_to_tournament";
                    break;
                case "earn_prestige":
                    // the decorations section is closed too early, therefore we use the session service
                    sessionService.openShopWithCategory = "decorations";
                    // Passing false leaves the loader screen open after IslandRoot has loaded.
                    enterAction = LoadScene<IslandRoot>(shouldCloseLoadingScreen: false);
                    trackingIdentifier = "ui_usage__families_tlq_forward_to_shop";
                    break;
                case "find_collection_item":
                    // forward to island inventory collections
                    enterAction = LoadScene<CollectionsUIRoot>(shouldCloseLoadingScreen: false);
                    trackingIdentifier = "ui_usage__families_tlq_forward_to_collections";
                    break;
                default:
                    // An action string not listed above aborts the click with an exception before
                    // any scene load or tracking happens.
                    throw new Exception($"Unsupported task action '{action}'.");
            }

            // The load runs on wooroutineRunner, and tracking is sent right after the load starts
            // rather than after it finishes.
            wooroutineRunner.StartCoroutine(enterAction);

            trackingService.Track(trackingIdentifier);
        }

        /// <summary>
        /// Shows the loader scene first, then loads T. The loader is closed only when requested and
        /// still present, and the Unity bool check on loaderScreen also treats a destroyed object
        /// as absent.
        /// </summary>
        private IEnumerator LoadScene<T>(bool shouldCloseLoadingScreen = true) where T : Alsanor.UnityFramework.ASceneRoot
        {
            yield return sceneManager.LoadScene<LoaderSceneUIRoot>(false);
            yield return sceneManager.LoadScene<T>(true);

            if (shouldCloseLoadingScreen)
            {
                LoaderSceneUIRoot loaderScreen = sceneManager.Get<LoaderSceneUIRoot>();

                if (loaderScreen)
                {
                    loaderScreen.CloseScreen();
                }
            }
        }

        private void HandleGoToTournament()
        {
            IEnumerator goToTournament = tournamentService.UserHasRewardsToClaim ? LoadScene<TournamentRewardsUIRoot>() : LoadScene<TournamentUIRoot>();
            wooroutineRunner.StartCoroutine(goToTournament);

            string trackingIdentifier = "ui_usage__families_tlq_forward_to_tournament";
            trackingService.Track(trackingIdentifier);
        }

        private bool IsTaskClaimable(AdventureClubsTlqTask task)
        {
            // Reaching the goal counts as claimable, so current 10 with goal 10 is claimable.
            return task.current >= task.goal;
        }

        private bool IsTaskActive(AdventureClubsTlqTask task)
        {
            // Requires active_at to be strictly earlier than the current epoch time, so a task
            // whose active_at equals now is not yet active.
            return task.active_at < ppTime.UtcNowEpoch;
        }

        private bool IsTaskSkippable(AdventureClubsTlqTask task)
        {
            return task.isSkippable;
        }

        private IEnumerator FadeTooltip()
        {
            // Alpha is reset to 1 on each run so a tooltip left faded by an earlier run starts
            // fully visible. The tooltip then stays for 2 seconds, fades to 0.1 over 0.15 seconds
            // and is hidden.
            CanvasGroup tooltipGroup = view.SkipTooltip.GetComponent<CanvasGroup>();
            tooltipGroup.alpha = 1.0f;
            view.SkipTooltip.gameObject.SetActive(true);
            yield return new WaitForSeconds(2f);
            yield return tooltipGroup.DOFade(0.1f, 0.15f).WaitForCompletion();
            view.SkipTooltip.gameObject.SetActive(false);
        }
    }
}
