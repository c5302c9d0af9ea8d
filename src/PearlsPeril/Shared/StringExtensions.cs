using System.Globalization;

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
	}
}
