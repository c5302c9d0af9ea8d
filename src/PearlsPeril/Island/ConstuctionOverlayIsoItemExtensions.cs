/*
 * Item state tests: construction is needed for a negative level in Default state, and upgrading
 * covers both Upgrading and UpgradeComplete.
 */
namespace PearlsPeril.Island
{
    public static class ConstuctionOverlayIsoItemExtensions
    {
        public static bool NeedsConstruction(this IsoItem item)
        {
            return item.Level < 0 && item.State == IsoItemState.Default;
        }

        public static bool IsUpgrading(this IsoItem item)
        {
            return item.State == IsoItemState.Upgrading || item.State == IsoItemState.UpgradeComplete;
        }
    }
}
