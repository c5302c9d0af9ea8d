/*
 * Result of JournalRoot's asset load: clue sprites plus caption text.
 */
using UnityEngine;

namespace PearlsPeril.Journal
{
	public class JournalSceneAssets
	{
		public Sprite[] clueSprites;

		public JournalTextConfig textConfig;
	}
}
