/*
 * Runs the end of the prequest as one coroutine. First the task view plays its claimed animation
 * and the task list is hidden. Then the top text and help button are hidden, and finally the
 * weekly quest unlocked popup is shown and awaited. The four views come in through the constructor
 * and are only read after that. Each step is chained with yield return, so it starts only once the
 * step before it has finished.
 */
using System.Collections;
using PearlsPeril.AdventureClubs.Scripts.TLQ.Components.Tasks;
using PearlsPeril.Backend;
using PearlsPeril.Shared;

namespace PearlsPeril.AdventureClubs.TLQ.Flows
{
    public class AdventureClubsTLQFinishPrequestFlow
    {
        private readonly AdventureClubsTLQBaseComponentView prequestTopText;
        private readonly AdventureClubsTLQHelpButton helpButton;
        private readonly AdventureClubsTLQTaskView taskView;
        private readonly AdventureClubsTLQTasksView tasksView;
        public AdventureClubsTLQFinishPrequestFlow(AdventureClubsTLQBaseComponentView adventureClubTLQPrequestTopText, AdventureClubsTLQHelpButton adventureClubsTLQHelpButton, AdventureClubsTLQTaskView adventureClubsTLQTaskView, AdventureClubsTLQTasksView adventureClubsTLQTasksView)
        {
            prequestTopText = adventureClubTLQPrequestTopText;
            helpButton = adventureClubsTLQHelpButton;
            taskView = adventureClubsTLQTaskView;
            tasksView = adventureClubsTLQTasksView;
        }

        public IEnumerator Execute()
        {
            yield return HidePrequestTask();
            yield return HidePrequestTitleAndHelpButton();
            yield return ShowQuestUnlockedPopup();
        }

        private IEnumerator HidePrequestTitleAndHelpButton()
        {
            prequestTopText.Hide();
            helpButton.Hide();
            // Only the top text's hidden state is awaited; the help button's Hide is started but
            // not waited on.
            yield return prequestTopText.Await(AdventureClubsTLQBaseComponentView.Visibility.Hidden);
        }

        private IEnumerator HidePrequestTask()
        {
            yield return taskView.TriggerAndWaitForTaskAnimation(
                "AdventureClubsTLQTaskPrequestClaimedAnimation",
                "ShowTaskPrequestClaimedTrigger"
            );
            // The task list is hidden only after the claimed animation has completed.
            tasksView.Hide();
        }

        private IEnumerator ShowQuestUnlockedPopup()
        {
            yield return new AdventureClubsTLQShowWeeklyQuestUnlockedPopupFlow().Execute();
        }
    }
}
