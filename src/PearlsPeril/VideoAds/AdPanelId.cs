/*
 * Ad panel identifiers; None is value zero, so unset fields default to it.
 */
namespace PearlsPeril.VideoAds {
    public enum AdPanelId {
        None,
        Watch,
        WatchNext,
        DailyCapReached,
        HandleError
    }
}
