using System;
using UnityEngine;

namespace Alsanor.UguiExtensions.SpriteLibrary
{
	/// <summary>
	/// Sprites found by a name given to each entry, independent of the asset names.
	/// </summary>
	public class NamedSpriteLibrary : ASpriteLibrary
	{
		[Serializable]
		public class Entry
		{
			public string name;
			public Sprite sprite;
		}

		[SerializeField]
		private Entry[] entries = new Entry[0];

		public override Sprite FindSprite(string name)
		{
			foreach (var entry in entries)
			{
				if (entry.name == name)
				{
					return entry.sprite;
				}
			}
			return null;
		}
	}
}
