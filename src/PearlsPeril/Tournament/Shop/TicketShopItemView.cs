/*
 * Ticket pack item view; all of its behaviour comes from AShopItemView.
 */
using PearlsPeril.Shop;
using UnityEngine;
using UnityEngine.UI;

namespace PearlsPeril.Tournament.Shop
{
    public class TicketShopItemView : AShopItemView<TicketShopItemViewModel>
    {
        
    }
}
