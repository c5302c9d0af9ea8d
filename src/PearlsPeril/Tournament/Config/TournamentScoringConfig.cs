/*
 * Scoring configuration for tournaments, mostly plain deserialized fields.
 * TournamentDifficultyPatternForScore clamps a score to a ceiling taken from the first pattern. It
 * then collects every pattern whose min/max range contains the score and returns a random match.
 * If nothing matches, it returns the last pattern. The pattern offset is currently 0, so ranges
 * are used exactly as configured.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PearlsPeril.Config;
using PearlsPeril.Shared;
using UnityEngine;

namespace PearlsPeril.Tournament.Config
{
    public class TournamentScoringConfig
    {
        public TournamentAccuracyConfig accuracy;
        public Dictionary<string, List<int>> chain;
        public TournamentCompletionConfig completion;
        public List<int> difficulty_item_score;
        public int difficulty_pattern_offset_ios;
        public List<TournamentDifficultyPattern> difficulty_patterns;
        public TournamentHintsConfig hints;
        public TournamentTimeConfig time;

        public List<int> ChainTimes
        {
            // The Dictionary indexer throws KeyNotFoundException if the "times_ios" entry is
            // missing.
            get { return chain["times_ios"]; }
        }

        public TournamentDifficultyPattern TournamentDifficultyPatternForScore(int score)
        {
            // Example: with patterns A [0,1000] and B [500,2000], the ceiling is A's 1000, so a
            // score of 1500 becomes 1000. That matches both A and B, and one of them is picked at
            // random.
            score = Mathf.Clamp(score, 0, GetMaximumHighscore());
            // Each bound is floored at 0 after the offset is added, so a negative offset cannot
            // push a range below zero.
            var foundPatterns = difficulty_patterns.FindAll(pattern => score >= Math.Max(0, pattern.min_score + GetPatternOffset()) && score <= Math.Max(0, pattern.max_score + GetPatternOffset()));

            return foundPatterns.Count > 0 ? foundPatterns.RandomElement(false) : difficulty_patterns.Last();
        }

        private int GetMaximumHighscore()
        {
            // The first pattern's max_score sets the ceiling for every lookup, whatever the other
            // patterns hold.
            return difficulty_patterns[0].max_score + GetPatternOffset();
        }

        private int GetPatternOffset()
        {
            return 0;
        }
    }

    public class TournamentAccuracyConfig : ScoringConfigEntryAccuracy
    {
    }

    public class TournamentCompletionConfig
    {
        public int score;
        public int time_bonus;
    }

    public class TournamentDifficultyPattern
    {
        public string id;
        public int max_score;
        public int min_score;
        public List<int> values;
    }

    public class TournamentHintsConfig : ScoringConfigEntryHints
    {
    }

    public class TournamentTimeConfig : ScoringConfigEntryTime
    {
    }
}
