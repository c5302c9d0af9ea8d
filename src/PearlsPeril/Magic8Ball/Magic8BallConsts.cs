namespace PearlsPeril.Magic8Ball
{
    public static class Magic8BallConsts
    {
        // The "name" (i.e. ID or key) of the targeted offer prediction
        public const string TARGETED_OFFER_PREDICTION_NAME = "energy_conversion";

        // The "name" of the spender segmentation prediction
        public const string SPENDER_SEGMENTATION_NAME = "spender_segments";

        /// <summary>
        /// These names are the keys used to request predictions, so changing one changes which
        /// prediction is asked for.
        /// </summary>
        public const string DAILY_DEAL_PREDICTION_NAME = "daily_deals";
    }
}
