using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Alsanor.UguiExtensions.SpriteLibrary
{
	// Finds its sprites by names given to them in the library.
	public class NamedSpriteLibrary : ASpriteLibrary
	{
		[Serializable]
		public class NamedSprite
		{
			public string name;
			public Sprite sprite;
		}

		[SerializeField]
		private List<NamedSprite> sprites = new List<NamedSprite>();

		public override Sprite FindSprite(string spriteName)
		{
			NamedSprite entry = sprites.FirstOrDefault(namedSprite => namedSprite.name == spriteName);
			return entry != null ? entry.sprite : null;
		}
	}
}
