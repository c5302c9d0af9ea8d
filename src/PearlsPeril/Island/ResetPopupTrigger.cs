/*
 * Popup trigger that offers a progress reset once the last chapter is finished and the popup has
 * not been seen yet. It refreshes the island UI after the popup closes.
 */
using JetBrains.Annotations;
using PearlsPeril.GameState;
using PearlsPeril.GameStateServices;
using PearlsPeril.Shared;
using System.Collections;
using Alsanor.MinMVC;
using Alsanor.TriggerManager;

namespace PearlsPeril.Island
{
	public class ResetPopupTrigger : ATrigger
	{
		[Inject, UsedImplicitly]
		public IGameStateService gameDataService;

		[Inject, UsedImplicitly]
		public ISceneService SceneService;

		[Inject, UsedImplicitly]
		public SessionService SessionService;

		[Inject, UsedImplicitly]
		public IPlayerPrefsService PlayerPrefsService;

		public override void Trigger()
		{
			base.StartCoroutine(ShowResetRoutine());
		}

		public override bool IsPending
		{
			get
			{
				bool lastChapterFinished = SceneService.HasFinishedLastChapter;
				bool isUnseen = !PlayerPrefsService.Data.playerData.resetPopupSeen;
				bool sessionActive = SessionService.islandSeen;

				// All three must hold. ResetUIRoot sets resetPopupSeen when it is shown and clears
				// it again after a confirmed reset.
				return lastChapterFinished && isUnseen && sessionActive;
			}
		}

		IEnumerator ShowResetRoutine()
		{
			yield return TriggerManager.LoadAndWaitPopup<ResetUIRoot>();

			sceneManager.Get<IslandUIRoot>().Refresh();

			// Completion is signalled only after the popup has closed and the island UI has been
			// refreshed.
			CompletedSignal.Dispatch();
		}
	}
}
