/*
 * Turns config entries, keyed by string, into typed booster kinds. Each entry keeps its raw type
 * string and resolves it through a static name map on every read. Config data therefore selects
 * one of four shared instances, which can be compared by reference, instead of holding free text.
 */
using System.Collections.Generic;
using PearlsPeril.Shared;
using PearlsPeril.Localization;
using UnityEngine;
using Newtonsoft.Json;

namespace PearlsPeril.BoosterTokens
{
	public class BoosterTokenConfig : Dictionary<string, BoosterTokenConfigEntry>
	{

	}

	public class BoosterTokenConfigEntry
	{
		public int duration;
		// Type of coins, treasures, mastery etc.
		public string type;
		
		[JsonIgnore]
		public BoosterTokenType Type
		{
			get
			{
				// The lookup runs on each read and is not cached; a string not in the map yields
				// the default, null.
				return BoosterTokenType.TypeForString(this.type);
			}
		}
	}

	/// <summary>
	/// Booster token type. Make sure to add the new types to the dictionary in 
	/// <see cref="BoosterTokenType.typeByName"/>
	/// </summary>
	public sealed class BoosterTokenType
	{
		public override string ToString()
		{
			return this.type;
		}

		private readonly string type;

		BoosterTokenType(string type)
		{
			this.type = type;
		}

		/// <summary>
		/// Returns the shared instance whose string equals stringId exactly, for example "mastery"
		/// gives MASTERY; any other string gives null.
		/// </summary>
		public static BoosterTokenType TypeForString(string stringId)
		{
			return typeByName.GetValueOrDefault(stringId);
		}

		public static readonly BoosterTokenType COINS = new BoosterTokenType("coins");
		public static readonly BoosterTokenType TREASURE = new BoosterTokenType("treasure");
		public static readonly BoosterTokenType MASTERY = new BoosterTokenType("mastery");
		public static readonly BoosterTokenType UNLIMITED_ENERGY = new BoosterTokenType("unlimited_energy");

		/// <summary>
		/// Static initializers run in textual order, so this map must stay below the four
		/// constants; above them, ToString would be called on null fields during type
		/// initialization.
		/// </summary>
		private static readonly Dictionary<string, BoosterTokenType> typeByName = new Dictionary<string,BoosterTokenType>
		{
			{COINS.ToString(), COINS},
			{TREASURE.ToString(), TREASURE},
			{MASTERY.ToString(), MASTERY},
			{UNLIMITED_ENERGY.ToString(),UNLIMITED_ENERGY}
		};
	}
}
