using UnityEngine;

namespace Alsanor.UguiExtensions.SpriteLibrary
{
	/// <summary>
	/// Sprites found by their own asset name.
	/// </summary>
	public class SpriteLibrary : ASpriteLibrary
	{
		[SerializeField]
		private Sprite[] sprites = new Sprite[0];

		public override Sprite FindSprite(string name)
		{
			foreach (var sprite in sprites)
			{
				if (sprite != null && sprite.name == name)
				{
					return sprite;
				}
			}
			return null;
		}
	}
}
