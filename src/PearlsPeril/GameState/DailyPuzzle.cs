using PearlsPeril.Config;
using PearlsPeril.Island;
using Newtonsoft.Json;

namespace PearlsPeril.GameState
{
	// Token: 0x02000353 RID: 851
	public class DailyPuzzle
	{
		// Token: 0x060012FD RID: 4861 RVA: 0x00002FF5 File Offset: 0x000013F5
		public DailyPuzzle()
		{
		}

		// Token: 0x06001310 RID: 4880 RVA: 0x00066749 File Offset: 0x00064B49
		public override string ToString()
		{
			// Used for logging; a null scene_id formats as an empty slot.
			return string.Format("[DailyPuzzle: scene_id={0}, day={1}, last_completion={2}]", this.scene_id, this.day, this.last_completion);
		}

		// Token: 0x06001311 RID: 4881 RVA: 0x0006677C File Offset: 0x00064B7C
		public static DailyPuzzle Default()
		{
			// Day 0 with a null scene marks a puzzle that has not been assigned yet.
			return new DailyPuzzle
			{
				day = 0
			};
		}

		// Token: 0x040012F7 RID: 4855
		public string scene_id = null;

		// Token: 0x040012F8 RID: 4856
		public int day = 0;

		// Token: 0x040012F9 RID: 4857
		public int last_completion = 0;
	}
}
