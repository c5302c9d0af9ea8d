using UnityEngine;

namespace Shared.Scripts.Rendering
{
	public static class SpriteUtils
	{
		/// <summary>
		/// A sprite over the whole texture, pivoted at its centre.
		/// </summary>
		public static Sprite Create(Texture2D texture)
		{
			return Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
		}
	}
}
