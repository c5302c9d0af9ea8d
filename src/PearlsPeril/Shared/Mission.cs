/*
 * Holds one configured mission and the tasks built from its config, in config order, by the
 * mission service's factory. Status is recomputed on every read, and any task's progress change is
 * forwarded as missionDataChanged until that task completes.
 */
using PearlsPeril.Config;
using System.Collections.Generic;
using Alsanor.Signals;
namespace PearlsPeril.Shared
{
    public class Mission
    {
        MissionService missions;
        public readonly PPSignal<Mission> missionDataChanged = new PPSignal<Mission>();

        public int Id => Config.id;
        public MissionConfigEntry Config { get; private set; }
        public List<MissionTask> Tasks { get; private set; }

        public MissionStatus Status
        {
            get { return EvaluateStatus(); }
        }

        public Mission(MissionConfigEntry configEntry, MissionService missions)
        {
            Config = configEntry;
            this.missions = missions;
            Tasks = new List<MissionTask>();
            for (int i = 0; i < Config.tasks.Count; i++)
            {
                // The index becomes the task's Id; the factory already ran the task's Init, so
                // progress set there is dispatched before this listener exists.
                MissionTask newTask = missions.MissionTaskFactory(i, Config.tasks[i]);
                Tasks.Add(newTask);
                newTask.taskProgressionChanged.AddListener(HandleProgressionChanged);
            }
        }

        /// <summary>
        /// Claimed wins over task state: with last claimed id 4, missions 1 to 4 read CLAIMED
        /// whatever their tasks say. Otherwise the first incomplete task gives INCOMPLETE, and a
        /// mission with no tasks is COMPLETE.
        /// </summary>
        MissionStatus EvaluateStatus()
        {
            if (missions.GetLastClaimedMissionId() >= Config.id)
            {
                return MissionStatus.CLAIMED;
            }
            else
            {
                var len = Tasks.Count;
                for (var i = 0; i < len; i++)
                {
                    if (!Tasks[i].IsComplete)
                    {
                        return MissionStatus.INCOMPLETE;
                    }
                }

                return MissionStatus.COMPLETE;
            }
        }

        void HandleProgressionChanged(MissionTask task)
        {
            if (task.IsComplete) { task.taskProgressionChanged.RemoveListener(HandleProgressionChanged); }

            missionDataChanged.Dispatch(this);
        }
    }
}
