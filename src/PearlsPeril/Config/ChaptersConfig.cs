/*
 * Chapter definitions read from config and looked up by chapter id.
 */
using System.Collections.Generic;
namespace PearlsPeril.Config
{	
	public class ChaptersConfig 
	{
		public List<ChapterConfigEntry> chapters;

		public ChapterConfigEntry GetConfig(string chapterId)
		{
			// Linear search that returns the first entry with an equal id, or null if none
			// matches; an entry with a null id throws.
			return chapters.Find( entry => entry.id.Equals(chapterId));
		}
	}
		
	public class ChapterConfigEntry
	{
		public string id;
		public int material_coin_exchange;
		public int publish_timestamp;
		public int unlock_unpublished_cash;
		public string cliffhanger_music;
		public float coins_multiplier_fifth_badge;
		public int friends_required;
		public int friends_required_mobile;
		public int friend_price;
		public string character;
		public int unlock_wait_time_fb;
		public int unlock_wait_time_nofb;

		public int GetFriendsRequired()
		{
			// Returns the mobile count; friends_required is not read here.
			return this.friends_required_mobile;
		}
	}
}
