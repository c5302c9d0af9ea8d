/*
 * Achievement definitions read from config: a list of numbered groups, each holding entries with
 * type, amount, cash, points and object quantity.
 */
using System.Collections.Generic;

namespace PearlsPeril.Config
{
    public class AchievementsConfig : List<AchievementGroupConfigEntry>
    {
    }
    
    public class AchievementGroupConfigEntry
    {
        public int id;
        public List<AchievementConfigEntry> achievements;
    }
    
    public class AchievementConfigEntry
    {
        public string id;
        public AchievementType type;
        public int amount;
        public int cash;
        public int points;
        public int obj_quantity;
    }
}
