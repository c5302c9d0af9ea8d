using System;
using System.Collections;
using System.Linq;
using Alsanor.MinMVC;
using GameServer;
using Newtonsoft.Json.Linq;
using PearlsPeril.Bootstrap;
using PearlsPeril.BoosterTokens;
using PearlsPeril.Config;
using PearlsPeril.DailyDeals;
using PearlsPeril.EnergyShop;
using PearlsPeril.GameState;
using PearlsPeril.GameStateServices;
using PearlsPeril.Interstitials;
using PearlsPeril.Shared;
using PearlsPeril.Shop;
using PearlsPeril.Shop.TargettedOffers;
using PearlsPeril.Magic8Ball;
using PearlsPeril.VideoAds;
using PearlsPeril.MobileGifting;
using PearlsPeril.Backend;
using Alsanor.Coroutines;
using PearlsPeril.Localization;
using PearlsPeril.Tracking;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

namespace PearlsPeril.Tests
{
	public class ShopTests
	{
		readonly ITestOutputHelper output;

		public ShopTests(ITestOutputHelper output)
		{
			this.output = output;
		}

		// Runs the game's coroutines for the shop harness.
		public class ShopRunner : MonoBehaviour
		{
		}

		// The game's context as scene 0 builds it, then the boot steps the shop rests on (bootstrapper, config, login
		// on this device, game state), each through the game's own services against the server stand-in.
		sealed class Shop : IDisposable
		{
			public readonly GameRun Run = new GameRun();
			public readonly IContext Context;
			public readonly StartResponseData Start;
			readonly ShopRunner runner;

			public Shop(Action<JObject> player = null, Action<JObject> config = null)
			{
				var bootstrap = new GameObject("Bootstrap");
				bootstrap.SetActive(false);
				GameContext.Create(bootstrap.AddComponent<BootstrapRoot>());
				Context = PPContext.Root;
				runner = new GameObject("ShopRunner").AddComponent<ShopRunner>();
				config?.Invoke(Run.Server.Config);
				Wait(Context.Get<IBootstrapper>().Bootstrap());
				Wait(Context.Get<IConfigService>().Load(Context.Get<IBootstrapModel>().ConfigBackendUrl));
				player?.Invoke(Run.Server.Player);
				var prefs = Context.Get<IPlayerPrefsService>();
				prefs.UpdateAuth(prefs.DeviceAuth, "100001", "token");
				var login = Context.Get<IAuthenticationService>().Login();
				Assert.True(Run.RunUntil(() => login.Completed));
				Start = login.ReturnValue;
				Context.Get<IPPTime>().Init(Start.user.server_time);
				Context.Get<IGameStateService>().Init(Start);
				Context.Get<IConfigService>().ApplyABTests(Start.user.ab_tests.ActiveTests());
				Context.Get<EnergyManager>().Init();
				Context.Get<SessionService>().Init(() => { });
			}

			public void Wait(object routine)
			{
				bool done = false;
				runner.StartCoroutine(Then(routine, () => done = true));
				Assert.True(Run.RunUntil(() => done));
			}

			static IEnumerator Then(object routine, Action after)
			{
				yield return routine;
				after();
			}

			public T Get<T>() => Context.Get<T>();

			public void Frames(int count = 10)
			{
				for (int i = 0; i < count; i++)
					Engine.Step();
			}

			public void Dispose()
			{
				Run.Dispose();
			}
		}

		// BootstrapRoot.InitIAP: the store opens with the server's payment bundles.
		static IIAPController StartStore(Shop shop)
		{
			var iap = shop.Get<IIAPController>();
			bool loaded = false;
			iap.OnProductsLoaded.AddListener(() => loaded = true);
			iap.Init(shop.Get<IConfigService>().Get<ConfiguredProducts>(ConfiguredProducts.ConfigName));
			Assert.True(shop.Run.RunUntil(() => loaded));
			return iap;
		}

		[Fact]
		public void S1StoreStartLoadsTheConfiguredProductsWithPricesAndTheWelcomeOffer()
		{
			using (var shop = new Shop())
			{
				var model = shop.Get<IIAPModel>();
				Assert.True(model.PaymentsDisabled);
				StartStore(shop);
				Assert.False(model.PaymentsDisabled);
				Assert.Equal(3, model.StoreProducts.Length);
				Assert.Equal("$0.01", model.GetConfiguredProduct("com.game.standin.coins_1").storeProduct.priceText);
				Assert.Equal("com.game.standin.bundle1a", model.WelcomeOfferId);
			}
		}

		// Unpaid, the store refuses; paid, the server's receipt check refuses: either way nothing is granted.
		[Theory]
		[InlineData(null, TransactionResult.State.Failed)]
		[InlineData("{\"json\":\"{\\\"orderId\\\":\\\"GPA.1\\\"}\",\"signature\":\"sig\"}", TransactionResult.State.FailedVerification)]
		public void S2RealMoneyPurchaseIsGrantedOnlyOnceTheServerVerifiesIt(string receipt, TransactionResult.State expected)
		{
			using (var shop = new Shop())
			{
				var iap = StartStore(shop);
				var requests = new System.Collections.Concurrent.ConcurrentQueue<string>();
				shop.Run.Server.Logged += requests.Enqueue;
				TransactionResult result = null;
				iap.OnTransaction.AddListener(r => result = r);
				var data = shop.Get<IGameStateService>().GameData;
				int coins = data.coins;
				if (receipt != null)
					UnityEngine.Purchasing.StandInStore.NextPurchaseSucceeds(receipt);
				iap.PurchaseProduct("com.game.standin.coins_1", TrackingSource.FROM_UNKOWN);
				Assert.True(shop.Run.RunUntil(() => result != null));
				Assert.Equal(expected, result.state);
				Assert.Equal(coins, data.coins);
				Assert.False(shop.Get<IIAPModel>().HasResolvedTransactions);
				Assert.Equal(receipt != null, requests.Any(r => r.Contains("android/verify_receipt 200")));
			}
		}
	
		// An owned unlimited-energy token is activated on the server, spent once, and its timer runs.
		[Fact]
		public void S12ActivatingABoosterTokenSpendsItAndStartsIt()
		{
			using (var shop = new Shop(player => player["booster_token_inventory"]["unlimited_energy_5"] = 1))
			{
				var tokens = shop.Get<IBoosterTokenService>();
				bool activated = false;
				tokens.OnUnlimitedEnergyActivatedSignal.AddListener(() => activated = true);
				var token = Resource.BoosterToken(BoosterTokenId.UNLIMITED_ENERGY_5, 1);
				Assert.True(tokens.IsTokenAvailable(token));
				tokens.ActivateToken(token);
				Assert.True(shop.Run.RunUntil(() => activated));
				Assert.True(tokens.HasUnlimitedEnergyRunning);
				Assert.False(tokens.IsTokenAvailable(token));
				Assert.Null(shop.Run.Server.Player["booster_token_inventory"]["unlimited_energy_5"]);
			}
		}

		// A loaded interstitial shows once; the spent ad is not shown again, and a new one is requested.
		[Fact]
		public void S13AShownInterstitialIsSpent()
		{
			using (var shop = new Shop())
			{
				var interstitials = shop.Get<IInterstitialsService>();
				MoPub.StandIn.FillNextRequest();
				interstitials.Init(shop.Start);
				Assert.True(shop.Run.RunUntil(() => interstitials.IsInterstitialLoaded()));
				interstitials.Show();
				shop.Frames();
				interstitials.Show();
				shop.Frames();
				Assert.False(interstitials.IsInterstitialLoaded());
				Assert.Equal(1, shop.Get<IPlayerPrefsService>().Data.interstitials.interstitialsShownCount);
			}
		}

		// The boot asks the prediction host for this player's models by name and stores each; a name it has no model for is stored as unreachable.
		[Fact]
		public void S10Magic8BallPredictionsAreFetchedAndStored()
		{
			using (var shop = new Shop())
			{
				shop.Run.Server.Predictions["spender_segments"] = "whale";
				var retrieve = shop.Get<RetrieveMagic8BallPrediction>();
				shop.Wait(retrieve.Execute<IBuyerSegmentationModel>("spender_segments"));
				shop.Wait(retrieve.Execute<ITargetedOffersService>("energy_conversion"));
				Assert.Equal("whale", shop.Get<IBuyerSegmentationModel>().RawSegmentationData);
				Assert.Equal("none-not-reachable", shop.Get<ITargetedOffersService>().TargetedOfferId);
			}
		}

		// The prompt is due at the configured chapter; "remind me" moves it to the next configured chapter, "no" stops it.
		[Theory]
		[InlineData(true)]
		[InlineData(false)]
		public void S14RatingPromptIsDueAtTheConfiguredChapterUntilPutOff(bool remindMe)
		{
			using (var shop = new Shop(config: c => c["rating_filter"]["standard"]["chapters"] = new JArray(1, 3)))
			{
				var rating = shop.Get<PearlsPeril.RatingFilter.IRatingFilterService>();
				Assert.True(rating.IsPending);
				rating.UpdateRatingFilterInfo(remindMe);
				Assert.False(rating.IsPending);
				Assert.Equal(remindMe ? 1 : 0, shop.Get<IPlayerPrefsService>().Data.ratingFilterInfo.index);
				Assert.Equal(!remindMe, shop.Get<IPlayerPrefsService>().Data.ratingFilterInfo.stopAsking);
			}
		}

		// Once the island's items are loaded, the feature (with its A/B test) asks the prediction host for today's offer;
		// bought earlier today, the deal is sold out. A disabled feature wins and asks nothing.
		[Theory]
		[InlineData(true, DailyDealStatus.SoldOut)]
		[InlineData(false, DailyDealStatus.Disabled)]
		public void S4DailyDealComesFromThePredictionAndSellsOut(bool enabled, DailyDealStatus expected)
		{
			using (var shop = new Shop(player => PPContext.Root.Get<IPlayerPrefsService>().Data.debugInfo.abtests["daily_deals"] = "on", config =>
			{
				config["features"]["standard"] = JArray.Parse("[{\"id\":\"daily_deals\",\"enabled\":" + (enabled ? "true" : "false") + "}]");
				config["daily_deal_offers"]["standard"] = JArray.Parse("[{\"offer_id\":7,\"bundle_id\":\"coins_1\",\"bonus_type\":\"cash\",\"bonus_subtype\":\"cash\",\"bonus_amount\":5}]");
			}))
			{
				shop.Run.Server.Predictions["daily_deals"] = "{\"offer_id\":7}";
				var model = shop.Get<IDailyDealModel>();
				StartStore(shop);
				shop.Get<IDailyDealController>().SetTimeOfPurchase();
				shop.Get<PearlsPeril.Island.IIsoLoaderService>().DispatchFinishedLoadingIso();
				Assert.True(shop.Run.RunUntil(() => model.DailyDeal.Status == expected));
				Assert.Equal(enabled ? 7 : 0, model.OfferId);
				Assert.Equal(enabled, model.IsTicking);
			}
		}

		// A gift link is claimed on the server once: the first claim brings its changes, a repeat or an unknown code is
		// refused with its reason; the stored link is spent either way.
		[Fact]
		public void S16GiftLinkIsRedeemedOnce()
		{
			using (var shop = new Shop())
			{
				shop.Run.Server.Gifts["GIFT1"] = new System.Collections.Generic.Dictionary<string, int> { ["coins"] = 100 };
				var gifting = shop.Get<IMobileGiftingService>();
				GiftRedeemResponse Redeem(string link)
				{
					gifting.ActiveGiftLink = link;
					var redeem = shop.Get<IWooroutineRunner>().StartWooroutine<GiftRedeemResponse>(gifting.RedeemGiftLink());
					shop.Wait(redeem);
					Assert.False(gifting.HasGiftLink());
					return redeem.ReturnValue;
				}
				int coins = (int)shop.Run.Server.Player["coins"];
				var first = Redeem("GIFT1");
				Assert.Equal(GiftRedeemResponse.InvalidationReason.None, first.invalidationReason);
				Assert.Equal(100, first.changes["coins"]);
				Assert.Equal(coins + 100, (int)shop.Run.Server.Player["coins"]);
				Assert.Equal(GiftRedeemResponse.InvalidationReason.AlreadyRedeemed, Redeem("GIFT1").invalidationReason);
				Assert.Equal(GiftRedeemResponse.InvalidationReason.InvalidCode, Redeem("GIFT2").invalidationReason);
			}
		}

		// The seasonal popup is due after the first session while a season with an affordable featured item runs, up to its end.
		[Theory]
		[InlineData(3600, true)]
		[InlineData(-3600, false)]
		public void S18SeasonalPopupIsDueWhileTheSeasonRuns(int endsIn, bool pending)
		{
			int end = (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds() + endsIn;
			using (var shop = new Shop(player => player["session_count"] = 5, config =>
			{
				config["definitions_iso_config"]["standard"] = JObject.Parse("{\"active_season\":\"winter\",\"seasonal_items_end_date\":" + end + "}");
				config["definitions_iso_items"]["standard"] = JArray.Parse("[{\"id\":\"tree\",\"shop_category\":\"featured\",\"badge_lock\":0}]");
			}))
			{
				var trigger = new GameObject("SeasonalPopupTrigger").AddComponent<SeasonalPopupTrigger>();
				shop.Context.Inject(trigger);
				Assert.Equal(pending, trigger.IsPending);
			}
		}
}
}
