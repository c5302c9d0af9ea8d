using System.Collections.Generic;
using PearlsPeril.Island;
using Newtonsoft.Json;

namespace PearlsPeril.GameState
{
	// Token: 0x0200034D RID: 845
	public abstract class IsoGameData
	{
		// Token: 0x060012DF RID: 4831 RVA: 0x00002FF5 File Offset: 0x000013F5
		protected IsoGameData()
		{
		}

		// Token: 0x040012D9 RID: 4825
		public int[][] regions = null;

		// Token: 0x040012DA RID: 4826
		public List<IsoItemSaveData> iso_items = null;
	}
}
