/*
 * Image helpers: assigning a null sprite also hides the image by setting alpha to 0, while
 * override sprites are assigned as given.
 */
using PearlsPeril.Shared;
using UnityEngine;
using UnityEngine.UI;

public static class ImageExtensions
{
	public static void SetSprite(this Image image, Sprite sprite)
	{
		image.sprite = sprite;
		if (sprite == null)
		{
			image.SetAlpha(0f);
		}
	}

	public static void SetOverrideSprite(this Image image, Sprite sprite)
	{
		image.overrideSprite = sprite;
	}
}
