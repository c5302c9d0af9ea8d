/*
 * Holds mastery-modifier entries, each covering an inclusive range of chapter ids. Lookups for a
 * chapter take the first entry, in dictionary enumeration order, whose range contains that
 * chapter. When no entry matches, they fall back to neutral values: an empty multiplier dictionary
 * or a modifier of 1. GetConfigName builds the file name for an activity segment.
 */
using System.Collections.Generic;

namespace PearlsPeril.Config
{
	public class MasteryModifierConfig : Dictionary<string, MasteryModifierConfigEntry>
	{
		public static string GetConfigName(int activitySegment) 
		{
			// Segment 0 is treated as segment 1, so 0 and 1 both give
			// "mastery_modifier_flash_1.json", while 3 gives "mastery_modifier_flash_3.json".
			activitySegment = activitySegment == 0 ? 1 : activitySegment;
			string configName = string.Format("mastery_modifier_flash_{0}.json", activitySegment);
			return configName;
		}

		/// <summary>
		/// Dictionary enumeration order decides which entry wins when ranges overlap; returns null
		/// when no range contains the chapter.
		/// </summary>
		public MasteryModifierConfigEntry FirstMatchingEntryForChapter(string chapterId)
		{
			foreach (var entry in this)
			{
				if (entry.Value.AppliesToChapterWithId(chapterId))
				{
					return entry.Value;
				}
			}
			return null;
		}
		
		public Dictionary<string, float> RewardMultipliers(string chapterId)
		{
			MasteryModifierConfigEntry entry = FirstMatchingEntryForChapter(chapterId);

			if (entry != null)
			{
				// Returns the entry's own dictionary, not a copy, and it is null if the entry's
				// JSON lacked reward_multipliers.
				return entry.reward_multipliers;
			}
			return new Dictionary<string, float>();
		}

		public float MasteryModifierForChapter(string chapterId, int badge)
		{
			MasteryModifierConfigEntry entry = FirstMatchingEntryForChapter(chapterId);

			if (entry != null)
			{
				return entry.MasteryMultiplierByBadge(badge);
			}
			return 1;
		}
	}


	public class MasteryModifierConfigEntry
	{
		public float reward_multiplier;
		public Dictionary<string, float> reward_multipliers;
		
		public List<MasteryModifierConfigModifierEntry> modifiers;
		
		/// <summary>
		/// These defaults apply when the JSON omits the bounds.
		/// </summary>
		public string min_chapter = "01-02";
		public string max_chapter = "01-90";

		private void ParseChapterIdToInteger(string chapterId, out int result)
		{
			// Drops the first three characters before parsing, so "01-45" gives 45. An unparsable
			// rest gives 0, and an id shorter than three characters throws.
			int.TryParse(chapterId.Substring(3), out result);
		}

		public bool AppliesToChapterWithId(string chapterId)
		{
			int minChapterNr;
			ParseChapterIdToInteger(min_chapter, out minChapterNr);

			int maxChapterNr;
			ParseChapterIdToInteger(max_chapter, out maxChapterNr);

			int currentChapterNr;
			ParseChapterIdToInteger(chapterId, out currentChapterNr);

			// Both bounds are inclusive and the part before the third character is ignored, so
			// "01-45" and "02-45" both fall inside the default range 2–90.
			return currentChapterNr >= minChapterNr && currentChapterNr <= maxChapterNr;
		}

		public float MasteryMultiplierByBadge(int badge)
		{
			// Uses the first modifier whose badge matches and falls back to 1 otherwise; a null
			// modifiers list throws.
			MasteryModifierConfigModifierEntry modEntry = modifiers.Find(delegate (MasteryModifierConfigModifierEntry m)  { return m.badge == badge; });
			return modEntry == null ? 1 : modEntry.modifier;
		}
	}


	public class MasteryModifierConfigModifierEntry
	{
		public int badge;
		public float modifier;
	}
}
