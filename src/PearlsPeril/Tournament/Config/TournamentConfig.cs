/*
 * Data classes for the tournament configuration, with snake_case fields filled by JSON
 * deserialization. TournamentDefinitions links each tournament to its neighbours in list order on
 * first access and caches the result. Each definition lazily turns its npcs name-to-score map into
 * TournamentNPC objects. Reward lists come in two sets, one plain and one with the _nofb suffix.
 */
using System;
using System.Collections.Generic;
using PearlsPeril.Shared;
using System.Linq;
using Newtonsoft.Json;

namespace PearlsPeril.Tournament.Config
{
    public class TournamentConfig
    {
        public List<TournamentDefinition> tournament_dates;

        private List<TournamentDefinition> tournamentDefinitions;

        public List<TournamentDefinition> TournamentDefinitions
        {
            get
            {
                // Built once, so entries added to tournament_dates after the first access are not
                // linked.
                if (tournamentDefinitions != null) return tournamentDefinitions;

                for (var i = 0; i < tournament_dates.Count; i++)
                {
                    var tournament = tournament_dates[i];
                    // With three entries, index 0 gets only a next link, index 1 gets both links,
                    // and index 2 gets only a previous link.
                    if (i - 1 >= 0)
                        tournament.previousTournament = tournament_dates[i - 1];

                    if (i + 1 < tournament_dates.Count)
                        tournament.nextTournament = tournament_dates[i + 1];
                }

                // The same list instance as tournament_dates is cached and returned, now with its
                // neighbour links set.
                tournamentDefinitions = tournament_dates;
                return tournamentDefinitions;
            }
        }

        public List<TournamentReward> tournament_rewards;
        public List<TournamentRoundReward> tournament_round_rewards;
        public List<TournamentReward> tournament_rewards_nofb;
        public List<TournamentRoundReward> tournament_round_rewards_nofb;
    }

    public class TournamentDefinition
    {
        /// <summary>
        /// JsonIgnore keeps the value out of deserialization, so it stays 35 for every definition.
        /// </summary>
        [JsonIgnore] public readonly int duration = 35;
        public TournamentDefinition nextTournament;
        public TournamentDefinition previousTournament;

        public int id;
        public string scene_id;
        public int end_date;

        public DateTime EndTime
        {
            get { return end_date.FromUnixTimeStamp(); }
        }

        private TournamentNPC[] nonPlayingCharacters;

        public Dictionary<string, int> npcs;

        public TournamentNPC[] NonPlayingCharacters
        {
            get
            {
                // Cached after the first access, so later changes to npcs are not reflected.
                if (nonPlayingCharacters != null) return nonPlayingCharacters;

                nonPlayingCharacters = new TournamentNPC[npcs.Count];
                var index = 0;
                // NPC order follows the dictionary's enumeration order.
                foreach (var defNpc in npcs)
                {
                    var name = defNpc.Key;
                    var highscore = defNpc.Value;
                    nonPlayingCharacters[index] = new TournamentNPC(name, highscore);
                    index++;
                }

                return nonPlayingCharacters;
            }
        }
    }

    public class TournamentNPC
    {
        public string name;
        public int score;

        public TournamentNPC(string name, int score)
        {
            this.name = name;
            this.score = score;
        }
    }

    /// <summary>
    /// Maps string keys to integer amounts; the class adds nothing beyond a distinct type name for
    /// deserialization.
    /// </summary>
    public class TournamentReward : Dictionary<string, int>
    {
    }

    public class TournamentRoundReward
    {
        public int round;
        public Dictionary<string, int> rewards;
    }
}
