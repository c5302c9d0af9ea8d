/*
 * Holds a daily deal as shown in the shop, plus one entry each for its product, bonus and mystery
 * item. All properties are set only through constructors. A status-only instance leaves the items
 * null and the numbers at 0, while the full constructor always sets status Available.
 */
using PearlsPeril.Island;
using Newtonsoft.Json;
using PearlsPeril.Shared;

namespace PearlsPeril.DailyDeals
{
    public class DailyDealData
    {
        public DailyDealStatus Status { get; private set; }
        public DailyDealItemData Product { get; private set; }
        public DailyDealItemData Bonus { get; private set; }
        public DailyDealItemData Mystery { get; private set; }
        public int OfferId { get; private set; }
        public string Price { get; private set; }
        public int Value { get; private set; }

        public DailyDealData(DailyDealStatus status)
        {
            Status = status;
        }

        public DailyDealData(int offerId, string price, DailyDealItemData product,
            DailyDealItemData bonus, DailyDealItemData mystery, int value) : this(DailyDealStatus.Available)
        {
            OfferId = offerId;
            Price = price;
            Product = product;
            Bonus = bonus;
            Mystery = mystery;
            Value = value;
        }

        /// <summary>
        /// Short form for a deal rebuilt from a product and bonus alone: no offer id, an empty
        /// price, no mystery item and value 0.
        /// </summary>
        public DailyDealData(DailyDealItemData product, DailyDealItemData bonus) : this(0, string.Empty, product, bonus, null, 0) { }

        public override string ToString()
        {
            // Serializes the deal to JSON. Item sprites are left out through JsonIgnore.
            return PPAdapters.Json.ToJson(this);
        }
    }

    public class DailyDealItemData
    {
        public string ItemType { get; private set; }
        public string ItemSubtype { get; private set; }
        [JsonIgnore]
        public SpritePair ItemSprite { get; private set; }
        public string Amount { get; private set; }
        public string Name { get; private set; }

        public DailyDealItemData(string itemType, string itemSubtype, SpritePair itemSprite, string name, string amount)
        {
            ItemType = itemType;
            ItemSubtype = itemSubtype;
            ItemSprite = itemSprite;
            Name = name;
            Amount = amount;
        }
    }
}
