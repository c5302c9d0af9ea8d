/*
 * A closed set of tracking origins, each a shared static instance carrying a fixed string label
 * that ToString returns. The private constructor stops other code from making new values. Equals
 * is not overridden, so two sources compare equal only when they are the same field. The fields
 * fall into screen origins, friend requests, a club invite and ad placements, and every label is
 * distinct.
 */
namespace PearlsPeril.Tracking {
	public sealed class TrackingSource {
		/// <summary>
		/// Only the constructor assigns this, so each shared instance keeps one label for the
		/// program's lifetime.
		/// </summary>
		string origin;

		TrackingSource(string origin) {
			this.origin = origin;
		}

		/// <summary>
		/// The label can differ from the field name, so code reading the output must match the
		/// string, not the field name.
		/// </summary>
		public override string ToString() {
			return origin;
		}

		public static readonly TrackingSource FROM_ISLAND = new TrackingSource("from_island");
		public static readonly TrackingSource FROM_UPGRADE = new TrackingSource("from_upgrade");
		/// <summary>
		/// Field name and label diverge here: FROM_SCENE_BROWSER yields "from_HO_screen".
		/// </summary>
		public static readonly TrackingSource FROM_SCENE_BROWSER = new TrackingSource("from_HO_screen");
		public static readonly TrackingSource FROM_INVENTORY = new TrackingSource("from_inventory");
		public static readonly TrackingSource FROM_SPEEDUP = new TrackingSource("from_speedup");
		public static readonly TrackingSource FROM_ENERGY_SHOP = new TrackingSource("from_energy_popup");
		public static readonly TrackingSource FROM_REGION_UNLOCK = new TrackingSource("from_region_unlock");
		public static readonly TrackingSource FROM_HO_SCENE_SCORE_SCREEN = new TrackingSource("from_hsc");
		public static readonly TrackingSource FROM_TOURNAMENT_BUY_TICKETS = new TrackingSource("from_tournamenttickets");
		public static readonly TrackingSource FROM_TOURNAMENT_MAIN = new TrackingSource("from_tournament_main");
		public static readonly TrackingSource FROM_ISO_SHOP = new TrackingSource("from_shop_item");
		public static readonly TrackingSource FROM_SALE = new TrackingSource("from_sale");
		public static readonly TrackingSource FROM_ADVENTURE_CLUBS_CLUB_CREATION = new TrackingSource("from_adventure_clubs_club_creation");
		public static readonly TrackingSource FROM_ADVENTURE_CLUBS_TLQ = new TrackingSource("from_adventure_clubs_tlq");
		/// <summary>
		/// The label is returned exactly as written here; editing it changes the string every user
		/// of this source sees.
		/// </summary>
		public static readonly TrackingSource FROM_UNKOWN = new TrackingSource("from_unkown");
		public static readonly TrackingSource FROM_TRAVEL_GATE = new TrackingSource("from_travel_gate");

		/// <summary>
		/// Request labels drop the "from_" prefix and start with "send_" or "ask_", except
		/// REQUEST_SEND_GIFT_FROM_INBOX, whose label is "ios_inbox".
		/// </summary>
		public static readonly TrackingSource REQUEST_SEND_ENERGY_FROM_FRIENDSBAR = new TrackingSource("send_energy_friendsbar");
		public static readonly TrackingSource REQUEST_SEND_ENERGY_FROM_SCENE_BROWSER = new TrackingSource("send_energy_sb");
		public static readonly TrackingSource REQUEST_SEND_ENERGY_FROM_HIGHSCORE = new TrackingSource("send_energy_hs");
		public static readonly TrackingSource REQUEST_SEND_TICKET_FROM_HIGHSCORE = new TrackingSource("send_ticket_hs");
		public static readonly TrackingSource REQUEST_SEND_ENERGY_FROM_MFS = new TrackingSource("send_energy_iso");
		public static readonly TrackingSource REQUEST_SEND_ENERGY_FROM_CLUB = new TrackingSource("send_energy_fam");
		public static readonly TrackingSource REQUEST_ASK_TICKET_FROM_MFS = new TrackingSource("ask_ticket");
		public static readonly TrackingSource REQUEST_ASK_ENERGY_FROM_MFS = new TrackingSource("ask_energy");
		public static readonly TrackingSource REQUEST_ASK_COLLECTION_ITEM_FROM_MFS = new TrackingSource("ask_collection_item");
		public static readonly TrackingSource REQUEST_ASK_CHAPTER_UNLOCK_FROM_MFS = new TrackingSource("ask_chapter_unlock");
		public static readonly TrackingSource REQUEST_SEND_GIFT_FROM_INBOX = new TrackingSource("ios_inbox");

		public static readonly TrackingSource ADVENTURE_CLUB_MEMBER_INVITE = new TrackingSource("invite_family");

		/// <summary>
		/// Ad labels are bare words; ADS_FROM_ENERGY_TEO gives "energy", which stays distinct from
		/// FROM_ENERGY_SHOP's "from_energy_popup".
		/// </summary>
		public static readonly TrackingSource ADS_FROM_DAILY_VIDEO = new TrackingSource("gifts");
		public static readonly TrackingSource ADS_FROM_ENERGY_TEO = new TrackingSource("energy");
		public static readonly TrackingSource ADS_FROM_TOURNAMENT = new TrackingSource("tournament");
		public static readonly TrackingSource ADS_FROM_BOOSTER = new TrackingSource("booster");
		public static readonly TrackingSource ADS_FROM_INTERSTITIAL = new TrackingSource("int_island");
	}
}
