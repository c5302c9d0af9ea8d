/*
 * Defines change delegates, numeric material ids and the resource manager interface. The manager
 * pays prices, adds resources, and exposes currency, prestige and badge totals with change events.
 * It also computes and buys missing materials with cash. Payment and price-check calls take an
 * optional GameObject and TrackingSource along with the price.
 */
namespace PearlsPeril.GameState {
    using System.Collections.Generic;
    using Island;
    using Tracking;
    using UnityEngine;

    /// <summary>
    /// MaterialChangedHandler adds the material id to the new value and delta that
    /// ResourceChangedHandler carries.
    /// </summary>
    public delegate void MaterialChangedHandler(int materialId, int newValue, int delta);
    public delegate void ResourceChangedHandler(int newValue, int delta);

    /// <summary>
    /// The ids have gaps (3, 5, 9, 11, 14 to 19 and 22 to 24 are absent), so they cannot be treated
    /// as a dense range.
    /// </summary>
    public static class MaterialId {
        public const int COMPASS = 1;
        public const int HAMMER = 2;
        public const int WOOD = 4;
        public const int PAINT = 6;
        public const int BRICK = 7;
        public const int GRANITE = 8;
        public const int COPPER_PIPE = 10;
        public const int TERRACOTTA = 12;
        public const int GLASS = 13;
        public const int PEARL = 20;
        public const int GOLD = 21;
        public const int TICKET = 25;
    }

    public interface IResourceManager {
        bool Pay( Price price, GameObject activeShopRoot, TrackingSource paymentDetailsTrackingSource,
            IsoItemConfig isoItemConfig = null );
        /// <summary>
        /// params lets a caller pass any number of Resource values, or none.
        /// </summary>
        void AddResources(params Resource[] resources);

        int Tickets { get; }
        int Badges { get; }
        int Cash { get; }
        int Coins { get; }
        int MaxPrestige { get; }
        /// <summary>
        /// Prestige is the only total here with a setter; Tickets, Badges, Cash, Coins and
        /// MaxPrestige are read-only.
        /// </summary>
        int Prestige { get; set; }

        event ResourceChangedHandler CoinsChanged;
        event ResourceChangedHandler CashChanged;
        event ResourceChangedHandler TicketsChanged;
        event ResourceChangedHandler PrestigeChanged;
        event ResourceChangedHandler BadgesChanged;
        event MaterialChangedHandler MaterialsChanged;

        int GetNumAvailableResources(Resource resource);
        int GetBoosterTokenAmount(int boosterTokenId);
        int GetMaxForMaterial(Config.MaterialsConfigEntry config);
        bool HasAllResourcesToUpgrade(IsoItem isoItem);
        bool IsMaxedOutWithMaterial(int id);

        IList<InventoryItem> GetAllAvailableMaterials();

        bool CheckPrice(Price getUpgradePrice);
        /// <summary>
        /// alreadyPaid defaults to false and callBackend to true when omitted.
        /// </summary>
        bool BuyMissingMaterial(Resource resource, GameObject activeShopRoot, TrackingSource paymentDetailsTrackingSource, bool alreadyPaid = false, bool callBackend = true);
        int CalcCashToBuyMissingMaterial(Resource priceResource);

        /// <summary>
        /// The plural form takes a discount, which the single-resource CalcCashToBuyMissingMaterial
        /// does not.
        /// </summary>
        int CalcCashToBuyMissingMaterials(Resource[] priceResources, int discount);
        bool BuyMissingMaterials( Resource[] priceResources, GameObject gameObject, TrackingSource fromUpgrade,
            int discount, bool b );
        /// <summary>
        /// Only price is required; the object to hide, the tracking source and the item config
        /// default to null.
        /// </summary>
        bool CheckPriceAndShowPopupIfNecessary(Price price, GameObject gameObjectToHide = null, TrackingSource paymentDetailsTrackingSource = null,
                                               IsoItemConfig isoItemConfig = null);
    }
}
