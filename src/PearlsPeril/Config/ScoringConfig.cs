/*
 * Holds item scores by difficulty and an array of mastery scoring entries. Each entry is split
 * into time, chain, hint and accuracy rules, and each rule has a start value, a decrease step and
 * a minimum.
 */
using UnityEngine;

namespace PearlsPeril.Config {
    public class ScoringConfig {
        public int[] difficulty_item_score;
        public ScoringConfigEntry[] mastery;
    }

    public class ScoringConfigEntryTime {
        public int start_score;
        public float update_interval;
        public int decrease_score;
        public int minimum_score;

        public float UpdateIntervalInSeconds {
            // update_interval is given in milliseconds, so 1500 becomes 1.5 seconds.
            get { return update_interval/1000f; }
        }
    }

    public class ScoringConfigEntryChain {
        public float start_time;
        public float decrease_time;
        public float minimum_time;

        /// <summary>
        /// Chain times are given in milliseconds and these getters convert them to seconds, so a
        /// start_time of 2000 becomes 2.
        /// </summary>
        public float StartTimeInSeconds {
            get { return start_time/1000f; }
        }

        public float DecreaseTimeInSeconds {
            get { return decrease_time/1000f; }
        }

        public float MinimumTimeInSeconds {
            get { return minimum_time/1000f; }
        }
    }

    public class ScoringConfigEntryHints {
        public int start_hint;
        public int decrease_hint;
        public int minimum_hint;
    }

    public class ScoringConfigEntryAccuracy {
        public int start_accuracy;
        public int decrease_accuracy;
        public int minimum_accuracy;
    }

    public class ScoringConfigEntry {
        public ScoringConfigEntryTime time;
        public ScoringConfigEntryChain chain;
        public ScoringConfigEntryHints hints;
        public ScoringConfigEntryAccuracy accuracy;
    }
}
