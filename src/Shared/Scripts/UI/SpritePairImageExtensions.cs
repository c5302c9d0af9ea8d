/*
 * Shows a two-sprite pair on a UI Image. The first sprite goes on the image itself and the second
 * on a separate Image. That second Image is either passed in, or a named child that is found or
 * created to stretch over the parent. An image whose sprite is null is hidden by deactivating its
 * GameObject.
 */
using PearlsPeril.Island;
using UnityEngine;
using UnityEngine.UI;

namespace Shared.Scripts.UI
{
	public static class SpritePairImageExtensions
    {
        private const string SECOND_IMAGE_CHILD_NAME = "Sprite_Pair_Second_Image";

        /// <summary>
        /// The secondImage will be disabled if spritePair.secondSprite is null.
        /// If the secondImage is null a new one will be created and parented to image.
        /// If the newly created secondImage is not needed it will be destroyed immediately.
        /// </summary>
        public static void SetSpritePair(this Image image, SpritePair spritePair, Image secondImage = null)
        {
            // The same Image passed twice counts as none, so the second sprite can't overwrite the
            // first; lookup falls back to the named child.
            bool sharedImage = image == secondImage;
            if (sharedImage)
                secondImage = null;

            var firstSprite = spritePair.firstSprite;
            image.SetSpriteOrDisable(firstSprite);

            var secondSprite = spritePair.secondSprite;
            Transform secondImageTransform = secondImage != null ? secondImage.transform : image.transform.Find(SECOND_IMAGE_CHILD_NAME);
            bool hasTransform = secondImageTransform != null;
            // A child is created only when there is a second sprite to show.
            if (!hasTransform && secondSprite != null)
            {
                secondImage = UnityUtil.CreateGameObjectWithBehaviour<Image>(SECOND_IMAGE_CHILD_NAME);
                secondImage.preserveAspect = true;
                var transform = secondImage.GetComponent<RectTransform>();
                transform.SetParent(image.transform, false);
                // Anchors spanning 0..1 with zero sizeDelta make the child fill its parent
                // exactly.
                transform.pivot = Vector2.one * 0.5f;
                transform.sizeDelta = Vector2.zero;
                transform.anchorMin = Vector2.zero;
                transform.anchorMax = Vector2.one;
                secondImageTransform = transform;
            }
            if (secondImageTransform != null)
            {
                secondImage = secondImage ?? secondImageTransform.GetComponent<Image>();
                secondImage.SetSpriteOrDisable(secondSprite);
            }
        }

        public static void SetSpriteOrDisable(this Image image, Sprite sprite = null)
        {
            // A null sprite leaves the previous sprite in place and only deactivates the object.
            bool active = sprite != null;
            if (active)
            {
                image.SetSprite(sprite);
            }
            image.gameObject.SetActive(active);
        }
    }
}
