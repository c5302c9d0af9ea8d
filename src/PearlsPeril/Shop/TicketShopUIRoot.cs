/*
 * Shop panel subclass whose only member is a constructor calling AShopPanel's.
 */
using UnityEngine;
using PearlsPeril.Island;

namespace PearlsPeril.Shop
{
    public class TicketShopUIRoot : AShopPanel
    {
        public TicketShopUIRoot() : base()
        {
        }
    }
}
