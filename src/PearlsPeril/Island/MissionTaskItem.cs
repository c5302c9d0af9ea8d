/*
 * One row in the mission list, for a single task. Init stores the task's command, fills the title
 * and description from localization keys built from the mission id and task id, passes
 * RequirementInfo as the "requirement" parameter, toggles between the progress panel and the
 * checkmark, and picks the icon by name from the sprite library. Awake injects dependencies so
 * they are ready when Init runs. The play button runs the stored command and then unloads the
 * missions UI scene.
 */
using TMPro;
using UnityEngine;
using PearlsPeril.Shared;
using UnityEngine.UI;
using Alsanor.UguiExtensions.SpriteLibrary;

namespace PearlsPeril.Island
{
    public class MissionTaskItem : ContextBehaviour
    {
        [SerializeField] private TextMeshProUGUI taskTitleText;
        [SerializeField] private TextMeshProUGUI taskDescriptionText;

        [SerializeField] private Image taskIcon;
        [SerializeField] private GameObject progressionPanel;
        [SerializeField] private TextMeshProUGUI taskProgressionText;
        [SerializeField] private Button playButton;
        [SerializeField] private GameObject completedCheckmark;

        [SerializeField] private NamedSpriteLibrary iconsSpriteLibrary;

        /// <summary>
        /// For example, mission 3 and task 2 give the key "popup.mission.mission_3.goal_2.title".
        /// </summary>
        private const string TITLE_FORMAT = "popup.mission.mission_{0}.goal_{1}.title";
        private const string DESCRIPTION_FORMAT = "popup.mission.mission_{0}.goal_{1}.text";
        private const string PROGRESS_FORMAT = "{0}/{1}";

        private MissionTaskCommand currentCommad;

        [Alsanor.MinMVC.Inject]
        public Alsanor.UnityFramework.ISceneManager sceneManager;
        [Alsanor.MinMVC.Inject]
        public Localization.ILocalizationService localization;

        private void Awake()
        {
            Context.Inject(this);
        }

        private void Start()
        {
            // The listener is added once per instance, in Start, so repeated Init calls reuse the
            // same handler.
            playButton.onClick.AddListener(HandlePlayButtonClicked);
        }

        public void Init(int missionId, MissionTask task)
        {
            currentCommad = task.Command;

            taskTitleText.text = localization.GetText(string.Format(TITLE_FORMAT, missionId, task.Id),
                    new Localization.LocaParam("requirement", task.RequirementInfo));
            taskDescriptionText.text = localization.GetText(string.Format(DESCRIPTION_FORMAT, missionId, task.Id),
                    new Localization.LocaParam("requirement", task.RequirementInfo));

            SetupTaskStatusElements(task);
            SetTaskIcon(task.IconName);
        }

        private void SetupTaskStatusElements(MissionTask task)
        {
            if (task.IsComplete)
            {
                progressionPanel.SetActive(false);
                completedCheckmark.SetActive(true);
            }
            else
            {
                progressionPanel.SetActive(true);
                completedCheckmark.SetActive(false);
            }

            // The count text is written even for completed tasks, whose panel is hidden. For
            // example, 4 of 10 gives "4/10".
            taskProgressionText.text = string.Format(PROGRESS_FORMAT, task.ProgressionAmount, task.Config.amount);
        }

        private void HandlePlayButtonClicked()
        {
            // A task without a command does nothing when played. The missions scene is unloaded
            // only after the command has run.
            if(currentCommad != null)
            {
                currentCommad.Execute();
                sceneManager.Unload<MissionsUIRoot>();
            }
        }

        private void SetTaskIcon(string iconName)
        {
            taskIcon.SetSprite(iconsSpriteLibrary.FindSprite(iconName));
        }
    }
}
