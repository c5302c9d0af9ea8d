/*
 * Builds tournament leaderboards from the player's stored high score, the tournament's fixed
 * non-player characters and, when available, Facebook friends. LoadEntriesRoutine loads friends
 * first, then fetches their scores from the backend only if none were passed in. It then orders
 * the combined list. LoadNpcEntriesRoutine builds the same list without friends and adds a
 * Facebook button entry after ordering.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PearlsPeril.Backend;
using PearlsPeril.Leaderboard;
using PearlsPeril.Shared;
using PearlsPeril.Tournament.Config;
using Alsanor.Coroutines;
using Alsanor.MinMVC;
using Alsanor.Core.Utilities;

namespace PearlsPeril.Tournament.Service
{
    public class TournamentLeaderboardService : LeaderboardService
    {
        [Inject]
        public ITournamentBackendService backendService;
        
        [Inject]
        public TournamentService tournamentService;
        
        protected override IEnumerator LoadEntriesRoutine(string id, HOSceneHighscoreEntry[] highscores)
        {
            var fbCo = friendsService.GetFacebookFriends(true);
            yield return fbCo;
            var friends = fbCo.ReturnValue;

            // The id is looked up as given; the tournament must exist, since its non-player
            // characters are read below.
            var tournament = tournamentService.GetTournamentById(id);
            
            // Scores passed in are used as they are; the backend is asked only when they are null
            // or empty.
            if (highscores.IsNullOrEmptyCollection())
            {
                var co = LoadFacebookFriendsTournamentHighscores(tournament, friends);
                yield return co;

                highscores = co.ReturnValue.highscores;
            }

            var result = new List<LeaderboardEntry>();
            AddUserLeaderboardEntry(result);
            AddNpcLeaderboardEntries(result, tournament.NonPlayingCharacters);
            AddFriendLeaderboardEntries(result, highscores, friends, 0);

            // The ordered list is yielded last and becomes the routine's result.
            yield return ApplyHighscorePosition(result);
        }

        public Wooroutine<HOSceneHighscoreResponse> LoadFacebookFriendsTournamentHighscores(TournamentDefinition tournamentDefinition, List<FBUser> friends)
        {
            // Sends the numeric tournament id as a string together with the Facebook ids of all
            // friends.
            return backendService.TournamentHOSceneHighscores(tournamentDefinition.id.ToString(), friends.Select(f => f.id).ToList());
        }

        protected override IEnumerator LoadNpcEntriesRoutine(string id)
        {
            var tournament = tournamentService.GetTournamentById(id);
            
            var result = new List<LeaderboardEntry>();
            AddUserLeaderboardEntry(result);
            AddNpcLeaderboardEntries(result, tournament.NonPlayingCharacters);
            var orderedResult = ApplyHighscorePosition(result);
            // The button entry is added after positions are applied, so it is left out of the
            // ordering.
            AddFacebookButtonEntry(orderedResult);

            yield return orderedResult;
        }

        private void AddNpcLeaderboardEntries(List<LeaderboardEntry> result,
            TournamentNPC[] nonPlayingCharacters)
        {
            foreach (var nonPlayingCharacter in nonPlayingCharacters)
            {
                var realNpcKey = nonPlayingCharacter.name.ToLower();
                var npcKey = realNpcKey;

                // The lowercased name may map to a shared profile key. The entry then uses that
                // profile but still keeps the real name key.
                if (npcProfileMap.ContainsKey(nonPlayingCharacter.name.ToLower()))
                {
                    npcKey = npcProfileMap[nonPlayingCharacter.name.ToLower()];
                }

                var entry = CreateFakeEntry(npcKey, nonPlayingCharacter.score, realNpcKey);
                result.Add(entry);
            }
        }

        private void AddUserLeaderboardEntry(List<LeaderboardEntry> result)
        {
            // The player's entry uses the tournament high score stored in the service.
            var userEntry = CreateUserEntry(tournamentService.TournamentData.hscore);
            result.Add(userEntry);
        }
    }
}
