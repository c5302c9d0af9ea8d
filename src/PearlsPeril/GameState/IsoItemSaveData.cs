using PearlsPeril.Island;
using Newtonsoft.Json;

namespace PearlsPeril.GameState
{
	// Token: 0x020002F0 RID: 752
	public class IsoItemSaveData
	{
		// Token: 0x06001146 RID: 4422 RVA: 0x00059B24 File Offset: 0x00057F24
		public IsoItemSaveData(IsoItem item)
		{
			// Position and level are copied now; later moves or upgrades of the item do not update
			// this record.
			this.x = item.GridPosition.x;
			this.y = item.GridPosition.y;
			// The config id must be a decimal integer string; int.Parse throws FormatException
			// otherwise, so the save record is never created.
			this.type_id = int.Parse(item.Config.id);
			this.level = item.Level;
		}

		// Token: 0x06001147 RID: 4423 RVA: 0x00002FF5 File Offset: 0x000013F5
		public IsoItemSaveData()
		{
		}

		// Token: 0x04001067 RID: 4199
		public int x = 0;

		// Token: 0x04001068 RID: 4200
		public int y = 0;

		// Token: 0x04001069 RID: 4201
		public int type_id = 0;

		// Token: 0x0400106A RID: 4202
		public int level = 0;

		// Token: 0x0400106B RID: 4203
		public int finished_at = -1;

		// Token: 0x0400106C RID: 4204
		public int contract_finished_at = -1;

		// Token: 0x0400106D RID: 4205
		[JsonIgnore]
		public bool isFriendReward = false;
	}
}
