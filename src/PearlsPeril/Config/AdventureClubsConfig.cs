/*
 * Club settings from config: creation cost, allowed crests, chapter and badge requirements, text
 * limits and member cap.
 */
namespace PearlsPeril.Config
{
	public class AdventureClubsConfig
	{
		public int family_creation_cost;
		public string[] family_creation_allowed_crests;
		public int min_chapter;
		public int name_max_chars;
		public int description_max_chars;
		public int family_creation_badges_needed;
		public int max_members;
	}
}
