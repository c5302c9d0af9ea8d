/*
 * Declares access to the player's BuyerSegment, a tag string for it, and one yes/no check for each
 * paying segment.
 */
namespace PearlsPeril.GameState
{
    public interface IBuyerSegmentationService
    {
        BuyerSegment BuyerSegment { get; }

        string GetBuyerSegmentTag();
        bool IsBuyer();
        bool IsBigSpender();
        bool IsVip();
    }
}
