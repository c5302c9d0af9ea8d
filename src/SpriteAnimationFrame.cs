/*
 * Pairs a sprite with a Vector3 offset, the data for one animation frame.
 */
using UnityEngine;

public class SpriteAnimationFrame
{
	public Sprite sprite;
	public Vector3 offset;

	public SpriteAnimationFrame(Sprite sprite, Vector3 offset)
	{
		this.sprite = sprite;
		this.offset = offset;
	}
}
