namespace PearlsPeril.EnergyShop
{
    /// <summary>
    /// Members have no explicit values, so they count from undefined at 0 to ellarix at 8.
    /// Inserting a member changes every later value.
    /// </summary>
    public enum EnergyProductCardType
    {
        undefined,
        regular,
        unlimited,
        wait_for_recharge,
        two_for_one,
        video,
        unlimited_token,
        free,
        ellarix
    }
}
