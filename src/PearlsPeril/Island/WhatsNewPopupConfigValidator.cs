/*
 * Decides whether a "what's new" config entry may be shown now. IsEnabled requires a non-empty
 * entry key and the enabled flag. It then runs the filters in turn and stops at the first one that
 * fails. The filters cover platform, build version, date window, show count and interval, chapter
 * range, feature flags and A/B tests, and each reads its own injected service. A filter that is
 * absent passes.
 */
using System;
using System.Linq;
using PearlsPeril.Config;
using PearlsPeril.Environment;
using PearlsPeril.GameState;
using PearlsPeril.GameStateServices;
using PearlsPeril.Localization;
using PearlsPeril.Logging;
using PearlsPeril.Shared;
using PearlsPeril.Tracking;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Alsanor.Coroutines;
using Alsanor.MinMVC;

namespace PearlsPeril.Island
{
	public class WhatsNewPopupConfigValidator
	{
		private const string NEGATION_FLAG = "!";

		[Inject]
		public IEnvironment environment;

		[Inject]
		public IPlayerPrefsService playerPrefsService;

		[Inject]
		public ISceneService sceneService;

		[Inject]
		public IPPTime ppTime;

		[Inject]
		public IFeaturesService featuresService;

		[Inject]
		public IGameStateService gameStateService;

		/// <summary>
		/// Not injected. When it is unset, HasValidVersion fills it from BuildVersion.Instance on
		/// first use.
		/// </summary>
		public BuildVersion buildVersion;

		#region Properties

		private ABTestsState AbTestsState
		{
			get { return gameStateService.GameData.ab_tests; }
		}

		#endregion

		#region Logic

		public virtual bool IsEnabled(WhatsNewPopupConfigEntry config)
		{
			if (string.IsNullOrEmpty(config.entryKey))
			{
				return false;
			}

			return config.enabled
				&& HasValidPlatform(config)
				&& HasValidVersion(config)
				&& HasValidDate(config)
				&& HasValidShowTimeAndInterval(config)
				&& HasValidChapter(config)
				&& HasValidFeatures(config)
				&& HasValidAbTests(config);
		}

		private bool HasValidAbTests(WhatsNewPopupConfigEntry config)
		{
			if (config.abTestFilter == null)
			{
				return true;
			}

			// Every listed test must hold, and a leading "!" inverts an entry. ["a", "!b"] passes
			// only when test a is present and test b is absent. An empty list passes.
			return config.abTestFilter.All(
				x => x.StartsWith(NEGATION_FLAG) ? !AbTestsState.HasTest(x.Substring(1)) : AbTestsState.HasTest(x)
			);
		}

		private bool HasValidFeatures(WhatsNewPopupConfigEntry config)
		{
			if (config.featureFilter == null)
			{
				return true;
			}

			return config.featureFilter.All(x => {
				FeatureType featureType;

				if (x.StartsWith(NEGATION_FLAG))
				{
					featureType = FeatureType.GetFeatureTypeById(x.Substring(1));
					return !featuresService.IsFeatureEnabled(featureType);
				}

				featureType = FeatureType.GetFeatureTypeById(x);
				return featuresService.IsFeatureEnabled(featureType);
			});
		}

		private bool HasValidChapter(WhatsNewPopupConfigEntry config)
		{
			int currentChapterNumber = sceneService.LastUnlockedChapterNumber;
			// A bound of zero means no bound. With min 3 and max 5, chapters 3 to 5 pass, while
			// chapters 2 and 6 fail.
			bool isBeforeMinChapter = config.minChapter > 0 && currentChapterNumber < config.minChapter;
			bool isAfterMaxChapter = config.maxChapter > 0 && currentChapterNumber > config.maxChapter;

			return !(isBeforeMinChapter || isAfterMaxChapter);
		}

		private bool HasValidShowTimeAndInterval(WhatsNewPopupConfigEntry config)
		{
			var lastShownEvents = playerPrefsService.Data.whatsNewPopupInfo.lastShownData;

			// An entry that has never been shown passes, whatever its count and interval.
			if (!lastShownEvents.ContainsKey(config.entryKey))
			{
				return true;
			}

			var lastShownEvent = lastShownEvents[config.entryKey];

			// A maxShownCount of 0 means there is no limit.
			bool validCount = lastShownEvent.timesShown < config.maxShownCount || config.maxShownCount == 0;

			int utcNowTimestamp = ppTime.UtcNow.ToUnixTimeStamp();
			// With 24 hours between shows, an entry last shown at 10:00 passes again from 10:00
			// the next day.
			int nextValidTimestamp = lastShownEvent.lastShownAt
				.AddHours(config.timeBetweenShownInHours)
				.ToUnixTimeStamp();

			bool validInterval = nextValidTimestamp <= utcNowTimestamp;

			return validCount && validInterval;
		}

		private bool HasValidPlatform(WhatsNewPopupConfigEntry config)
		{
			if (config.platforms == null)
			{
				return true;
			}

			bool enabled = false;

			// The first platform key that the environment matches decides the result through its
			// enabled flag. If no key matches, the entry is rejected.
			foreach (var platform in config.platforms.Keys)
			{
				if (environment.IsPlatform(platform))
				{
					enabled = config.platforms[platform].enabled;
					break;
				}
			}

			return enabled;
		}

		private bool HasValidVersion(WhatsNewPopupConfigEntry config)
		{
			if (buildVersion == null)
			{
				buildVersion = BuildVersion.Instance;
			}

			// A null or empty list passes. Otherwise, the build only has to meet one of the listed
			// minimum versions.
			return config.versions == null || config.versions.Count == 0 || config.versions.Any(version => buildVersion.MatchMinVersion(version));
		}

		private bool HasValidDate(WhatsNewPopupConfigEntry config)
		{
			var defaultDateTime = default(DateTime);

			// When both dates are unset, there is no window. An unset end date leaves the window
			// open at the end. The start is inclusive and the end is exclusive.
			if (config.startDate == defaultDateTime && config.endDate == defaultDateTime)
			{
				return true;
			}

			int utcNowTimestamp = ppTime.UtcNow.ToUnixTimeStamp();

			bool dateIsAfterStart = utcNowTimestamp >= config.startDate.ToUnixTimeStamp();
			bool dateIsBeforeEnd = (config.endDate == defaultDateTime) || (utcNowTimestamp < config.endDate.ToUnixTimeStamp());

			return dateIsAfterStart && dateIsBeforeEnd;
		}

		#endregion
	}
}
