/*
 * Mutable struct holding two Sprite references; copying the struct copies the references, so
 * copies share the same Sprite objects.
 */
using UnityEngine;

namespace PearlsPeril.Island
{
	public struct SpritePair
	{
		public Sprite firstSprite;
		public Sprite secondSprite;
	}
}
