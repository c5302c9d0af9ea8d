/*
 * The prediction starts as an empty object, so both properties can be read before SetPrediction.
 * RawSegmentationData is null unless the prediction is available and has a non-empty value.
 */
namespace PearlsPeril.Magic8Ball
{
	public class BuyerSegmentationModel : IBuyerSegmentationModel
	{
		Magic8BallPrediction prediction = new Magic8BallPrediction();

		public void SetPrediction(Magic8BallPrediction prediction)
		{
			this.prediction = prediction;
		}

		public bool Has8BallSegmentationData
		{
			get { return prediction.IsAvailable && !string.IsNullOrEmpty(prediction.Value); }
		}

		public string RawSegmentationData
		{
			get { return Has8BallSegmentationData ? prediction.Value : null; }
		}
	}
}
