/*
 * Translates between item category names and integer codes in both directions, and holds the
 * category name strings that items and configs compare against.
 */
using System.Collections.Generic;
using System.Linq;

namespace PearlsPeril.Island
{
	public static class IsoCategory
	{
		/// <summary>
		/// decorations and rewardables share code 2, so mapping 2 back to a name returns whichever
		/// of them the dictionary enumerates first.
		/// </summary>
		private static readonly Dictionary<string, int> CategoryMapping = new Dictionary<string, int>
		{
			{ "plants", 1 },
			{ "decorations", 2 },
			{ "rewardables", 2 },
			{ "buildings", 3 },
			{ "monuments", 4 },
			{ "blocker", 5 },
			{ "clouds", 6 },
		};

		public const string ANY_CATEGORY = "any";
		public const string BLOCKER = "blocker";
		public const string BUILDINGS = "buildings";
		public const string CLOUDS = "clouds";
		public const string DECORATIONS = "decorations";
		public const string MONUMENTS = "monuments";
		public const string PLANTS = "plants";
		public const string REWARDABLES = "rewardables";
		public const string SEASONAL = "seasonal";

		public static string CategoryIntToName(int cat)
		{
			// First throws InvalidOperationException for a code with no entry, for example 7.
			return CategoryMapping.First(kvp => kvp.Value == cat).Key;
		}

		public static int CategoryNameToInt(string name)
		{
			// Throws KeyNotFoundException for names missing from the mapping, such as "seasonal"
			// or "any".
			return CategoryMapping[name];
		}
	}
}
