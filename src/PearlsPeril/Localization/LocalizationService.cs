/*
 * Load downloads the bundle, picks the JSON for the determined language, loads that language's
 * fonts and then calls Init. Init swaps in the text table and rebuilds the time unit
 * abbreviations. GetText and the typed helpers build keys from ids and enum names, apply
 * parameters and turn icon tags into TextMeshPro sprite tags. A language change reloads by force
 * before raising the static LanguageChanged event.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Alsanor.Coroutines;
using Alsanor.Downloads;
using Alsanor.MinMVC;
using PearlsPeril.BoosterTokens;
using PearlsPeril.GameState;
using PearlsPeril.Shared;
using UnityEngine;

namespace PearlsPeril.Localization
{
	/// <summary>
	/// Texts of the player's language from the localization bundle (one JSON of key → text per
	/// language), with "{name}" placeholders and "[[name_icon]]" icons.
	/// </summary>
	public class LocalizationService : ILocalizationService
	{
		private const string LOCALIZATION_BUNDLE = "locale/general.localization";

		/// <summary>
		/// Raised only after a forced reload started by ChangeLanguage has finished.
		/// </summary>
		public static event Action LanguageChanged;
		/// <summary>
		/// Maps each supported language to its ToIsoCode result; it is built once when the class is
		/// first used.
		/// </summary>
		public static readonly Dictionary<AlsanorSystemLanguage, string> crowdinCodeForLanguage = SupportedLanguages.Languages.ToDictionary(language => language, language => language.ToIsoCode());

		[Inject]
		public PPDownloadService ppDownloadService;
		[Inject]
		public IWooroutineRunner wooroutineRunner;
		[Inject]
		public IPlayerPrefsService playerPrefsService;
		[Inject]
		public IBootstrapModel bootstrapModel;
		[Inject]
		public FontService fontService;

		/// <summary>
		/// Replaced as a whole by Init and never null afterwards, since Init substitutes an empty
		/// table for null.
		/// </summary>
		private Dictionary<string, string> texts = new Dictionary<string, string>();

		public bool IsInitialized { get; private set; }

		public AlsanorSystemLanguage Language { get; private set; } = AlsanorSystemLanguage.English;

		/// <summary>
		/// Init fills this dictionary and the next one for every TimeSpanField with the same
		/// abbreviation, the second wrapped in a one-element array.
		/// </summary>
		public Dictionary<TimeSpanField, string> LocalizedTimeUnitsDictionary { get; private set; } = new Dictionary<TimeSpanField, string>();

		public Dictionary<TimeSpanField, string[]> TimeAbbreviationFormatColoun { get; private set; } = new Dictionary<TimeSpanField, string[]>();

		/// <summary>
		/// The language the player picked in the settings, else the device language when the game
		/// supports it, else English.
		/// </summary>
		public static AlsanorSystemLanguage GetUserLanguage(IBootstrapModel bootstrapModel, IPlayerPrefsService playerPrefsService)
		{
			// The stored setting is an int cast to the enum, so a value outside the supported list
			// falls through to the device language.
			var selected = (AlsanorSystemLanguage)playerPrefsService.Data.settings.userSelectedLanguage;
			if (SupportedLanguages.Languages.Contains(selected))
			{
				return selected;
			}
			var system = bootstrapModel.SystemLanguage;
			return SupportedLanguages.Languages.Contains(system) ? system : AlsanorSystemLanguage.English;
		}

		public AlsanorSystemLanguage DetermineLanguage()
		{
			return GetUserLanguage(bootstrapModel, playerPrefsService);
		}

		/// <summary>
		/// Runs on the wooroutine runner and returns the Coroutine so callers can yield until the
		/// texts are ready.
		/// </summary>
		public Coroutine Load(bool forceLoad = false)
		{
			return wooroutineRunner.StartCoroutine(LoadRoutine(forceLoad));
		}

		private IEnumerator LoadRoutine(bool forceLoad)
		{
			// Later calls return at once unless forced; ChangeLanguage forces a reload to pick up
			// the new language.
			if (IsInitialized && !forceLoad)
			{
				yield break;
			}
			var language = DetermineLanguage();
			var request = ppDownloadService.LoadAssets(LOCALIZATION_BUNDLE.YieldOnItem(), true, false, AssetVersionMode.UseServerVersionPrimarily);
			yield return request;
			// Takes the asset whose name contains the two-letter code plus ".json", so a language
			// coded "fr" reads the entry containing "fr.json". If none matches, the table is left
			// empty and every GetText call returns its key.
			var textAsset = request.GetAssetBundle(LOCALIZATION_BUNDLE).LoadWithContainsPattern<TextAsset>(language.ToTwoLetterIsoCode() + ".json");
			var dict = textAsset == null ? null : PPAdapters.Json.ToObject<Dictionary<string, string>>(textAsset.text);
			// The bundle is unloaded after parsing, since the parsed dictionary is all that is
			// kept.
			request.Unload(true);
			// Fonts are loaded before Language is set, so Language changes only once the fonts for
			// it are ready.
			yield return fontService.LoadFontsForLanguage(language);
			Language = language;
			// Passes false because the language was already determined above.
			Init(dict, false);
		}

		public void Init(Dictionary<string, string> localizationDict, bool shouldDetermineLanguage = true)
		{
			texts = localizationDict ?? new Dictionary<string, string>();
			if (shouldDetermineLanguage)
			{
				Language = DetermineLanguage();
			}
			foreach (TimeSpanField field in Enum.GetValues(typeof(TimeSpanField)))
			{
				// The key is built from the lowercased field name; a field named Minutes reads
				// "time.minutes.abbr".
				var unit = GetText("time." + field.ToString().ToLower() + ".abbr");
				LocalizedTimeUnitsDictionary[field] = unit;
				TimeAbbreviationFormatColoun[field] = new[] { unit };
			}
			// Set last, so IsInitialized is true only once the table and the units are in place.
			IsInitialized = true;
		}

		/// <summary>
		/// Stores the choice, loads the texts of the new language and tells every text on screen.
		/// </summary>
		public void ChangeLanguage(AlsanorSystemLanguage language)
		{
			// The choice is saved first, so DetermineLanguage inside the reload reads the new
			// language.
			playerPrefsService.Save(data => data.settings.userSelectedLanguage = (int)language);
			wooroutineRunner.StartCoroutine(ChangeLanguageRoutine());
		}

		private IEnumerator ChangeLanguageRoutine()
		{
			yield return Load(true);
			if (LanguageChanged != null)
			{
				LanguageChanged();
			}
		}

		public List<string> GetKeys()
		{
			// Returns a copy, so callers can change the list without touching the table.
			return texts.Keys.ToList();
		}

		public List<string> FindTextsForKeyPattern(string keyRegexPattern)
		{
			// A new Regex is built on each call, and an invalid pattern throws ArgumentException.
			// IsMatch finds the pattern anywhere in a key unless the pattern is anchored.
			var regex = new Regex(keyRegexPattern);
			return texts.Where(pair => regex.IsMatch(pair.Key)).Select(pair => pair.Value).ToList();
		}

		/// <summary>
		/// A missing key gives the key itself, so the gap shows on screen.
		/// </summary>
		public string GetText(string key, params LocaParam[] arr)
		{
			string text;
			if (!texts.TryGetValue(key, out text))
			{
				text = key;
			}
			// Parameters are applied in order, before the icon tags are replaced.
			foreach (var param in arr)
			{
				text = param.Apply(text);
			}
			return FormatText(text);
		}

		public string FormatText(string text)
		{
			foreach (IconName icon in Enum.GetValues(typeof(IconName)))
			{
				// The match is case-sensitive on the enum name: an icon named Coins turns
				// "[[Coins_icon]]" into <sprite name="Coins">.
				text = text.Replace("[[" + icon + "_icon]]", "<sprite name=\"" + icon + "\">");
			}
			return text;
		}

		public CultureInfo GetCultureInfo()
		{
			// Falls back to the invariant culture where the system knows no cultures.
			var code = Language.ToTwoLetterIsoCode();
			return CultureInfo.GetCultures(CultureTypes.NeutralCultures).FirstOrDefault(culture => culture.Name == code) ?? CultureInfo.InvariantCulture;
		}

		public string FormatNumber(int number)
		{
			// "N0" adds group separators and no decimals; for example, 1234567 with the invariant
			// culture reads "1,234,567".
			return number.ToString("N0", GetCultureInfo());
		}

		public string GetIsoItemName(string id)
		{
			return GetText("iso.items." + id);
		}

		public string GetTextForResource(ResourceType resourceType, int resourceId)
		{
			// Iso items use "iso.items." plus the id, while other types use their lowercased name;
			// a type named Gem with id 3 reads "gem.3.name".
			return resourceType == ResourceType.IsoItem
				? GetIsoItemName(resourceId.ToString())
				: GetText(resourceType.ToString().ToLower() + "." + resourceId + ".name");
		}

		public string GetTextForBoosterToken(BoosterTokenType tokenType)
		{
			// Booster token keys use the enum name as written, without lowercasing.
			return GetText("booster_token." + tokenType + ".name");
		}

		public string GetDescriptionTextForBoosterToken(BoosterTokenType tokenType)
		{
			return GetText("booster_token." + tokenType + ".description");
		}
	}
}
