using PearlsPeril.Shop;
using PearlsPeril.Shop.Message;
using UnityEngine;

namespace PearlsPeril.Tournament.Shop
{
    /// <summary>
    /// Shop list bound to ticket pack items.
    /// </summary>
    public class TicketShopContentView : AShopContentView<TicketShopItemView, TicketShopItemViewModel> {}
}
