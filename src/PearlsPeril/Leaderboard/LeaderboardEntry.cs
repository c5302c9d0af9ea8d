using PearlsPeril.Shared;

namespace PearlsPeril.Leaderboard
{
	/// <summary>
	/// One row of the leaderboard table. index is the rank position, and 1 to 3 get medals.
	/// </summary>
	public class LeaderboardEntry
	{
		/// <summary>
		/// Helper types to simpify leaderboard cell type logic.
		/// </summary>
		public enum Type
		{
			/// <summary>
			/// Facebook-Friend entry.
			/// </summary>
			Friend = 1,

			/// <summary>
			/// Current logged in user entry.
			/// </summary>
			User,

			/// <summary>
			/// Non-player character entry (friendship not possible).
			/// </summary>
			Fake,

			/// <summary>
			/// Button to invite a friend (on facebook).
			/// </summary>
			FBButton,
		}

		public LeaderboardEntry.Type type;

		public uint index;

		public FBUser user;

		public int highscore;

		public string fakePictureName;
	}
}
