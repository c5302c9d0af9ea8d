/*
 * Pairs one clue's caption with its sprite for a journal page.
 */
using UnityEngine;

namespace PearlsPeril.Journal
{
	public class ClueData
	{
		public string caption;

		public Sprite sprite;

		public ClueData(string caption, Sprite sprite)
		{
			this.caption = caption;
			this.sprite = sprite;
		}
	}
}
