/*
 * Holds event balancing data: two EventBalancing blocks, each with a reward cap and a list of item
 * entries.
 */
using System.Collections.Generic;

namespace PearlsPeril.Config
{
    public class EventBalancingConfig
    {
        public EventBalancing facebook;
        public EventBalancing device;
    }
    
    public class EventBalancing
    {
        public int max_rewards;
        public List<EventConfigItem> items;
    }
}
