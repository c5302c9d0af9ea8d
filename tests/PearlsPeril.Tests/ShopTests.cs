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
}
}
