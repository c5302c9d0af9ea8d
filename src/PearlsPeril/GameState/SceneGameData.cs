using Newtonsoft.Json;

namespace PearlsPeril.GameState
{
	// Token: 0x0200037F RID: 895
	public class SceneGameData
	{
		// Token: 0x1700014F RID: 335
		// (get) Token: 0x06001417 RID: 5143 RVA: 0x0006C440 File Offset: 0x0006A840
		public bool HasPlayed
		{
			get
			{
				// A scene counts as played only once mastery reaches 1; a stored high score or
				// clue count alone does not mark it played.
				return this.mastery >= 1;
			}
		}

		// Token: 0x06001418 RID: 5144 RVA: 0x0006C44C File Offset: 0x0006A84C
		public override string ToString()
		{
			// Returns the id, which is null on a default-constructed instance.
			return this.id;
		}

		// Token: 0x04001363 RID: 4963
		public string id = null;

		// Token: 0x04001364 RID: 4964
		public int hscore = 0;

		// Token: 0x04001365 RID: 4965
		public int mastery = 0;

		// Token: 0x04001366 RID: 4966
		public int clues = 0;
	}
}
