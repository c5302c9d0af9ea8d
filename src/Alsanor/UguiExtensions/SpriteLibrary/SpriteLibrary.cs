using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Alsanor.UguiExtensions.SpriteLibrary
{
	// Finds its sprites by their own names.
	public class SpriteLibrary : ASpriteLibrary
	{
		[SerializeField]
		private List<Sprite> sprites = new List<Sprite>();

		public override Sprite FindSprite(string spriteName)
		{
			return sprites.FirstOrDefault(sprite => sprite != null && sprite.name == spriteName);
		}
	}
}
