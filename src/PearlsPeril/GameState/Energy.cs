namespace PearlsPeril.GameState
{
	// Token: 0x0200036C RID: 876
	public class Energy
	{
		// Token: 0x040012FB RID: 4859
		public int amount = 0;

		// Token: 0x040012FC RID: 4860
		public int next_refill_at = 0;

		// Token: 0x040012FD RID: 4861
		public int unlimited_to = 0;

		// Token: 0x040012FE RID: 4862
		public int last_token_purchased_at = 0;
	}
}
