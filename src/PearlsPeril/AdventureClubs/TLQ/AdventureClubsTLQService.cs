/*
 * Keeps the client-side state of the club quest and wraps each backend request for it. Every
 * request yields the backend response and then runs a shared validation step. That step updates
 * the club id, attaches social info to members and stores the response in Data, which the query
 * methods read afterward. Around some requests, rewards are granted locally and tracked and the
 * matching notification types are acknowledged. Show and Start also arm a timer that dispatches
 * NewQuestAvailableSignal when the quest ends. The static class at the end adds named wrappers for
 * Stateless internal transitions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PearlsPeril.Backend;
using PearlsPeril.BoosterTokens;
using PearlsPeril.GameState;
using PearlsPeril.GameStateServices;
using PearlsPeril.Shared;
using Alsanor.Coroutines;
using Alsanor.MinMVC;
using Alsanor.Signals;


namespace PearlsPeril.AdventureClubs.TLQ
{
	public class AdventureClubsTLQService : IAdventureClubsTLQService
	{
		public AdventureClubsTLQService()
		{
			NewQuestAvailableSignal = new PPSignal();
		}

		[Inject]
		public AdventureClubsService adventureClubsService;

		[Inject]
		public AdventureClubsRequestService adventureClubsRequestService;

		[Inject]
		public IAdventureClubsBackendService adventureClubsBackendService;

		[Inject]
		public IGeneralBackendService backendService;

		[Inject]
		public FriendsService friendsService;

        [Inject]
        public IBoosterTokenService boosterTokenService;

        [Inject]
        public IResourceManager resourceManager;

		[Inject]
		public EnergyManager energyManager;

		[Inject]
		public RewardService rewardService;

		[Inject]
		public IGameStateService gameStateService;

		[Inject]
		public TrackingService trackingService;

		[Inject]
		public IPlayerPrefsService playerPrefsService;

		[Inject]
		public IWooroutineRunner wooroutineRunner;

		[Inject]
		public IPPTime ppTime;

		/// <summary>
		/// Holds at most one pending quest-end timer; it is replaced on every show or start and
		/// cleared once it fires.
		/// </summary>
		private UnityTimer timer;
		/// <summary>
		/// Must be set through SetCoroutineRunner before any request can return an invalid result,
		/// because validation stops all of this runner's coroutines.
		/// </summary>
		private IAdventureClubsTLQCoroutineRunner tlqCoroutineRunner;

		/// <summary>
		/// Set only after a response passes validation; the query methods dereference it directly,
		/// so Show or Start must have completed before they are called.
		/// </summary>
		public AdventureClubsTlqResponseData Data { get; private set; }
		public PPSignal NewQuestAvailableSignal { get; private set; }

		public void SetCoroutineRunner(IAdventureClubsTLQCoroutineRunner tlqCoroutineRunner)
		{
			this.tlqCoroutineRunner = tlqCoroutineRunner;
		}

		/// <summary>
		/// Loads the club list, then the quest state, and validates and stores that state in Data
		/// before arming the quest-end timer. The response data is yielded last; the init state
		/// reads it as the wooroutine result and stops early on null.
		/// </summary>
		public IEnumerator Show()
		{
			var clubsCoroutine = wooroutineRunner.StartWooroutine<Dictionary<int, AdventureClubModel>>(adventureClubsService.GetAdventureClubs(false));
			yield return clubsCoroutine;

			var wooRoutine = adventureClubsBackendService.AdventureClubsTlqShow();
			yield return wooRoutine;

			wooRoutine = wooroutineRunner.StartWooroutine<AdventureClubsTlqResponseData>(CheckForValidResultAndRetrieveSocialInformation(wooRoutine.ReturnValue));
			yield return wooRoutine;

			SetupNewQuestAvailableTimer();

			// Iterates a ToArray copy, so acknowledging inside the loop never enumerates the live
			// collection. A pending progression-reward notification is acknowledged only when the
			// fresh response carries no progression reward.
			foreach (AdventureClubNotification notification in adventureClubsRequestService.AdventureClubNotifications.ToArray())
			{
				if (notification.notificationType.Equals(AdventureClubNotificationType.PROGRESSION_REWARD_AVAILABLE) && wooRoutine.ReturnValue.available_progression_reward == null)
				{
					adventureClubsRequestService.AcknowledgeAdventureClubNotifications(AdventureClubNotificationType.PROGRESSION_REWARD_AVAILABLE);
				}
			}

			adventureClubsRequestService.AcknowledgeAdventureClubNotifications(AdventureClubNotificationType.NEW_CHALLENGE);

			yield return wooRoutine.ReturnValue;
		}

		/// <summary>
		/// Acknowledges the new-challenge, progression-reward and task-completed notifications and
		/// starts the quest on the backend. It then validates and stores the response, rearms the
		/// timer and resets the last seen contribution to 0 for the new quest.
		/// </summary>
		public IEnumerator Start()
		{
			trackingService.TrackAdventureClubStartQuest();

			adventureClubsRequestService.AcknowledgeAdventureClubNotifications(AdventureClubNotificationType.NEW_CHALLENGE);
			adventureClubsRequestService.AcknowledgeAdventureClubNotifications(AdventureClubNotificationType.PROGRESSION_REWARD_AVAILABLE);
			adventureClubsRequestService.AcknowledgeAdventureClubNotifications(AdventureClubNotificationType.TASK_COMPLETED);
			
			var wooRoutine = adventureClubsBackendService.AdventureClubsTlqStart();
			yield return wooRoutine;
		
			wooRoutine = wooroutineRunner.StartWooroutine<AdventureClubsTlqResponseData>(CheckForValidResultAndRetrieveSocialInformation(wooRoutine.ReturnValue));
			yield return wooRoutine;

			SetupNewQuestAvailableTimer();
			
			LastSeenContribution = 0;
			
			yield return wooRoutine.ReturnValue;
		}

        /// <summary>
        /// Grants every mystery-gift reward for the task locally before the backend contribute
        /// call. An unlimited energy token is activated only after that call has returned. When
        /// several rewards are unlimited energy, all are given locally but only the last one found
        /// is activated.
        /// </summary>
        public IEnumerator ClaimTaskReward(AdventureClubsTlqTask task)
        {
            List<Reward<Resource>> rewards = rewardService.GetAdventureClubTlqMysteryGiftRewards(task);
            Reward<Resource> unlimitedEnergyReward = null;

            foreach (Reward<Resource> reward in rewards)
            {
                rewardService.GiveRewardLocally(reward);

                if (BoosterTokenId.IsUnlimitedEnergy(reward.Item))
                {
                    unlimitedEnergyReward = reward;
                }
            }

            yield return wooroutineRunner.StartCoroutine(Contribute(task, rewards));

            if (unlimitedEnergyReward != null)
            {
                boosterTokenService.ActivateToken(unlimitedEnergyReward.Item);
            }
        }

		/// <summary>
		/// The contribution is identified by the task's level and created_at. Tracking runs after
		/// validation, so Data.last_challenge_id comes from the new response.
		/// </summary>
		private IEnumerator Contribute(AdventureClubsTlqTask task, List<Reward<Resource>> rewards)
		{
			adventureClubsRequestService.AcknowledgeAdventureClubNotifications(AdventureClubNotificationType.TASK_COMPLETED);

			var wooRoutine = adventureClubsBackendService.AdventureClubsTlqContribute(task.level, task.created_at);
			yield return wooRoutine;

			wooRoutine = wooroutineRunner.StartWooroutine<AdventureClubsTlqResponseData>(CheckForValidResultAndRetrieveSocialInformation(wooRoutine.ReturnValue));
			yield return wooRoutine;

            trackingService.TrackAdventureClubTlqContributeTask(Data.last_challenge_id, task.action, task.goal, task.score, rewards);

            yield return wooRoutine.ReturnValue;
        }

		/// <summary>
		/// Runs the same request, validate and store sequence as the other calls, keyed by the
		/// task's level and created_at. It touches no rewards or notifications.
		/// </summary>
		public IEnumerator SkipTask(AdventureClubsTlqTask task)
		{
			var wooRoutine = adventureClubsBackendService.AdventureClubsTlqSkipTask(task.level, task.created_at);
			yield return wooRoutine;

			wooRoutine = wooroutineRunner.StartWooroutine<AdventureClubsTlqResponseData>(CheckForValidResultAndRetrieveSocialInformation(wooRoutine.ReturnValue));
			yield return wooRoutine;

			yield return wooRoutine.ReturnValue;
		}

		/// <summary>
		/// Has the same shape as SkipTask; only the backend endpoint differs.
		/// </summary>
		public IEnumerator SpeedupTask(AdventureClubsTlqTask task)
		{
			var wooRoutine = adventureClubsBackendService.AdventureClubsTlqSpeedupTask(task.level, task.created_at);
			yield return wooRoutine;

			wooRoutine = wooroutineRunner.StartWooroutine<AdventureClubsTlqResponseData>(CheckForValidResultAndRetrieveSocialInformation(wooRoutine.ReturnValue));
			yield return wooRoutine;

			yield return wooRoutine.ReturnValue;
		}

		/// <summary>
		/// Acknowledges reward, progression and task notifications, then grants and tracks the
		/// final reward before the backend claim. The reward is therefore computed from Data as it
		/// stood before the claim response replaces it.
		/// </summary>
		public IEnumerator ClaimFinalReward()
		{
			adventureClubsRequestService.AcknowledgeAdventureClubNotifications(AdventureClubNotificationType.REWARD_AVAILABLE);
			adventureClubsRequestService.AcknowledgeAdventureClubNotifications(AdventureClubNotificationType.PROGRESSION_REWARD_AVAILABLE);
			adventureClubsRequestService.AcknowledgeAdventureClubNotifications(AdventureClubNotificationType.TASK_COMPLETED);

			Reward<Resource> reward = rewardService.GetAdventureClubFinalReward(Data);
			rewardService.GiveRewardLocally(reward);

            trackingService.TrackAdventureClubClaimFinalReward(Data.last_challenge_id, reward);

            var wooRoutine = adventureClubsBackendService.AdventureClubsTlqClaimFinalReward();
			yield return wooRoutine;

			wooRoutine = wooroutineRunner.StartWooroutine<AdventureClubsTlqResponseData>(CheckForValidResultAndRetrieveSocialInformation(wooRoutine.ReturnValue));
			yield return wooRoutine;

			yield return wooRoutine.ReturnValue;
		}

		public Quest GetCurrentQuest()
		{
			return new Quest
			{
				
			};
		}

		/// <summary>
		/// Adds the progression reward's resources locally before the backend claim. Unlike
		/// ClaimProgressionReward, it activates no booster token.
		/// </summary>
		public IEnumerator StoreProgressionReward(AdventureClubsTlqProgressionReward unlimitedEnergyReward)
		{
			adventureClubsRequestService.AcknowledgeAdventureClubNotifications(AdventureClubNotificationType.PROGRESSION_REWARD_AVAILABLE);
			
			Reward<Resource> resourceReward = rewardService.GetAdventureClubTlqProgressionReward(unlimitedEnergyReward);
			resourceManager.AddResources(resourceReward.Item);
			
			yield return wooroutineRunner.StartCoroutine(StoreProgressionRewardInternal());
		}

		private IEnumerator StoreProgressionRewardInternal()
		{
			var wooRoutine = adventureClubsBackendService.AdventureClubsTlqClaimProgressionReward();
			yield return wooRoutine;

			wooRoutine = wooroutineRunner.StartWooroutine<AdventureClubsTlqResponseData>(CheckForValidResultAndRetrieveSocialInformation(wooRoutine.ReturnValue));
			yield return wooRoutine;

			yield return wooRoutine.ReturnValue;
			yield return Data;
		}

		/// <summary>
		/// Tracks the claim together with the booster token config entry for the reward item. It
		/// then hands off to the internal routine, which adds resources and activates the token
		/// only after the backend response has been validated.
		/// </summary>
		public IEnumerator ClaimProgressionReward(AdventureClubsTlqProgressionReward unlimitedEnergyReward)
		{
			adventureClubsRequestService.AcknowledgeAdventureClubNotifications(AdventureClubNotificationType.PROGRESSION_REWARD_AVAILABLE);
			
			Reward<Resource> resourceReward = rewardService.GetAdventureClubTlqProgressionReward(unlimitedEnergyReward);

            var tokenConfigEntry = boosterTokenService.GetBoosterTokenConfigEntry(resourceReward.Item.Name);

            trackingService.TrackAdventureClubClaimProgressionReward(Data.last_challenge_id, resourceReward, tokenConfigEntry);
            
            yield return wooroutineRunner.StartCoroutine(ClaimProgressionRewardInternal(unlimitedEnergyReward));
		}

		private IEnumerator ClaimProgressionRewardInternal(AdventureClubsTlqProgressionReward unlimitedEnergyReward)
		{
			yield return StoreProgressionRewardInternal();

			Reward<Resource> resourceReward = rewardService.GetAdventureClubTlqProgressionReward(unlimitedEnergyReward);
			resourceManager.AddResources(resourceReward.Item);
			
			boosterTokenService.ActivateToken(resourceReward.Item);

			yield return Data;
		}

		/// <summary>
		/// On an invalid response (failed, or no club) it shows the club-required error, stops
		/// every coroutine on the TLQ runner and then yields null forever. The awaiting routine
		/// therefore never continues and Data keeps its previous value. Otherwise members get their
		/// social info, the response becomes Data and is yielded last as the result.
		/// </summary>
		private IEnumerator CheckForValidResultAndRetrieveSocialInformation(AdventureClubsTlqResponseData responseData)
		{
			if (CheckIfResultIsInvalidAndUpdateClubId(responseData))
			{
				adventureClubsService.ShowClubRequiredError();
				tlqCoroutineRunner.StopAllCoroutines();
				while (true)
				{
					yield return null;
				}
			}

			yield return RetrieveSocialInfoForMembers(responseData.challenge.members);
			RemoveInvalidFbUsers(responseData.challenge.members);

			Data = responseData;

			yield return responseData;
		}

		private bool CheckIfResultIsInvalidAndUpdateClubId(AdventureClubsTlqResponseData data)
		{
			// The club id is written even for a failed response, as 0 when the backend sends none,
			// and before HasClub is read.
			adventureClubsService.MyClubId = data.my_club_id ?? 0;
			return !data.success || !adventureClubsService.HasClub;
		}

		private IEnumerator RetrieveSocialInfoForMembers(Dictionary<string, AdventureClubsTlqMember> members)
		{
			// Copies each dictionary key into the member's MemberId, which GetPlayerMember and
			// RemoveInvalidFbUsers rely on later.
			var userIds = new List<string>();
			foreach (var kvp in members)
			{
				kvp.Value.MemberId = kvp.Key;
				userIds.Add(kvp.Key);
			}

			var userInfoWooroutine = friendsService.GetFacebookUsersForIds(userIds);
			yield return userInfoWooroutine;

			// Each returned user's id is expected to be a key in members; the dictionary indexer
			// throws KeyNotFoundException otherwise.
			foreach (FBUser user in userInfoWooroutine.ReturnValue)
			{
				members[user.id].FBUser = user;
			}

			yield return members;
		}

		/// <summary>
		/// Members still without an FBUser after the lookup are removed from the club through the
		/// club service; they stay in this response's member dictionary.
		/// </summary>
		private void RemoveInvalidFbUsers(Dictionary<string, AdventureClubsTlqMember> members)
		{
			foreach (var kvp in members)
			{
				if (kvp.Value.FBUser == null)
				{
					adventureClubsService.RemoveInvalidFbMemberFromClub(kvp.Value.MemberId);
				}
			}
		}

		/// <summary>
		/// Cancels any earlier timer first, so only one is ever pending. Example: ends_at 5000 and
		/// now 4400 give a 600 second timer. A quest that has already ended (difference 0 or less)
		/// gets no timer.
		/// </summary>
		private void SetupNewQuestAvailableTimer()
		{
			StopNewQuestAvailableTimer();

			if (Data == null || Data.challenge == null)
			{
				return;
			}

			var questEndsAt = Data.challenge.ends_at;
			var now = ppTime.UtcNowEpoch;
			var secondsUntilQuestEnds = questEndsAt - now;
			if (secondsUntilQuestEnds > 0)
			{
				timer = UnityTimer.StartNewTimer(secondsUntilQuestEnds, HandleOnTimerFinished);
			}
		}

		private void StopNewQuestAvailableTimer()
		{
			if (timer != null)
			{
				timer.Cancel();
				timer = null;
			}
		}

		/// <summary>
		/// Clears the timer reference before dispatching, so listeners see no pending timer.
		/// </summary>
		private void HandleOnTimerFinished()
		{
			StopNewQuestAvailableTimer();
			NewQuestAvailableSignal.Dispatch();
		}

		public bool IsPrequestRunning()
		{
			return Data.pre_quest;
		}

		/// <summary>
		/// Zero means MarkPrequestTutorialAsSeen has not yet stored a timestamp.
		/// </summary>
		public bool IsPrequestShownTheFirstTime()
		{
			return adventureClubsService.PrequestTutorialCompletedAt == 0;
		}

		public bool IsQuestRunningAndTLQOpenedFirstTimeToday()
		{
			return false;
		}

		/// <summary>
		/// True only while the goal is reached and the quest has not ended. Example: contribution
		/// 120 and goal 100 give true while now is at or before ends_at, and false after it.
		/// </summary>
		public bool IsQuestFinished()
		{
			return Data.challenge != null && Data.challenge.overall_contribution >= Data.challenge.goal && ppTime.UtcNowEpoch <= Data.challenge.ends_at;
		}

		/// <summary>
		/// An empty dictionary counts the same as null, here and in the progression-reward check
		/// below.
		/// </summary>
		public bool IsIsoRewardCollectable()
		{
			return Data.available_reward != null && Data.available_reward.Count > 0;
		}

		public bool IsProgressionRewardAvailableForCollection()
		{
			return Data.available_progression_reward != null && Data.available_progression_reward.Count > 0;
		}

		/// <summary>
		/// True when the player is outside an active challenge, when the last quest start lies
		/// before active_at or after ends_at, or when Data.tasks is empty. Requires Data.challenge
		/// to be non-null.
		/// </summary>
		public bool IsNewQuestAvailable()
		{
			var isInActiveChallenge = Data.is_in_active_challenge;
			var wasLastQuestStartedBeforeChallengeStarted = Data.last_quest_started_at < Data.challenge.active_at;
			var wasLastQuestStartedAfterChallengeEnded = Data.last_quest_started_at > Data.challenge.ends_at;
			var anyTasks = Data.tasks.Count == 0;
			return !isInActiveChallenge || wasLastQuestStartedBeforeChallengeStarted || wasLastQuestStartedAfterChallengeEnded || anyTasks;
		}

		public bool HasUserSeenTlqUnlockedPopup()
		{
			return gameStateService.GameData.adventure_clubs.tlq_unlocked;
		}

		/// <summary>
		/// Writes each dictionary key into its task's level and copies the prequest and skippable
		/// flags onto it, which mutates the tasks held in Data. Null entries are left out of the
		/// returned list.
		/// </summary>
		public List<AdventureClubsTlqTask> GetTasks()
		{
			Data.tasks.ForEach(keyValuePair =>
			{
				if (keyValuePair.Value != null)
				{
					keyValuePair.Value.level = keyValuePair.Key;
					keyValuePair.Value.isPrequestTask = Data.pre_quest;
					keyValuePair.Value.isSkippable = Data.can_skip;
				}
			});
			return Data.tasks.Values.Where(v => v != null).ToList();
		}

		/// <summary>
		/// Matches on the MemberId set during validation; First throws InvalidOperationException
		/// when the signed-in user is not among the members.
		/// </summary>
		public AdventureClubsTlqMember GetPlayerMember()
		{
			return Data.challenge.members.Values.ToList().Where(member => member.MemberId == playerPrefsService.Auth.userId).First();
		}

		public void MarkPrequestTutorialAsSeen()
		{
			adventureClubsService.PrequestTutorialCompletedAt = ppTime.UtcNowEpoch;
		}

		/// <summary>
		/// A stored completion time of 0 means the tutorial has not been completed.
		/// </summary>
		public bool HasSeenTLQTutorial
		{
			get
			{
				AdventureClubsInfo data = playerPrefsService.Data.adventureClubsInfo;
				return data.tlqTutorialCompletedAt != 0;
			}
		}

		/// <summary>
		/// Stores the current epoch time as the completion time, which makes HasSeenTLQTutorial
		/// true.
		/// </summary>
		public void MarkAdventureClubsTLQTutorialCompleted()
		{
			playerPrefsService.Save(data => 
			{
				data.adventureClubsInfo.tlqTutorialCompletedAt = ppTime.UtcNowEpoch;
			});
		}

		/// <summary>
		/// Stored on the club service rather than here; Start resets it to 0.
		/// </summary>
		public int LastSeenContribution
		{
			get
			{
				return adventureClubsService.LastSeenContribution;
			}
			set
			{
				adventureClubsService.LastSeenContribution = value;
			}
		}

		/// <summary>
		/// Indexes progression entries by each reward key they contain. It returns the entry
		/// matching the first available key found in that index, or null. Example: progression [A
		/// with gold, B with energy] and available {energy: 1} return B.
		/// </summary>
		public AdventureClubsTlqProgressionReward GetAvailableProgressionReward()
		{
			AdventureClubsTlqChallenge challenge = Data.challenge;
			Dictionary<string, int> available_progression_reward = Data.available_progression_reward;
			if (available_progression_reward == null || challenge.progression == null)
			{
				return null;
			}
			Dictionary<string, AdventureClubsTlqProgressionReward> dictionary = new Dictionary<string, AdventureClubsTlqProgressionReward>();
			foreach (AdventureClubsTlqProgressionReward adventureClubsTlqProgressionReward in challenge.progression)
			{
				foreach (string key in adventureClubsTlqProgressionReward.rewards.Keys)
				{
					dictionary.AddIfKeyNotPresent(key, adventureClubsTlqProgressionReward);
				}
			}
			AdventureClubsTlqProgressionReward result = null;
			foreach (string key2 in available_progression_reward.Keys)
			{
				if (dictionary.ContainsKey(key2))
				{
					result = dictionary[key2];
					break;
				}
			}
			return result;
		}

		/// <summary>
		/// Goes negative once the goal is passed: goal 100 and contribution 120 give -20.
		/// </summary>
		public int GetRemainingContributionNeededForIsoReward()
		{
			AdventureClubsTlqChallenge challenge = Data.challenge;
			return challenge.goal - challenge.overall_contribution;
		}

		/// <summary>
		/// Uses the same subtraction against the reward's score threshold; for example, score 50
		/// with contribution 30 gives 20.
		/// </summary>
		public int GetRemainingContributionNeededForProgressionReward(AdventureClubsTlqProgressionReward reward)
		{
			return reward.score - Data.challenge.overall_contribution;
		}
	}

	/// <summary>
	/// Adds named wrappers over Stateless InternalTransition. That method runs the action when the
	/// trigger fires while the machine stays in its current state, without running exit or entry
	/// actions.
	/// </summary>
	public static class StateConfigurationExtensions
	{
		public static Stateless.StateMachine<TState, TTrigger>.StateConfiguration ExecuteInternalStateAction<TState, TTrigger>(this Stateless.StateMachine<TState, TTrigger>.StateConfiguration stateConfiguration, TTrigger trigger, Action internalAction)
		{
			return stateConfiguration.InternalTransition(trigger, internalAction);
		}

		public static Stateless.StateMachine<TState, TTrigger>.StateConfiguration ExecuteInternalStateAction<TState, TTrigger>(this Stateless.StateMachine<TState, TTrigger>.StateConfiguration stateConfiguration, TTrigger trigger, Action<Stateless.StateMachine<TState, TTrigger>.Transition> internalAction)
		{
			return stateConfiguration.InternalTransition(trigger, internalAction);
		}

		/// <summary>
		/// In the parameterised form, the action receives the trigger argument along with the
		/// transition.
		/// </summary>
		public static Stateless.StateMachine<TState, TTrigger>.StateConfiguration ExecuteInternalStateAction<TState, TTrigger, TArg0>(this Stateless.StateMachine<TState, TTrigger>.StateConfiguration stateConfiguration, Stateless.StateMachine<TState, TTrigger>.TriggerWithParameters<TArg0> trigger, Action<TArg0, Stateless.StateMachine<TState, TTrigger>.Transition> internalAction)
		{
			return stateConfiguration.InternalTransition(trigger, internalAction);
		}
	}
}
