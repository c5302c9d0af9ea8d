/*
 * Holds the event schedule read from configuration: a dictionary whose "events" key lists entries,
 * each with a time window, item types with weights and points, and point milestones with rewards.
 * EventConfig picks the first entry whose window contains the current UTC time, or the first that
 * lies ahead, and caches that pick.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static PearlsPeril.Shared.PPAdapters;

namespace PearlsPeril.Config
{
    public class EventConfig : Dictionary<string, List<EventConfigEntry>>
    {
        EventConfigEntry firstActiveEvent;
        EventConfigEntry firstUpcomingEvent;

        public bool HasActiveEvent
        {
            get { return GetActiveEventConfig() != null; }
        }

        /// <summary>
        /// Returns a fresh empty list when the "events" key is absent, so callers never get null;
        /// changes made to that empty list are not kept.
        /// </summary>
        public List<EventConfigEntry> Entries
        {
            get
            {
                if (ContainsKey("events"))
                {
                    return this["events"];
                }
                return new List<EventConfigEntry>();
            }
        }

        /// <summary>
        /// Caches only a non-null match: while no entry is active the list is searched again on
        /// every call, but once one is found it keeps being returned on later calls even after its
        /// end has passed.
        /// </summary>
        public EventConfigEntry GetActiveEventConfig()
        {
            if (firstActiveEvent == null)
            {
                firstActiveEvent = Entries.FirstOrDefault(e => e.IsActive);
            }
            return firstActiveEvent;
        }

        public EventConfigEntry GetUpcomingEventConfig()
        {
            if (firstUpcomingEvent == null)
            {
                firstUpcomingEvent = Entries.FirstOrDefault(e => e.IsUpcoming);
            }
            return firstUpcomingEvent;
        }
    }

    public class EventConfigEntry
    {
        public string id;
        public string theme;
        public DateTime start;
        public DateTime end;
        public int max_rewards;
        public List<EventConfigItem> items;
        public List<EventConfigMilestone> milestones;

        /// <summary>
        /// Both bounds are exclusive, so at exactly the start time the entry is neither active nor
        /// upcoming.
        /// </summary>
        public bool IsActive
        {
            get
            {
                DateTime now = Time.UtcNow;
                return now > start && now < end;
            }
        }

        public bool IsUpcoming
        {
            get
            {
                DateTime now = Time.UtcNow;
                return now < start && now < end;
            }
        }
    }

    public class EventConfigItem
    {
        public string type;
        public int probability;
        public int points;
    }

    public class EventConfigMilestone
    {
        public int points;
        public int points_trade;
        public Dictionary<string, int> rewards;
    }
}
