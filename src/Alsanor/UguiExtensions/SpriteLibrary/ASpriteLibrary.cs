using UnityEngine;

namespace Alsanor.UguiExtensions.SpriteLibrary
{
	/// <summary>
	/// A set of sprites on a prefab or scene object, looked up by name; a missing name gives null.
	/// </summary>
	public abstract class ASpriteLibrary : MonoBehaviour, ISpriteLibrary
	{
		public Sprite this[string name]
		{
			get { return FindSprite(name); }
		}

		public abstract Sprite FindSprite(string name);
	}
}
