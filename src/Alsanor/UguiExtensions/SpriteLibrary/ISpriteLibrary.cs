/*
 * Sprite lookup by name, through an indexer or FindSprite.
 */
using UnityEngine;

namespace Alsanor.UguiExtensions.SpriteLibrary
{
	public interface ISpriteLibrary
	{
		Sprite this[string name] { get; }

		Sprite FindSprite(string name);
	}
}
