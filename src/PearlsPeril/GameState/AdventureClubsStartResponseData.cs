using System.Collections.Generic;

namespace PearlsPeril.GameState
{
	// Token: 0x020002D1 RID: 721
	public class AdventureClubsStartResponseData
	{
		// Token: 0x17000169 RID: 361
		// (get) Token: 0x06001108 RID: 4360 RVA: 0x000597A4 File Offset: 0x00057BA4
		public int ClubId
		{
			get
			{
				int? num = this.club_id;
				// A missing club id reads as 0, so 0 also means no club.
				return (num != null) ? num.Value : 0;
			}
		}

		// Token: 0x040010B3 RID: 4275
		public int? club_id = null;

		// Token: 0x040010B4 RID: 4276
		public bool prequest = false;

		// Token: 0x040010B5 RID: 4277
		public int club_created_at = 0;

		// Token: 0x040010B6 RID: 4278
		public Dictionary<string, int> quest_rewards = null;

		// Token: 0x040010B7 RID: 4279
		public int? unlock_tutorial_completed_at = null;

		// Token: 0x040010B8 RID: 4280
		public int? tlq_tutorial_completed_at = null;

		// Token: 0x040010B9 RID: 4281
		public bool tlq_unlocked = false;
	}
}
