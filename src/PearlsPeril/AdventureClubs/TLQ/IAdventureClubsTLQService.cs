/*
 * Declares the quest service contract. It exposes the latest quest response data and a signal for
 * new quests. It answers yes-or-no status checks on the prequest, the quest, rewards, popups and
 * the tutorial. Its actions return IEnumerator for a caller to step through, and
 * SetCoroutineRunner hands the service a runner object.
 */
using System.Collections;
using System.Collections.Generic;
using Alsanor.Coroutines;
using Alsanor.Signals;
using PearlsPeril.Backend;

namespace PearlsPeril.AdventureClubs.TLQ
{
	public interface IAdventureClubsTLQService
	{
		AdventureClubsTlqResponseData Data
		{
			get;
		}

		PPSignal NewQuestAvailableSignal
		{
			get;
		}
		IEnumerator ClaimFinalReward();

		IEnumerator ClaimTaskReward(AdventureClubsTlqTask task);

		Quest GetCurrentQuest();

		/// <summary>
		/// This is the only member of the interface with a setter; every other property is
		/// read-only.
		/// </summary>
		int LastSeenContribution
		{
			get;
			set;
		}

		List<AdventureClubsTlqTask> GetTasks();

		bool IsIsoRewardCollectable();

		bool IsNewQuestAvailable();

		bool IsPrequestRunning();

		bool IsPrequestShownTheFirstTime();

		bool IsProgressionRewardAvailableForCollection();

		bool IsQuestFinished();

		bool IsQuestRunningAndTLQOpenedFirstTimeToday();

		bool HasUserSeenTlqUnlockedPopup();

		bool HasSeenTLQTutorial
		{
			get;
		}

		void MarkAdventureClubsTLQTutorialCompleted();

		IEnumerator StoreProgressionReward(AdventureClubsTlqProgressionReward unlimitedEnergyReward);

		IEnumerator ClaimProgressionReward(AdventureClubsTlqProgressionReward unlimitedEnergyReward);

		void SetCoroutineRunner(IAdventureClubsTLQCoroutineRunner tlqCoroutineRunner);

		IEnumerator Show();

		IEnumerator SkipTask(AdventureClubsTlqTask task);

		IEnumerator SpeedupTask(AdventureClubsTlqTask task);

		IEnumerator Start();

		AdventureClubsTlqMember GetPlayerMember();

		void MarkPrequestTutorialAsSeen();
		AdventureClubsTlqProgressionReward GetAvailableProgressionReward();

		int GetRemainingContributionNeededForIsoReward();

		int GetRemainingContributionNeededForProgressionReward(AdventureClubsTlqProgressionReward reward);
	}
}
