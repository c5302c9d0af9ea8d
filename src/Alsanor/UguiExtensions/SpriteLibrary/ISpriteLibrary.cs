using UnityEngine;

namespace Alsanor.UguiExtensions.SpriteLibrary
{
	public interface ISpriteLibrary
	{
		Sprite FindSprite(string spriteName);
	}
}
