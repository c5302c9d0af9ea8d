/*
 * Decides whether booster token resources can be used, activates them through the backend
 * (optionally after a video ad popup), and keeps one countdown timer for the active token's
 * expiry. The active token state lives in the game data's active_tokens, whose entries pair a
 * token key with an expiration epoch; only the first entry is ever read. Activation flows from
 * ActivateToken, through an ad popup or directly, into ActivateTokenRoutine, which stores the
 * backend's active_tokens, pays one token, restarts the timer and dispatches the signals. The
 * timer is started lazily from that first entry whenever it is read or listened to while not
 * running.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PearlsPeril.Backend;
using PearlsPeril.Config;
using PearlsPeril.GameState;
using PearlsPeril.GameStateServices;
using PearlsPeril.Shared;
using UnityEngine;
using Alsanor.Coroutines;
using Alsanor.Core.Utilities;
using Alsanor.MinMVC;
using Alsanor.Signals;
using Alsanor.UnityFramework;

namespace PearlsPeril.BoosterTokens
{
	public class BoosterTokenService : IBoosterTokenService
    {
		[Inject]
		public IConfigService configService;
		
		[Inject]
		public IResourceManager resourceManager;
		
		[Inject]
		public IGeneralBackendService backendService;

		[Inject]
		public ISceneManager sceneManager;

		[Inject]
		public IPPTime ppTime;

		[Inject]
		public IGameStateService gameStateService;
		
		[Inject]
		public IBoosterTokenVideoAdsService boosterVideoAdsService;

		[Inject]
		public IFeaturesService featuresService;

		[Inject]
		public INotificationService notificationService;

		[Inject]
		public IWooroutineRunner wooroutineRunner;

		[Inject]
		public TrackingService trackingService;

		public const int BOOSTER_TOKEN_MULTIPLIER = 2;

		public PPSignal OnBoosterTokenActivatedSignal => onBoosterTokenActivatedSignal;
		public PPSignal OnUnlimitedEnergyActivatedSignal => onUnlimitedEnergyActivated;

		public BoosterTokenConfig Config => config ?? (config = configService.Get<BoosterTokenConfig>());
		/// <summary>
		/// The feature needs both the BOOSTER_TOKENS feature flag and membership in the
		/// "extra_rewards" AB test.
		/// </summary>
		public bool IsFeatureActive
		{
			get
			{
				var isActive = featuresService.IsFeatureEnabled(FeatureType.BOOSTER_TOKENS);
				var hasAbTest = gameStateService.GameData.ab_tests.HasTest("extra_rewards");
                return isActive && hasAbTest;
			}
		}
		public bool HasActiveToken => ActiveTokenType != null;

		public bool HasNonUnlimitedEnergyBoosterRunning => HasActiveToken && ActiveTokenType != BoosterTokenType.UNLIMITED_ENERGY;
		public bool HasUnlimitedEnergyRunning => HasActiveToken && IsTokenOfTypeActive(BoosterTokenType.UNLIMITED_ENERGY);
		
		public BoosterTokenType ActiveTokenType
		{
			get
			{
				// Returns null when there is no data or when the first entry has expired. For
				// example, with an expiration of 1000 and a current epoch of 1000, the token
				// counts as expired.
				if (ActiveTokenData.IsNullOrEmptyCollection())
				{
					return null;
				}
				var activeToken = ActiveTokenData.First();
				var tokenType = BoosterTokenType.TypeForString(activeToken.Key);
				var expirationTimestamp = activeToken.Value;
				var didTokenExpire = expirationTimestamp <= ppTime.UtcNowEpoch;
				return didTokenExpire ? null : tokenType;
			}
		}

		public TimeSpan TokenTimeLeft => BoosterTokenTimer.TimeLeft;
		public DateTime TokenTimerFinishedAt => BoosterTokenTimer.FinishedAt;

		/// <summary>
		/// With no active token, the stored timer is returned as it is, possibly stopped. Otherwise
		/// a stopped timer is restarted from the game data so that TimeLeft and FinishedAt follow
		/// the active token.
		/// </summary>
		private IUnityTimer BoosterTokenTimer
		{
			get
			{
				if (!HasActiveToken)
				{
					return boosterTokenTimer;
				}

				return boosterTokenTimer.IsRunning ? boosterTokenTimer : InitTimer();
			}
		}
		
		private readonly PPSignal onBoosterTokenActivatedSignal = new PPSignal();
		private readonly PPSignal onUnlimitedEnergyActivated = new PPSignal();
		
		private BoosterTokenConfig config;

		/// <summary>
		/// This one instance is started and cancelled again rather than replaced, so every caller
		/// shares the same timer.
		/// </summary>
		private IUnityTimer boosterTokenTimer = new UnityTimer(null, 1);

		public bool IsTokenAvailable(Resource resource)
		{
			// The player must own at least one token before anything else is checked.
			if (GetTokenAmount(resource) <= 0)
			{
				return false;
			}

			//There are two possible reasons to enable this resource:
			//No active token in the game
			//An active token, but of the type that we are checking
			if (ActiveTokenData.IsNullOrEmptyCollection())
			{
				return true;
			}
			
			var activeToken = ActiveTokenData.First();
			var tokenType = BoosterTokenType.TypeForString(activeToken.Key);
			var expirationTimestamp = activeToken.Value;
			
			// The token is usable when the active entry has no recognized type, when it has the
			// same type as this resource (so more tokens of the running type stay usable), or when
			// it has expired.
			var hasNoActiveToken = tokenType==null;
			var didTokenExpire = expirationTimestamp <= ppTime.UtcNowEpoch;
			var isTokenOfSameTypeActive = tokenType == GetBoosterTokenTypeFromResource(resource);
            return hasNoActiveToken || isTokenOfSameTypeActive || didTokenExpire;
		}

		public BoosterTokenType GetBoosterTokenTypeFromResource(Resource resource)
		{
			// Non-booster resources map to null.
			return resource.Type != ResourceType.BoosterToken 
				? null 
				: BoosterTokenId.IdToType(resource.Id);
		}

		public int GetTokenAmount(Resource resource)
		{
			return resourceManager.GetNumAvailableResources(resource);
		}

		public bool IsTokenOfTypeActive(BoosterTokenType tokenType)
		{
			return ActiveTokenType == tokenType;
		}

		public BoosterTokenConfigEntry GetBoosterTokenConfigEntry(string tokenId)
		{
			return Config[tokenId];
		}

		public void ActivateToken(Resource resource)
		{
			// Unlimited energy tokens never show the ad popup. The popup's complete and cancel
			// handlers both activate the token and differ only in didWatchAd. If loading the popup
			// returns no root, nothing is activated.
			if (ShouldShowAd(resource))
			{
				boosterVideoAdsService.UpdateVideoAdsData();
				sceneManager.LoadSceneAndAwaitInitialization<BoosterTokenVideoAdsPopupRoot>().OnComplete+=
					boosterTokenVideoAdsRoutine =>
					{
						if (boosterTokenVideoAdsRoutine.ReturnValue)
						{
							boosterTokenVideoAdsRoutine.ReturnValue.Init(resource);
							boosterTokenVideoAdsRoutine.ReturnValue.OnVideoAdWatchComplete.AddListenerOnce(HandleVideoAdWatchComplete);
							boosterTokenVideoAdsRoutine.ReturnValue.OnVideoAdWatchCancel.AddListenerOnce(HandleVideoAdWatchCancel);
						}
					};
			}
			else
			{
				StartActivateTokenRoutine(resource, didWatchAd: false);
			}
		}

		public IEnumerable<IDisposable> AddTimerListeners(Action<TimeSpan> tickHandler, Action finishedHandler)
        {
	        // The timer is started first so the new listeners receive ticks. The caller disposes
	        // the returned handles to detach them.
	        if (!boosterTokenTimer.IsRunning)
            {
                InitTimer();	
            }
			var disposables = new List<IDisposable>
			{
				boosterTokenTimer.OnTick.AddDisposableListener(tickHandler),
				boosterTokenTimer.OnFinished.AddDisposableListener(finishedHandler)
			};
			return disposables;
        }

		public void ForceTokenTimerUpdate()
		{
			boosterTokenTimer.ForceUpdate();
		}

		private bool ShouldShowAd(Resource resource)
		{
			return boosterVideoAdsService.CanOfferVideoAds && !BoosterTokenId.IsUnlimitedEnergy(resource);
		}

		private void HandleVideoAdWatchCancel(Resource resource)
		{
			StartActivateTokenRoutine(resource, didWatchAd: false);
		}

		private void HandleVideoAdWatchComplete(Resource resource)
		{
			StartActivateTokenRoutine(resource, didWatchAd: true);
		}

		private void StartActivateTokenRoutine(Resource resource, bool didWatchAd)
		{
			wooroutineRunner.StartCoroutine(ActivateTokenRoutine(resource, didWatchAd));
		}
		private IEnumerator ActivateTokenRoutine(Resource resource, bool didWatchAd)
		{
			var responseRoutine = backendService.ActivateBoosterToken(resource.Name, didWatchAd);
			yield return responseRoutine;
			// A failed response leaves the game data, the inventory and the timer unchanged.
			if (responseRoutine.ReturnValue.success)
			{
				// The game data must be updated before RestartRunningTimer, because InitTimer
				// reads active_tokens to compute the new duration.
				gameStateService.GameData.active_tokens = responseRoutine.ReturnValue.active_tokens;
				resourceManager.Pay(new Price(new[]
				{
					Resource.BoosterToken(resource.Id, 1)
				}), null, Tracking.TrackingSource.FROM_UNKOWN);
				// Only a running timer is restarted here. A stopped timer starts later, through
				// BoosterTokenTimer or AddTimerListeners.
				RestartRunningTimer();
				if (BoosterTokenId.IsUnlimitedEnergy(resource))
				{
					onUnlimitedEnergyActivated.Dispatch();
					// The notification reads TokenTimerFinishedAt, which goes through
					// BoosterTokenTimer, so it reflects the newly stored expiration.
					NotifyUnlimitedEnergyExpirationTime(resource);
				}
				onBoosterTokenActivatedSignal.Dispatch();
				var tokenConfig = Config[resource.Name];
				trackingService.TrackTokenActivation(tokenConfig.Type, tokenConfig.duration);
            }
		}

		private void NotifyUnlimitedEnergyExpirationTime(Resource resource)
		{
			if (resource.Id == 1)
			{
				notificationService.AddUnlimitedEnergyExpiresNotification(TokenTimerFinishedAt);
			}
		}

		private IUnityTimer InitTimer()
		{
			var activeToken = gameStateService.GameData.active_tokens.FirstOrDefault();
			// Time left is the expiration epoch minus now. For example, an expiration of 5000 and
			// a current time of 4400 start a 600-unit countdown.
			var tokenTimeLeft = activeToken.Value-ppTime.UtcNowEpoch;
			boosterTokenTimer.Start(tokenTimeLeft, ppTime.GetUtcNow);
			return boosterTokenTimer;
		}

		private void RestartRunningTimer()
		{
			// The timer is cancelled before InitTimer starts it again with the new duration.
			if (boosterTokenTimer != null && boosterTokenTimer.IsRunning)
			{
				boosterTokenTimer.Cancel(false);
				InitTimer();
			}
		}

		private BoosterTokenData ActiveTokenData => gameStateService.GameData.active_tokens;
	}
}
