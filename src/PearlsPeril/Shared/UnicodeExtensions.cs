using System.Linq;

namespace PearlsPeril.Shared
{
	public static class UnicodeExtensions
	{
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
