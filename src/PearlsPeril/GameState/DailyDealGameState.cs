using Newtonsoft.Json;

namespace PearlsPeril.GameState
{
	// Token: 0x020002D9 RID: 729
	public class DailyDealGameState
	{
		// Token: 0x060011A0 RID: 4512 RVA: 0x00002FF5 File Offset: 0x000013F5
		public DailyDealGameState()
		{
		}

		// Token: 0x040010EC RID: 4332
		public int last_purchased_at = 0;
	}
}
