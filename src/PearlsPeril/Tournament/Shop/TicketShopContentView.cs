/*
 * Shop list that lays out ticket pack item views from their view models.
 */
using PearlsPeril.Shop;
using UnityEngine;

namespace PearlsPeril.Tournament.Shop
{
    public class TicketShopContentView : AShopContentView<TicketShopItemView, TicketShopItemViewModel> {}
}
