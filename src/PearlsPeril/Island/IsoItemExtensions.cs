/*
 * Derives an item's prestige, timer status, lock state and upgradability from its config, level
 * and state.
 */
namespace PearlsPeril.Island
{
    public static class IsoItemExtensions
    {
        public static int GetPrestige(this IsoItem item)
        {
            return item.Config.GetPrestigeForLevel(item.Level);
        }

        public static bool HasTimer(this IsoItem item)
        {
            // True when the timer is running (Upgrading or UnderConstruction) or finished
            // (UpgradeComplete or ConstructionComplete).
            return item.HasFinishedTimer() || item.HasActiveTimer();
        }

        public static bool HasFinishedTimer(this IsoItem item)
        {
            return item.State == IsoItemState.UpgradeComplete || item.State == IsoItemState.ConstructionComplete;
        }

        public static bool HasActiveTimer(this IsoItem item)
        {
            return item.State == IsoItemState.Upgrading || item.State == IsoItemState.UnderConstruction;
        }

        public static bool IsLocked(this IsoItem item)
        {
            // Level -2 marks a locked item. Other negative levels are not treated as locked here.
            return item.Level == -2;
        }

        public static bool IsUpgradeable (this IsoItem item)
        {
            return item.IsBuilding || item.IsMonument;
        }
    }
}
