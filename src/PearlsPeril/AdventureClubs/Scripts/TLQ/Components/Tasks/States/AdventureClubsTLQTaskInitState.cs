/*
 * Entry state for a task. It fills the view's labels, icon, progress bar and optional theme from
 * the task. It then immediately fires the prequest or normal trigger with the same task, so the
 * machine does not stay in init.
 */
using UnityEngine;
using PearlsPeril.AdventureClubs.Scripts.TLQ.Components.Tasks;
using PearlsPeril.AdventureClubs.TLQ;
using PearlsPeril.AdventureClubs.Scripts;
using PearlsPeril.Backend;
using PearlsPeril.Localization;

namespace PearlsPeril.AdventureClubs.Scripts.TLQ.Components.Tasks.States
{
    public class AdventureClubsTLQTaskInitState : ATLQTaskBaseState, ITLQState, ITLQState<AdventureClubsTlqTask>
    {
        private const string TLQ_TASK_KEY_BASE = "popup.families.challenge.";

        /// <summary>
        /// Called by StartFSM when the machine starts. Nothing is shown until a task arrives
        /// through the parameterised entry.
        /// </summary>
        public void OnEntry()
        {

        }

        public void OnEntry(AdventureClubsTlqTask task)
        {
            SetupUI(task);
            Show(task);
        }

        /// <summary>
        /// For example, current 3 and goal 10 give the label "3/10" and a fill of 0.3. A goal of
        /// zero does not throw, because float division yields Infinity or NaN. The theme is applied
        /// only when mystery_gift is set; otherwise the theme view is left as it was.
        /// </summary>
        private void SetupUI(AdventureClubsTlqTask task)
        {
            view.TaskDescriptionLabel.text = localization.GetText(TLQ_TASK_KEY_BASE + task.action);
            view.TaskIcon.SetIcon(task.action);
            view.TaskProgressBarLabel.text = $"{task.current}/{task.goal}";
            view.TaskProgressBarFill.fillAmount =  (float) task.current / (float) task.goal;
            view.TaskScorePointsLabel.text = task.score.ToString();
            if(task.mystery_gift != null)
            {
                view.TaskTheme.ShowTheme(tlqService.Data.challenge.theme);
            }
        }
        
        private void Show(AdventureClubsTlqTask task)
        {
            // Both triggers are permitted from TaskInit. The task passes on so the next state's
            // entry handler receives it.
            fsm.Fire(task.isPrequestTask ? fsm.ShowPrequestTaskTrigger : fsm.ShowNormalTaskTrigger, task);
        }
    }
}
