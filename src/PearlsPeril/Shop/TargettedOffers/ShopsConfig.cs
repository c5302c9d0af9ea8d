/*
 * Configuration shapes for energy shop offers: a standard list and keyed lists of product cards.
 * Each card lazily maps its product string to a card type.
 */
namespace PearlsPeril.Shop.TargettedOffers
{
  using System.Collections.Generic;
  using PearlsPeril.EnergyShop;

  public class ShopsConfig
  {
    public ShopConfigEntry energy = null;
  }

  public class ShopConfigEntry
  {
    public ProductCardConfig[] standard_offer = null;
    public Dictionary<string, ProductCardConfig[]> offers = null;
  }

  public class ProductCardConfig
  {
    public const int UNDEFINED = -1;
    public string product;
    public bool targetedOffer = false;
    public int id = -1;

    private EnergyProductCardType productCardType;

    public EnergyProductCardType ProductCardType
    {
      get
      {
        var type = typeof(EnergyProductCardType);
        // Parses only while the cached type equals undefined and the product string names a
        // defined enum value; otherwise undefined is returned and re-checked on the next read.
        if (productCardType == EnergyProductCardType.undefined && System.Enum.IsDefined(type, product))
        {
          productCardType = (EnergyProductCardType)System.Enum.Parse(type, product);
        }
        return productCardType;
      }
    }
  }
}
