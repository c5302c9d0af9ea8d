/*
 * Maps each known language to its two-letter ISO 639-1 code and to a currency code, and maps back
 * from the device's UI culture to a language and from a currency code to a culture. Lookups by
 * language use the dictionary indexer, so a value outside the fifteen listed throws
 * KeyNotFoundException.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

public static class AlsanorSystemLanguageExtensions
{
	/// <summary>
	/// Also read in reverse by ApplicationLanguage, where the first pair with a matching code wins.
	/// </summary>
	private static readonly Dictionary<AlsanorSystemLanguage, string> isoCodes = new Dictionary<AlsanorSystemLanguage, string>
	{
		{ AlsanorSystemLanguage.Danish, "da" },
		{ AlsanorSystemLanguage.Dutch, "nl" },
		{ AlsanorSystemLanguage.English, "en" },
		{ AlsanorSystemLanguage.French, "fr" },
		{ AlsanorSystemLanguage.German, "de" },
		{ AlsanorSystemLanguage.Italian, "it" },
		{ AlsanorSystemLanguage.Japanese, "ja" },
		{ AlsanorSystemLanguage.Korean, "ko" },
		{ AlsanorSystemLanguage.Norwegian, "no" },
		{ AlsanorSystemLanguage.Polish, "pl" },
		{ AlsanorSystemLanguage.Portuguese, "pt" },
		{ AlsanorSystemLanguage.Russian, "ru" },
		{ AlsanorSystemLanguage.Spanish, "es" },
		{ AlsanorSystemLanguage.Swedish, "sv" },
		{ AlsanorSystemLanguage.Turkish, "tr" }
	};

	/// <summary>
	/// Five languages share EUR, so turning a language's currency back into a culture need not give
	/// that language.
	/// </summary>
	private static readonly Dictionary<AlsanorSystemLanguage, string> currencies = new Dictionary<AlsanorSystemLanguage, string>
	{
		{ AlsanorSystemLanguage.Danish, "DKK" },
		{ AlsanorSystemLanguage.Dutch, "EUR" },
		{ AlsanorSystemLanguage.English, "USD" },
		{ AlsanorSystemLanguage.French, "EUR" },
		{ AlsanorSystemLanguage.German, "EUR" },
		{ AlsanorSystemLanguage.Italian, "EUR" },
		{ AlsanorSystemLanguage.Japanese, "JPY" },
		{ AlsanorSystemLanguage.Korean, "KRW" },
		{ AlsanorSystemLanguage.Norwegian, "NOK" },
		{ AlsanorSystemLanguage.Polish, "PLN" },
		{ AlsanorSystemLanguage.Portuguese, "EUR" },
		{ AlsanorSystemLanguage.Russian, "RUB" },
		{ AlsanorSystemLanguage.Spanish, "EUR" },
		{ AlsanorSystemLanguage.Swedish, "SEK" },
		{ AlsanorSystemLanguage.Turkish, "TRY" }
	};

	public static string ToIsoCode(this AlsanorSystemLanguage language)
	{
		// A value without an entry, such as (AlsanorSystemLanguage)0, throws here instead of
		// returning null.
		return isoCodes[language];
	}

	public static string ToTwoLetterIsoCode(this AlsanorSystemLanguage language)
	{
		// Returns the same entry as ToIsoCode.
		return isoCodes[language];
	}

	/// <summary>
	/// The ISO 4217 code of the currency most players of this language pay with.
	/// </summary>
	public static string GetCurrencySymbol(this AlsanorSystemLanguage language)
	{
		return currencies[language];
	}

	/// <summary>
	/// The language of the device's UI culture, or English when the game does not know it.
	/// </summary>
	public static AlsanorSystemLanguage ApplicationLanguage()
	{
		var code = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
		// The cast to a nullable type makes a miss come back as null rather than 0, which names no
		// language. For example, "pt" from pt-BR gives Portuguese, and "zh" finds no entry and
		// falls back to English.
		var match = isoCodes.Where(pair => pair.Value == code).Select(pair => (AlsanorSystemLanguage?)pair.Key).FirstOrDefault();
		return match ?? AlsanorSystemLanguage.English;
	}

	/// <summary>
	/// The first specific culture whose region pays in the given ISO 4217 currency, or the
	/// invariant culture when none does.
	/// </summary>
	public static CultureInfo GetCultureInfoFromCurrencyCode(this string currencyCode)
	{
		// A culture counts when the region of its name pays in the code. The first such culture in
		// the order GetCultures returns wins, so "EUR" can give any euro country.
		return CultureInfo.GetCultures(CultureTypes.SpecificCultures)
			.FirstOrDefault(culture => new RegionInfo(culture.Name).ISOCurrencySymbol == currencyCode) ?? CultureInfo.InvariantCulture;
	}
}
