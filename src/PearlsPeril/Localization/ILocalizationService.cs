/*
 * Localization contract: Init takes a string-to-string dictionary, text comes by key with
 * LocaParam arguments or by key pattern, and numbers, time units, culture, and names for items,
 * resources and booster tokens are formatted or looked up.
 */
using System.Collections.Generic;
using System.Globalization;
using PearlsPeril.BoosterTokens;
using PearlsPeril.GameState;
using PearlsPeril.Shared;
using UnityEngine;

namespace PearlsPeril.Localization
{
	public interface ILocalizationService
	{
		List<string> GetKeys();

		List<string> FindTextsForKeyPattern(string keyRegexPattern);

		string GetText(string key, params LocaParam[] arr);

		string FormatText(string text);

		Dictionary<TimeSpanField, string> LocalizedTimeUnitsDictionary { get; }

		bool IsInitialized { get; }

		AlsanorSystemLanguage Language { get; }

		Dictionary<TimeSpanField, string[]> TimeAbbreviationFormatColoun { get; }

		/// <summary>
		/// shouldDetermineLanguage defaults to true, so a plain Init call passes true.
		/// </summary>
		void Init(Dictionary<string, string> localizationDict, bool shouldDetermineLanguage = true);

		AlsanorSystemLanguage DetermineLanguage();

		CultureInfo GetCultureInfo();

		/// <summary>
		/// Takes an int, so wider values must be narrowed before calling.
		/// </summary>
		string FormatNumber(int number);

		string GetIsoItemName(string id);

		string GetTextForResource(ResourceType resourceType, int resourceId);

		string GetTextForBoosterToken(BoosterTokenType tokenType);

		string GetDescriptionTextForBoosterToken(BoosterTokenType tokenType);

		void ChangeLanguage(AlsanorSystemLanguage language);

		/// <summary>
		/// forceLoad defaults to false; the returned Unity Coroutine can be yielded on by a
		/// caller's coroutine.
		/// </summary>
		Coroutine Load(bool forceLoad = false);
	}
}
