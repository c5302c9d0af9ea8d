namespace PearlsPeril.GameState
{
	// Token: 0x02000397 RID: 919
	public class CollectionPendingDelivery
	{
		// Token: 0x0400142B RID: 5163
		public string item_id = null;

		// Token: 0x0400142C RID: 5164
		public int delivery_at = 0;
	}
}
