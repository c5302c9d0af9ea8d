using System.Collections.Generic;

namespace PearlsPeril.GameState
{
	// Token: 0x0200037B RID: 891
	public class TournamentData
	{
		// Token: 0x04001340 RID: 4928
		public int hscore = 0;

		// Token: 0x04001341 RID: 4929
		public int? id = null;

		// Token: 0x04001342 RID: 4930
		public List<int> medals = null;

		// Token: 0x04001343 RID: 4931
		public int rounds = 0;
	}
}
