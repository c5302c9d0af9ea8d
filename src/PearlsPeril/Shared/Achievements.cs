/*
 * Each concrete achievement supplies a Count read from game state and subscribes in OnInit to an
 * event that re-runs UpdateProgression. The arguments of those events are ignored, because the
 * count is always recomputed in full.
 */
using System.Linq;

namespace PearlsPeril.Shared
{
	/// <summary>
	/// An achievement whose progression is a count read from game state; it dispatches
	/// achievementCompleted once, when the count first reaches the configured amount.
	/// </summary>
	public abstract class ACountAchievement : PPAchievement
	{
		protected abstract int Count { get; }

		protected override void UpdateProgression(bool dispatcherSignal = true)
		{
			// wasComplete is read before ProgressionAmount changes, so only the change from not
			// complete to complete dispatches. For example, if IsComplete first holds at 10, a
			// count going from 9 to 10 dispatches, while a later change from 10 to 11 does not.
			// Passing false updates the amount with no signal.
			bool wasComplete = IsComplete();
			ProgressionAmount = Count;
			if (dispatcherSignal && !wasComplete && IsComplete())
			{
				achievementCompleted.Dispatch(this);
			}
		}
	}

	public class HaveDecorationsAchievement : ACountAchievement
	{
		/// <summary>
		/// The two have-item achievements differ only in the category string passed to
		/// GetPlayerIsoItems.
		/// </summary>
		protected override int Count => isoItems.GetPlayerIsoItems("decorations").Count;
		protected override void OnInit() { isoItems.IsoItemFinished.AddListener((item, reward) => UpdateProgression()); }
	}

	public class HaveBuildingsAchievement : ACountAchievement
	{
		protected override int Count => isoItems.GetPlayerIsoItems("buildings").Count;
		protected override void OnInit() { isoItems.IsoItemFinished.AddListener((item, reward) => UpdateProgression()); }
	}

	/// <summary>
	/// Counts the buildings upgraded to the level given by obj_quantity.
	/// </summary>
	public class UpgradeBuildingsAchievement : ACountAchievement
	{
		protected override int Count => isoItems.GetBuildingsAtLevelCount(Config.obj_quantity);
		protected override void OnInit() { isoItems.IsoItemFinished.AddListener((item, reward) => UpdateProgression()); }
	}

	public class HaveBadgesAchievement : ACountAchievement
	{
		protected override int Count => resources.Badges;
		protected override void OnInit() { resources.BadgesChanged += (newValue, delta) => UpdateProgression(); }
	}

	public class UnlockScenesAchievement : ACountAchievement
	{
		protected override int Count => scenes.UnlockedSceneIds.Count;
		protected override void OnInit() { scenes.SceneUnlockedSignal.AddListener(sceneId => UpdateProgression()); }
	}

	public class PlayChaptersAchievement : ACountAchievement
	{
		protected override int Count => scenes.GameDataChaptersCount;
		protected override void OnInit() { scenes.NewSceneAddedToGameData.AddListener(() => UpdateProgression()); }
	}

	public class FindCluesAchievement : ACountAchievement
	{
		/// <summary>
		/// Sums the clues of all scenes in game data; with no scenes the sum is 0.
		/// </summary>
		protected override int Count => gameStateService.GameData.scenes.Sum(scene => scene.clues);
		protected override void OnInit() { scenes.ClueValueChangedInSceneGameData.AddListener(sceneId => UpdateProgression()); }
	}

	/// <summary>
	/// Progresses with the best high score of any scene.
	/// </summary>
	public class HighscoreAchievement : ACountAchievement
	{
		/// <summary>
		/// DefaultIfEmpty(0) gives 0 with no scenes, where Max would otherwise throw. For example,
		/// high scores of 120, 450 and 300 give 450.
		/// </summary>
		protected override int Count => gameStateService.GameData.scenes.Select(scene => scene.hscore).DefaultIfEmpty(0).Max();
		protected override void OnInit() { scenes.HighscoreValueChangedInSceneGameData.AddListener(sceneId => UpdateProgression()); }
	}
}
