/*
 * Adds to ITimerService<IsoItem> a float reading of an item's upgrade progress.
 */
namespace PearlsPeril.Island
{
    using PearlsPeril.Shared;

    public interface IIsoItemUpgradeTimerService : ITimerService<IsoItem>
    {
        float GetUpgradeProgress(IsoItem isoItem);
    }
}
