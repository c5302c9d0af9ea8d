using System.Globalization;
using System.Linq;

namespace PearlsPeril.Shared
{
	public static class StringExtensions
	{
		public static bool IsNullOrEmpty(this string value)
		{
			return string.IsNullOrEmpty(value);
		}

		/// <summary>
		/// Upper case by the rules of the text's language, e.g. Turkish "i" becomes a dotted capital.
		/// </summary>
		public static string ToLocalUpper(string value, CultureInfo cultureInfo)
		{
			return value == null ? null : value.ToUpper(cultureInfo);
		}

		/// <summary>
		/// Drops surrogate pairs (emoji and other characters outside the basic plane) that the
		/// game's fonts cannot draw.
		/// </summary>
		public static string FilterSurrogates(this string value)
		{
			return value == null ? null : new string(value.Where(c => !char.IsSurrogate(c)).ToArray());
		}
	}
}
