/*
 * Builds energy shop cards from shop configuration and targeted offers. Each GetCards call reads
 * ShopsConfig and EnergyProductConfig afresh, wraps them with the session, energy and game state
 * services in an EnergyShopProductCardProvider, and lets EnergyShopCardsBuilder turn that provider
 * into card models, with this instance supplying sprites.
 */
using PearlsPeril.Config;
using PearlsPeril.GameState;
using PearlsPeril.Localization;
using PearlsPeril.Magic8Ball;
using PearlsPeril.Shared;
using PearlsPeril.Shop.TargettedOffers;
using Alsanor.MinMVC;
using PearlsPeril.GameStateServices;
using Alsanor.UnityFramework;

namespace PearlsPeril.EnergyShop
{
    public class EnergyShopTargetedOffersRenderStrategy : AEnergyShopContentRenderStrategy
	{
		// Services
		[Inject]
		public SessionService sessionService;

		[Inject]
		public EnergyManager energyManager;

		[Inject]
		public ILocalizationService localizationService;

		[Inject]
		public IConfigService configService;

		[Inject]
		public IGameStateService gameStateService;

		[Inject]
		public ITargetedOffersService targetedOffersService;
		

		public override IEnergyCardModel[] GetCards()
		{
			var shopConfig = configService.Get<ShopsConfig>();
			var energyAvailability = configService.Get<EnergyProductConfig>();

			// A new provider is created on every call, so no card state carries over between
			// calls.
			var energyShopProductCardProvider = new EnergyShopProductCardProvider(shopConfig, targetedOffersService,
				sessionService, energyManager, gameStateService);

			var cardsBuilder = new EnergyShopCardsBuilder(energyAvailability, localizationService, this);
			return cardsBuilder.BuildWith(energyShopProductCardProvider);
		}
    }
}
