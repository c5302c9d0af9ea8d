/*
 * Maps game-type keys to automated and manual hint cooldown lists. Get converts an HOSceneType
 * into its key, and PatchForCI overwrites every manual list with a single cooldown of 1.
 */
using System.Collections.Generic;
using PearlsPeril.HOScene;

namespace PearlsPeril.Config
{
	public class HintsConfig : Dictionary<string, HintsConfigEntry>
	{
		private const string DEFAULT_GAMETYPE_KEY = "standard";
		
		
		public HintsConfigEntry Get(HOSceneType gameType)
		{
			HintsConfigEntry entry;
			// HOSceneType.Default maps to "standard"; any other value uses its enum name
			// lower-cased.
			string key = gameType != HOSceneType.Default ? gameType.ToString().ToLower() : DEFAULT_GAMETYPE_KEY;

			TryGetValue(key, out entry);
			
			// A missing key and a stored null entry both end in this exception.
			if (entry == null)
			{
				throw new System.Exception("Cannot find hints config entry for key " + gameType);
			}

			return entry;
		}

		public void PatchForCI()
		{
			foreach (string key in Keys)
			{
				// Only manualHints is replaced here, and automatedHints stays as loaded. A null
				// manualHints list throws, while the dictionary itself is not modified during the
				// loop.
				List<HintsConfigCooldownEntry> automatedHints = this[key].manualHints;
				automatedHints.Clear();
				automatedHints.Add(new HintsConfigCooldownEntry() { cooldown = 1 });
			}
		}
	}


	public class HintsConfigEntry
	{
		public List<HintsConfigCooldownEntry> automatedHints;
		public List<HintsConfigCooldownEntry> manualHints;
	}


	public class HintsConfigCooldownEntry
	{
		public float cooldown;

		/// <summary>
		/// These bounds keep -1 whenever the JSON omits them, since the deserializer leaves
		/// initialised values in place.
		/// </summary>
		public int minBadges = -1;
		public int maxBadges = -1;

		public int minChapter = -1;
		public int maxChapter = -1;
	}
}
