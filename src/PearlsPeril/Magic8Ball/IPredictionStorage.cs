/*
 * Declares a one-method sink for a Magic8BallPrediction; the segmentation and targeted-offer
 * interfaces extend it.
 */
namespace PearlsPeril.Magic8Ball
{
    public interface IPredictionStorage
    {
        void SetPrediction(Magic8BallPrediction prediction);
    }
}
