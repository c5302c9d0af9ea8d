/*
 * Turns the spender-segment prediction from the backend models into a BuyerSegment, parsing it
 * once and caching the result. NonSpender is used whenever the data is missing or cannot be
 * parsed.
 */
using System;
using MinMVC;
using Alsanor.Services.ErrorAnalytics;

namespace PearlsPeril.Magic8Ball
{
    public class Magic8BallSegmentationService : IMagic8BallSegmentationService
    {
        [Inject]
        public IMagic8BallBackendService magic8BallService;

        public bool Has8BallSegmentationData
        {
            get
            {
                return magic8BallService != null &&
                       magic8BallService.Models != null &&
                       magic8BallService.Models.SegmentationModel != null &&
                       !String.IsNullOrEmpty(magic8BallService.Models.SegmentationModel.value);
            }
        }

        public string RawSegmentationData
        {
            get
            {
                return Has8BallSegmentationData ? magic8BallService.Models.SegmentationModel.value : null;
            }
        }

        BuyerSegment? buyerSegment;
        public BuyerSegment BuyerSegment
        {
            get
            {
                // Not cached here, so data that arrives later is still parsed on a later read.
                if (!Has8BallSegmentationData)
                {
                    return BuyerSegment.NonSpender;
                }

                if (!buyerSegment.HasValue)
                {
                    try
                    {
                        string segmentation = magic8BallService.Models.SegmentationModel.value;
                        // Enum.Parse is case-sensitive here, so "nonspender" fails, and it also
                        // accepts numeric strings such as "1".
                        buyerSegment = (BuyerSegment)Enum.Parse(typeof(BuyerSegment), segmentation);
                    }
                    catch
                    {
                        Log.Warning ("Couldn't parse spender_segments returned by magic 8 ball!");
                        // The fallback is cached too, so the warning is logged once and the value
                        // is not parsed again even if the models change.
                        buyerSegment = BuyerSegment.NonSpender;
                    }
                }

                return buyerSegment.Value;
            }
        }
    }
}
