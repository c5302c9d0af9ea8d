using UnityEngine;

namespace Alsanor.UguiExtensions.SpriteLibrary
{
	public abstract class ASpriteLibrary : MonoBehaviour, ISpriteLibrary
	{
		public Sprite this[string spriteName]
		{
			get { return FindSprite(spriteName); }
		}

		public abstract Sprite FindSprite(string spriteName);
	}
}
