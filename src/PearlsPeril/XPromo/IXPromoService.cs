namespace PearlsPeril.XPromo
{
    /// <summary>
    /// None is 0, so a default or missing value means no promo.
    /// </summary>
    public enum XPromoId
    {
        None=0,
        /// <summary>
        /// Stored by number, so append new ids at the end.
        /// </summary>
        JunesJourney
    }
    
    public interface IXPromoService
    {
        //Return the data for a requested XPromoId
        XPromoData GetData(XPromoId id);

        //Called when a xpromo popup opens.
        void OnPopupOpened(XPromoId id);

        //Track events in SS
        void Track(string key, XPromoId id);
    }
}
