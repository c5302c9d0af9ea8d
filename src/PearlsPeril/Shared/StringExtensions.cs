using System.Globalization;
using System.Text.RegularExpressions;

namespace PearlsPeril.Shared
{
	public static class StringExtensions
	{
		public static bool IsNullOrEmpty(this string value)
		{
			return string.IsNullOrEmpty(value);
		}

		public static string SplitCamelCase(this string value)
		{
			return Regex.Replace(value, "(?<=[a-z0-9])(?=[A-Z])|(?<=[A-Z])(?=[A-Z][a-z])", " ");
		}

		/// <summary>
		/// Upper case by the rules of the text's language, e.g. Turkish "i" becomes a dotted capital.
		/// </summary>
		public static string ToLocalUpper(string value, CultureInfo cultureInfo)
		{
			return value == null ? null : value.ToUpper(cultureInfo);
		}

		public static string FirstCharToUpper(this string value)
		{
			return string.IsNullOrEmpty(value) ? value : char.ToUpper(value[0]) + value.Substring(1);
		}

		public static bool StartsWithIgnoreCase(this string value, string prefix)
		{
			return value.StartsWith(prefix, System.StringComparison.OrdinalIgnoreCase);
		}
	}
}
