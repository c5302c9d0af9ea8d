/*
 * Declares a prediction store that also reports availability and the identifier of a targeted
 * offer.
 */
namespace PearlsPeril.Magic8Ball
{
    public interface ITargetedOffersService : IPredictionStorage
    {
        bool IsAvailable { get; }
        string TargetedOfferId { get; }
    }
}
