/*
 * Builds the leaderboard entries for one scene, either from friends' highscores or from seeded NPC
 * scores. Both routines add the user's entry, scored from saved game data. Each routine yields the
 * list from ApplyHighscorePosition last; the NPC list also gets the Facebook button entry.
 */
using PearlsPeril.Backend;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Alsanor.MinMVC;
using Alsanor.Coroutines;
using PearlsPeril.Shared;
using Alsanor.Core.Utilities;
using PearlsPeril.Localization;
using PearlsPeril.GameStateServices;
using PearlsPeril.GameState;

namespace PearlsPeril.Leaderboard
{
	public class HOLeaderboardService : LeaderboardService
	{
		/// <summary>
		/// Lower and upper bounds passed to random.Next for every NPC score.
		/// </summary>
		private const int MIN = 300000;
		private const int MAX = 620000;

		[Inject]
		public IGeneralBackendService backendService;

		[Inject]
		public IGameStateService gameStateService;

		protected override IEnumerator LoadEntriesRoutine(string sceneId, HOSceneHighscoreEntry[] highscores)
		{
			Wooroutine<List<FBUser>> fbCo = friendsService.GetFacebookFriends(true);
			yield return fbCo;
			List<FBUser> friends = fbCo.ReturnValue;

			// The backend is asked only when the caller passed no highscores, sending the ids of
			// the fetched friends.
			if (highscores.IsNullOrEmptyCollection())
			{
				Wooroutine<HOSceneHighscoreResponse> co = backendService.HOSceneHighscores(sceneId, friends.Select((f) => f.id).ToList());
				yield return co;

				highscores = co.ReturnValue.highscores;
			}

			var result = new List<LeaderboardEntry>();
			AddFriendLeaderboardEntries(result, highscores, friends, 1);
			result.Add(CreateUserEntry(UserHighscoreForScene(sceneId)));

			yield return ApplyHighscorePosition(result);
		}

		protected override IEnumerator LoadNpcEntriesRoutine(string sceneId)
		{
			// e.g. chapter 2, scene 3 seeds 5, so a scene always gets the same NPC scores, and
			// scenes with equal sums share them.
			var seed = SceneService.GetChapterNumber(sceneId) + SceneService.GetSceneNumber(sceneId);
			var random = new SystemRandom(seed);
			var result = new List<LeaderboardEntry>();

			var highscore = UserHighscoreForScene(sceneId);
			result.Add(CreateUserEntry(highscore));
			foreach (string key in npcKeys)
			{
				var name = localizationService.GetText(key);
				var pictureName = GetNpcName(key);
				var entry = CreateFakeEntry(name, random.Next(MIN, MAX), pictureName);
				result.Add(entry);
			}

			var orderedResult = ApplyHighscorePosition(result);
			AddFacebookButtonEntry(orderedResult);
			yield return orderedResult;
		}

		/// <summary>
		/// A scene missing from saved game data scores 0.
		/// </summary>
		private int UserHighscoreForScene(string sceneId)
		{
			var scenes = gameStateService.GameData.scenes;
			var scene = scenes.FirstOrDefault((s) => s.id == sceneId);
			return scene != null ? scene.hscore : 0;
		}
	}
}
