/*
 * Config rows for daily deals, looked up by offer_id. bundle_id names the store product by its
 * IdSuffix, and a nonzero is_mystery adds a mystery item.
 */
using System.Collections.Generic;

namespace PearlsPeril.DailyDeals
{
    public class DailyDealsConfig : List<DailyDealsConfigEntry> {}

    public class DailyDealsConfigEntry
    {
        public int offer_id;
        public string bundle_id;
        public float price;
        public string currency_type;
        public int currency_amount;
        public int is_mystery;
        public string bonus_type;
        public string bonus_subtype;
        public int bonus_amount;
        public int value;
    }
}
