/*
 * Owns the mission sequence: the last claimed id lives in game data, and the current mission is
 * the config entry one past it, created lazily and replaced on each claim. Claiming notifies the
 * backend, advances the stored id, grants the reward locally, builds the next mission and
 * dispatches missionClaimed with both. It also builds tasks, mapping each configured type to a
 * class.
 */
using System;
using System.Collections.Generic;
using PearlsPeril.Backend;
using PearlsPeril.Config;
using PearlsPeril.GameState;
using PearlsPeril.GameStateServices;
using Alsanor.MinMVC;
using Alsanor.Signals;

namespace PearlsPeril.Shared
{
    public class MissionService
    {
        [Inject] public IConfigService configService;
        [Inject] public IGameStateService gameStateService;
        [Inject] public IIsoItemManager isoItemManager;
        [Inject] public IGeneralBackendService backendService;
        [Inject] public IContext context;
        [Inject] public RewardService rewardService;

        public PPSignal<Mission, Mission> missionClaimed = new PPSignal<Mission, Mission>();

        const string MISSION_TASK_ID_FORMAT = "{0}-{1}";
        /// <summary>
        /// Each configured task type must appear here; the factory throws for any other, and each
        /// mapped class is created through its parameterless constructor.
        /// </summary>
        private readonly Dictionary<TaskType, Type> taskTypeDict = new Dictionary<TaskType, Type>
        {
            { TaskType.PlayedScenesCount, typeof(PlayedScenesCountTask) },
            { TaskType.HaveDecorations, typeof(HaveDecorationsTask) },
            { TaskType.HavePrestige, typeof(HavePrestigeTask) },

            { TaskType.HaveCluesInScene, typeof(HaveCluesInSceneTask) },
            { TaskType.HaveBadges, typeof(HaveBadgesTask) },
            { TaskType.HaveHighscoreInScene, typeof(HaveHighscoreInSceneTask) },
            { TaskType.HaveUnlockedChapter, typeof(HaveUnlockedChapterTask) },
            { TaskType.HaveSpecificDecoration, typeof(HaveSpecificDecorationTask) },
            { TaskType.HaveBadgesInSpecificChapter, typeof(HaveBadgesInSpecificChapterTask) },
            { TaskType.HaveIsoItemsWorthXCoins, typeof(HaveIsoItemsWorthXCoinsTask) },
            { TaskType.HaveSentRequestsToFriends, typeof(HaveSentRequestsToFriendsTask) },
            { TaskType.HaveSpecificBuildingAtMaxUpgrade, typeof(HaveSpecificBuildingAtMaxUpgradeTask) },
            { TaskType.HaveACompletedPuzzle, typeof(HaveACompletedPuzzleTask) }
        };
        

        public bool HasMoreMissions
        {
            // With 10 configured missions and last claimed id 9, mission 10 is still ahead; at 10
            // none remain.
            get { return GetLastClaimedMissionId() < this.configService.Get<MissionsConfig>().Count; }
        }

        Mission _currentMission;
        public Mission CurrentMission
        {
            get
            {
                // Built on first read and cached; once no missions remain it stays null.
                if (_currentMission == null && HasMoreMissions)
                {
                    _currentMission = CreateCurrentMission();
                }

                return _currentMission;
            }
        }

        /// <summary>
        /// Only reports the cached field, so it is false until CurrentMission has been read.
        /// </summary>
        public bool HasMission { get { return _currentMission != null; } }

        Mission CreateCurrentMission()
        {
            if (HasMoreMissions)
            {
                MissionConfigEntry missionConfigEntry = this.configService.Get<MissionsConfig>().GetConfig(GetLastClaimedMissionId() + 1);
                return new Mission(missionConfigEntry, this);
            }
            else
            {
                return null;
            }
        }

        public int GetLastClaimedMissionId()
        {
            return gameStateService.GameData.mission;
        }

        public void ClaimCurrentMission()
        {
            // Requires a current mission, since its Id is read first.
            this.backendService.MissionClaim(_currentMission.Id);
            var completedMission = _currentMission;
            // The stored id must advance before CreateCurrentMission, which reads it to pick the
            // next entry; otherwise the claimed mission would be rebuilt.
            gameStateService.GameData.mission++;
            var reward = rewardService.GetMissionReward(completedMission.Config.reward);
            rewardService.GiveRewardLocally(reward);
            var newMission = CreateCurrentMission();
            _currentMission = newMission;
            // The second argument is null when the claimed mission was the last one.
            missionClaimed.Dispatch(completedMission, newMission);
        }

        public MissionTask MissionTaskFactory(int id,MissionTaskConfigEntry configEntry)
        {
            if (!taskTypeDict.ContainsKey(configEntry.type))
            {
                throw new Exception("Unhandled mission task type: " + configEntry.type);
            }
            var newTask = Activator.CreateInstance(taskTypeDict[configEntry.type]) as MissionTask;
            // Injection precedes Init because OnInit assigns Command, whose setter injects through
            // the task's context.
            context.Inject(newTask);
            newTask.Init(id,configEntry);
            return newTask;
        }
    }
}
