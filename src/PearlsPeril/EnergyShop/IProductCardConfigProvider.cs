/*
 * Declares a provider that returns the product card configs as an array.
 */
namespace PearlsPeril.EnergyShop
{
    using Config;
    using Shop.TargettedOffers;

    public interface IProductCardConfigProvider
    {
        ProductCardConfig[] Cards();
    }
}
