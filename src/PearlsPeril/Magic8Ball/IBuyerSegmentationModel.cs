/*
 * Declares a prediction store that also reports whether segmentation data exists and returns it
 * raw.
 */
namespace PearlsPeril.Magic8Ball {

    public interface IBuyerSegmentationModel : IPredictionStorage {
        bool Has8BallSegmentationData { get; }
        string RawSegmentationData { get; }
    }

}
