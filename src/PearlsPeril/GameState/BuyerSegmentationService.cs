/*
 * Sorts the player into one of four spending tiers, using spend and buyer flags from the shared
 * game state and minimum-spend thresholds from config. The property and the tag method run the
 * same checks in the same order, VIP, big spender, buyer, and return the first match, falling back
 * to non-spender. The config is fetched on first use and then cached.
 */
using PearlsPeril.Config;
using PearlsPeril.GameStateServices;
using Alsanor.MinMVC;

namespace PearlsPeril.GameState
{
  public class BuyerSegmentationService : IBuyerSegmentationService
  {
    [Inject]
    public IConfigService configService;
    [Inject]
    public IGameStateService gameDataService;

    const string VIP = "vip";
    const string BIG_SPENDER = "big_spender";
    const string BUYER = "buyer";
    const string NON_SPENDER = "non_spender";

    BuyerSegmentationConfig config;

    public BuyerSegmentationConfig Config
    {
      get
      {
        // The first read fetches the config and stores it, and later reads reuse that stored
        // instance.
        return config ?? (config = configService.Get<BuyerSegmentationConfig>());
      }
    }

    public BuyerSegment BuyerSegment
    {
      get
      {
        // Order matters because the VIP and big-spender checks compare the same total; a total
        // that meets both thresholds is reported as VIP, since that check runs first.
        if(IsVip()) {
          return BuyerSegment.VIP;
        }

        if (IsBigSpender()) {
          return BuyerSegment.BigSpender;
        }

        if (IsBuyer()) {
          return BuyerSegment.Buyer;
        }

        return BuyerSegment.NonSpender;
      }
    }
    public string GetBuyerSegmentTag()
    {
      if (IsVip()) {
        return VIP;
      }
      if (IsBigSpender()) {
        return BIG_SPENDER;
      }
      if (IsBuyer()) {
        return BUYER;
      }

      return NON_SPENDER;
    }

    public bool IsBuyer()
    {
      return gameDataService.GameData.IsBuyer;
    }

    public bool IsBigSpender()
    {
      // Inclusive bound: a total equal to min_money_spent already counts.
      return gameDataService.GameData.money_spent_total >= Config.big_spender.min_money_spent;
    }

    public bool IsVip()
    {
      return gameDataService.GameData.money_spent_total >= Config.vip.min_money_spent;
    }
  }
}
