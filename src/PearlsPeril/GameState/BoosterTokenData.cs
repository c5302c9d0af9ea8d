using System.Collections.Generic;

namespace PearlsPeril.GameState
{
	// Token: 0x02000351 RID: 849
	public class BoosterTokenData : Dictionary<string, int>
	{
	}
}
