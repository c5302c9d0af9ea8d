/*
 * View model for one ticket pack; its Id is the pack's config id.
 */
using PearlsPeril.Config;
using PearlsPeril.Shop;
using UnityEngine;

namespace PearlsPeril.Tournament.Shop
{
    public class TicketShopItemViewModel : AShopItemViewModel
    {
        public PackConfigEntry config;
        public override string Id => config.id;
    }
}
