/*
 * Lists daily deal states with fixed values, None at 0 through Disabled at 4.
 */
namespace PearlsPeril.DailyDeals {

    public enum DailyDealStatus {
        None = 0,
        Available = 1,
        NotAvailable = 2,
        SoldOut = 3,
        Disabled = 4
    }
}
