/*
 * Shows the current mission's progress on a button, either as a "done/total" task count or as a
 * completion image. Init subscribes to the current mission's data-change event and to the
 * service's claim event, then draws once. When a mission is claimed, the listener moves from the
 * old mission to the new one, but only while more missions remain. OnDestroy removes both
 * listeners and reads missionService, so Init has to run before the object is destroyed.
 */
using TMPro;
using UnityEngine;
using PearlsPeril.Shared;

public class MissionsButton : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI missionProgressionText;
    [SerializeField] private GameObject missionCompleteImage;

    private MissionService missionService;

    private const string PROGRESSION_FORMAT = "{0}/{1}";

    public void Init(MissionService missions)
    {
        missionService = missions;

        Mission currentMission = missionService.CurrentMission;
        currentMission.missionDataChanged.AddListener(UpdateNotification);

        missionService.missionClaimed.AddListener(OnMissionClaimed);

        UpdateNotification(currentMission);
    }

    private void UpdateNotification(Mission mission)
    {
        // Any status other than COMPLETE or INCOMPLETE leaves both widgets as they were.
        if (mission.Status == MissionStatus.COMPLETE)
        {
            missionProgressionText.gameObject.SetActive(false);
            missionCompleteImage.SetActive(true);
        }
        else if (mission.Status == MissionStatus.INCOMPLETE)
        {
            missionProgressionText.gameObject.SetActive(true);
            missionCompleteImage.SetActive(false);

            // Counts the finished tasks. For example, 2 of 5 tasks complete gives the text "2/5".
            int completedTasks = 0;
            foreach (MissionTask task in mission.Tasks)
            {
                completedTasks += task.IsComplete ? 1 : 0;
            }

            missionProgressionText.text = string.Format(PROGRESSION_FORMAT, completedTasks, mission.Tasks.Count);
        }
    }

    private void OnMissionClaimed(Mission oldMission, Mission newMission)
    {
        // The old mission is detached first, so its later changes no longer redraw the button.
        oldMission.missionDataChanged.RemoveListener(UpdateNotification);

        // With no further mission, the button keeps showing the old mission's last state.
        if (missionService.HasMoreMissions)
        {
            newMission.missionDataChanged.AddListener(UpdateNotification);
            UpdateNotification(newMission);
        }
    }

    private void OnDestroy()
    {
        if (missionService.HasMission) 
        {
            missionService.CurrentMission.missionDataChanged.RemoveListener(UpdateNotification);
        }

        missionService.missionClaimed.RemoveListener(OnMissionClaimed);
    }
}
