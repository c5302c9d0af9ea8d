/*
 * Shows a task that is still locked behind a cooldown, with a timer counting toward the task's
 * active_at and a paid speed-up button. Both paths play the wait-out and loading animations and
 * then fire ShowTaskTrigger so the state machine handles the task again. The timer path passes the
 * same task. The speed-up path first pays SpeedupCost, has tlqService speed the task up, and
 * passes the refreshed task of the same level. OnExit removes the listeners stored in
 * speedUpAction and timerCompleteAction.
 */
using DG.Tweening;
using PearlsPeril.Backend;
using PearlsPeril.GameState;
using PearlsPeril.Island;
using PearlsPeril.Shared;
using PearlsPeril.Tracking;
using System;
using System.Collections;
using Alsanor.MinMVC;
using Alsanor.UnityFramework;
using PearlsPeril.AdventureClubs.TLQ;

namespace PearlsPeril.AdventureClubs.Scripts.TLQ.Components.Tasks.States
{
    /// <summary>
    /// This is the state that shows when a task is still on cooldown.
    /// </summary>
    public class AdventureClubsTLQTaskWaitState : ATLQTaskBaseState, ITLQState<AdventureClubsTlqTask>
    {
        [Inject]
        public IResourceManager resourceManager;

        [Inject]
        public TrackingService trackingService;

        /// <summary>
        /// Kept as fields because the lambdas capture the task, and RemoveListener needs the same
        /// delegate instances that were added.
        /// </summary>
        private UnityEngine.Events.UnityAction speedUpAction;
        private Action timerCompleteAction;

        public void OnEntry(AdventureClubsTlqTask task)
        {
            Setup(task);
            Show();
        }

        private void Setup(AdventureClubsTlqTask task)
        {
            view.TaskIcon.SetIcon("task_locked");

            // The label shows only the amount of the speed-up cost resource.
            view.SpeedUpButtonLabel.text = task.SpeedupCost.Amount.ToString();
            speedUpAction = () => HandleOnClickSpeedUp(task);
            view.SpeedUpButton.onClick.AddListener(speedUpAction);
            view.SpeedUpButton.interactable = true;
            timerCompleteAction = () => HandleTimerComplete(task);
            view.TaskCooldownTimer.timerCompleteSignal.AddListener(timerCompleteAction);
            // The timer coroutine runs on the view and counts toward the task's active_at.
            view.StartCoroutine(view.TaskCooldownTimer.StartTimer(task.active_at));
        }

        private void Show()
        {
            view.TaskAnimator.SetTrigger("ShowTaskWaitTrigger");
        }

        public override void OnExit(bool isReentry)
        {
            // The null checks cover an exit that happens before Setup has assigned the handlers.
            if (speedUpAction != null)
            {
                view.SpeedUpButton.onClick.RemoveListener(speedUpAction);
            }

            if (timerCompleteAction != null)
            {
                view.TaskCooldownTimer.timerCompleteSignal.RemoveListener(timerCompleteAction);
            }

            base.OnExit(isReentry);
        }

        private IEnumerator ShowNewTask(AdventureClubsTlqTask task)
        {
            yield return view.TriggerAndWaitForTaskAnimation("AdventureClubsTLQTaskLoadingAnimation", "ShowLoadTaskTrigger");
            // Hands the task back to the state machine through ShowTaskTrigger once the loading
            // animation has finished.
            fsm.Fire(fsm.ShowTaskTrigger, task);
        }
        
        private void HandleTimerComplete(AdventureClubsTlqTask task)
        {
            view.StartCoroutine(ActivateTaskRoutine(task));
        }

        private IEnumerator ActivateTaskRoutine(AdventureClubsTlqTask task)
        {
            yield return view.TriggerAndWaitForTaskAnimation("AdventureClubsTLQTaskWaitOutAnimation", "ShowTaskWaitOutTrigger");
            yield return ShowNewTask(task);
        }

        private void HandleOnClickSpeedUp(AdventureClubsTlqTask task)
        {
            var price = new Price(new Resource[] { task.SpeedupCost });
            // If Pay returns false, nothing else happens and the speed-up button stays usable.
            bool canSpeedUp = resourceManager.Pay(price, this.view.gameObject, TrackingSource.FROM_ADVENTURE_CLUBS_TLQ);
            if (canSpeedUp)
            {
                view.StartCoroutine(SpeedUpTaskRoutine(task));
            }
        }

        private IEnumerator SpeedUpTaskRoutine(AdventureClubsTlqTask task)
        {
            view.SpeedUpButton.interactable = false;
            // Clears a still-pending wait trigger so it cannot fire again after the wait-out
            // animation.
            view.TaskAnimator.ResetTrigger("ShowTaskWaitTrigger");
            yield return view.TriggerAndWaitForTaskAnimation("AdventureClubsTLQTaskWaitOutAnimation", "ShowTaskWaitOutTrigger");

            // Tracking is sent before the server call, so it is recorded even if SpeedupTask does
            // not succeed.
            trackingService.TrackAdventureClubTlqTaskSpeedup(task);
            yield return tlqService.SpeedupTask(task);

            // The refreshed task list is searched for a task with the same level; List.Find yields
            // null when no task matches.
            AdventureClubsTlqTask newTask = tlqService.GetTasks().Find(t => t.level == task.level);
            yield return ShowNewTask(newTask);
        }
    }
}
