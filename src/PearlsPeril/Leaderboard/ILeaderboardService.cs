/*
 * Loads entries for a scene id and a highscore array, returned as a Wooroutine wrapping a list.
 */
using System.Collections.Generic;
using PearlsPeril.Backend;
using Alsanor.Coroutines;

namespace PearlsPeril.Leaderboard
{
	public interface ILeaderboardService
	{
		Wooroutine<List<LeaderboardEntry>> LoadEntries(string sceneId, HOSceneHighscoreEntry[] highscores);
	}
}
