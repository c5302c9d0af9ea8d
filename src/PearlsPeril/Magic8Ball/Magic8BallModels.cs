/*
 * Plain data for Magic 8 Ball predictions, with the targeted-offer and spender-segment models
 * looked up by name in models and cached on first read.
 */
using System.Linq;

namespace PearlsPeril.Magic8Ball
{
    public class Magic8BallModel
    {
        public string value;
        public string name;
    }

    public class Magic8BallModels
    {
        public const string TARGETED_OFFER_PREDICTION_NAME = "energy_conversion";
        public const string SPENDER_SEGMENTATION_NAME = "spender_segments";

        public Magic8BallModel[] models;

        Magic8BallModel targetedOfferModel;
        public Magic8BallModel TargetedOfferModel
        {
            get
            {
                // A missing match stays null and is searched for again on each read, while a found
                // one is kept even if models is replaced later. SingleOrDefault throws when two
                // entries share the name.
                if (models != null && targetedOfferModel == null)
                {
                    targetedOfferModel = models.SingleOrDefault(x => x.name == TARGETED_OFFER_PREDICTION_NAME);
                }

                return targetedOfferModel;
            }
        }

        Magic8BallModel segmentationModel;
        public Magic8BallModel SegmentationModel
        {
            get
            {
                if (models != null && segmentationModel == null)
                {
                    segmentationModel = models.SingleOrDefault(x => x.name == SPENDER_SEGMENTATION_NAME);
                }

                return segmentationModel;
            }
        }
    }
}
