namespace PearlsPeril.GameState
{
	// Token: 0x0200036A RID: 874
	public class BoosterTokenInventory
	{
		// Token: 0x040012DE RID: 4830
		public int unlimited_energy_60 = 0;

		// Token: 0x040012DF RID: 4831
		public int unlimited_energy_15 = 0;

		// Token: 0x040012E0 RID: 4832
		public int unlimited_energy_10 = 0;

		// Token: 0x040012E1 RID: 4833
		public int unlimited_energy_5 = 0;

		// Token: 0x040012E2 RID: 4834
		public int token_coins_10 = 0;

		// Token: 0x040012E3 RID: 4835
		public int token_coins_20 = 0;

		// Token: 0x040012E4 RID: 4836
		public int token_coins_30 = 0;

		// Token: 0x040012E5 RID: 4837
		public int token_treasure_10 = 0;

		// Token: 0x040012E6 RID: 4838
		public int token_treasure_20 = 0;

		// Token: 0x040012E7 RID: 4839
		public int token_treasure_30 = 0;

		// Token: 0x040012E8 RID: 4840
		public int token_mastery_10 = 0;

		// Token: 0x040012E9 RID: 4841
		public int token_mastery_20 = 0;

		// Token: 0x040012EA RID: 4842
		public int token_mastery_30 = 0;
	}
}
