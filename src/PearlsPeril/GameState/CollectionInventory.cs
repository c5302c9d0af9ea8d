using System.Collections.Generic;

namespace PearlsPeril.GameState
{
	// Token: 0x02000398 RID: 920
	public class CollectionInventory
	{
		// Token: 0x0400142D RID: 5165
		public Dictionary<string, int> items = null;

		// Token: 0x0400142E RID: 5166
		public Dictionary<string, int> completions = null;

		// Token: 0x0400142F RID: 5167
		public List<Dictionary<string, int>> rewards_claimed = null;

		// Token: 0x04001430 RID: 5168
		public CollectionPendingDelivery pending_delivery = null;

		// Token: 0x04001431 RID: 5169
		public Dictionary<string, int> requested_collection_items = null;
	}
}
