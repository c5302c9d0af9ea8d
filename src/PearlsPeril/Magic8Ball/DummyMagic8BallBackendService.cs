/*
 * Supplies fixed Magic 8 Ball models without calling a backend. After Init, Models holds a
 * targeted-offer entry valued "none" and a spender-segment entry holding the NonSpender name;
 * before Init it is null.
 */
namespace PearlsPeril.Magic8Ball
{
    public class DummyMagic8BallBackendService : IMagic8BallBackendService
    {
        public Magic8BallModels Models { get; private set; }

        public void Init()
        {
            var targetedOfferMock = new Magic8BallModel
            {
                name = "energy_conversion",
                value = "none",
            };

            var spenderSegmentationMock = new Magic8BallModel
            {
                name = "spender_segments",
                value = BuyerSegment.NonSpender.ToString()
            };

            Models = new Magic8BallModels
            {
                models = new[] { targetedOfferMock, spenderSegmentationMock }
            };
        }
   }
}
