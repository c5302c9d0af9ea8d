/*
 * Factory that returns a new CustomBannerManager on every Create call.
 */
namespace PearlsPeril.CustomBanner
{
    public class PPCustomBannerFactory
    {
        public IPPCustomBannerManager Create()
        {
            return new CustomBannerManager();
        }
    }
}
