/*
 * Contract over string ids: add, remove returning bool, a lookup, an availability flag and a Last
 * id.
 */
namespace PearlsPeril.Island.Inventory
{
    public interface IRecentlyAddedRewardables
    {
        void AddRewardableId(string isoItemId);

        bool RemoveRewardableId(string isoItemId);

        bool HasRewardableId(string isoItemId);

        bool NewRewarablesAvailable { get; }

        string Last { get; }
    }
}
