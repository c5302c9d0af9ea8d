/*
 * Builds the ranked tournament leaderboard and runs the build as a coroutine on the injected
 * runner. LoadEntries picks one of two routines, depending on whether Facebook user data is
 * present. The connected routine loads the friend list, fetches friends' highscores from the
 * backend when none were passed in, and adds one row per highscore. Both routines then add the
 * tournament's NPC rows and the local user's row. The combined list is sorted by highscore,
 * highest first, and numbered by ApplyHighscorePosition. That list is the routine's final yielded
 * value, which is how callers receive it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PearlsPeril.Backend;
using PearlsPeril.Leaderboard;
using PearlsPeril.Localization;
using PearlsPeril.Shared;
using PearlsPeril.Tournament.Config;
using Alsanor.Coroutines;
using Alsanor.Core.Utilities;
using Alsanor.MinMVC;

namespace PearlsPeril.Tournament.Service
{
    public class TournamentResultLeaderboardService : ILeaderboardService
    {
        [Inject]
        public ITournamentBackendService backendService;

        [Inject]
        public FacebookService facebookService;

        [Inject]
        public TournamentService tournamentService;

        [Inject]
        public FriendsService friendsService;

        [Inject]
        public ILocalizationService localizationService;

        [Inject]
        public IWooroutineRunner wooroutineRunner;

        /// <summary>
        /// The highscores argument is only used on the Facebook path; passing null or an empty
        /// array makes the routine request the friends' scores itself.
        /// </summary>
        public Wooroutine<List<LeaderboardEntry>> LoadEntries(string tournamentId, HOSceneHighscoreEntry[] highscores)
        {
            var tournament = tournamentService.GetTournamentById(tournamentId);
            // The choice between the two routines is made once, when LoadEntries is called, not
            // while the routine runs.
            var entriesRoutine = facebookService.HasUserData ? 
                LoadEntriesRoutine(tournament, highscores) : LoadEntriesNotFacebookConnectRoutine(tournament);
            
            return wooroutineRunner.StartWooroutine<List<LeaderboardEntry>>(entriesRoutine);
        }

        private IEnumerator LoadEntriesRoutine(TournamentDefinition tournament, HOSceneHighscoreEntry[] highscores)
        {
            var fbCo = friendsService.GetFacebookFriends(true);
            yield return fbCo;
            var friends = fbCo.ReturnValue;

            // Load own friends highscores
            if (highscores.IsNullOrEmptyCollection())
            {
                // The backend is queried with the tournament id as a string and with the ids of
                // every loaded friend.
                var co = backendService.TournamentHOSceneHighscores(tournament.id.ToString(),
                    friends.Select(f => f.id).ToList());
                yield return co;
                // The fetched scores replace the parameter, so the code below handles passed-in
                // and fetched scores the same way.
                highscores = co.ReturnValue.highscores;
            }

            var result = new List<LeaderboardEntry>();
            AddFriendLeaderboardEntries(result, highscores, friends);
            AddNPCLeaderboardEntries(result, tournament.NonPlayingCharacters);
            AddUserLeaderboardEntry(result);

            // OrderByDescending is a stable sort, so tied scores keep their insertion order:
            // friends, then NPCs, then the user. With a friend, an NPC and the user all at 500,
            // they are ranked 1, 2 and 3.
            yield return ApplyHighscorePosition(result.OrderByDescending(entry => entry.highscore).ToList());
        }

        private IEnumerator LoadEntriesNotFacebookConnectRoutine(TournamentDefinition tournament)
        {
            var result = new List<LeaderboardEntry>();
            AddNPCLeaderboardEntries(result, tournament.NonPlayingCharacters);
            AddUserLeaderboardEntry(result);

            yield return ApplyHighscorePosition(result.OrderByDescending(entry => entry.highscore).ToList());
        }

        /// <summary>
        /// Each highscore is matched to a friend by comparing its uid, as a string, with the friend
        /// ids. First throws if any uid has no matching friend.
        /// </summary>
        private void AddFriendLeaderboardEntries(List<LeaderboardEntry> result, HOSceneHighscoreEntry[] highscores, List<FBUser> friends)
        {
            foreach (var highscore in highscores)
            {
                var entry = new LeaderboardEntry
                {
                    user = friends.First(friend => friend.id == highscore.uid.ToString()),
                    type = LeaderboardEntry.Type.Friend,
                    highscore = highscore.hscore
                };
                result.Add(entry);
            }
        }

        /// <summary>
        /// NPCs become rows with a bare FBUser that carries only the NPC's name, and the same name
        /// is used to pick their picture.
        /// </summary>
        private void AddNPCLeaderboardEntries(List<LeaderboardEntry> result, TournamentNPC[] nonPlayingCharacters)
        {
            foreach (var npc in nonPlayingCharacters)
            {
                var entry = new LeaderboardEntry
                {
                    user = new FBUser
                    {
                        first_name = npc.name
                    },
                    type = LeaderboardEntry.Type.Fake,
                    highscore = npc.score,
                    fakePictureName = npc.name
                };
                result.Add(entry);
            }
        }

        /// <summary>
        /// The user's score comes from the locally stored tournament data, not from the backend.
        /// Users without Facebook data get a placeholder with a localized name.
        /// </summary>
        private void AddUserLeaderboardEntry(List<LeaderboardEntry> result)
        {
            var entry = new LeaderboardEntry {
                highscore = tournamentService.TournamentData.hscore, 
                type = LeaderboardEntry.Type.User, 
                user = facebookService.HasUserData ? facebookService.FacebookUser : GetDeviceUser()
            };
            result.Add(entry);
        }

        private FBUser GetDeviceUser()
        {
            var user = new FBUser();
            user.first_name = localizationService.GetText("ios.highscore.you");
            return user;
        }

        /// <summary>
        /// Numbering starts at 1 and works in place on the given list. FBButton rows keep their
        /// index and use up no rank, so the types [User, FBButton, Fake] are numbered 1, unchanged,
        /// 2.
        /// </summary>
        private List<LeaderboardEntry> ApplyHighscorePosition(List<LeaderboardEntry> list)
        {
            var index = 1u;
            for (var i = 0; i < list.Count; i++)
            {
                if (list[i].type != LeaderboardEntry.Type.FBButton)
                {
                    list[i].index = index++;
                }
            }

            return list;
        }
    }
}
