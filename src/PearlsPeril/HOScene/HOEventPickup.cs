using DG.Tweening;
using UnityEngine;

namespace PearlsPeril.HOScene
{
	/// <summary>
	/// An event item found on a hidden object: it appears where the object was and flies to the
	/// event chest, then goes away.
	/// </summary>
	public class HOEventPickup : MonoBehaviour
	{
		private const float FLIGHT_DURATION = 1f;

		[SerializeField] private SpriteRenderer spriteRenderer;

		public void Run(Sprite sprite, AssetBundleHOItem item, Vector3 target, Camera camera)
		{
			spriteRenderer.sprite = sprite;
			gameObject.SetLayerRecursively(camera.gameObject.layer);
			// Two units toward the camera, so the item draws over the scene.
			transform.position = item.itemSprite.transform.position + 2f * Vector3.back;
			target.z = transform.position.z;
			transform.DOMove(target, FLIGHT_DURATION).SetEase(Ease.InQuad).OnComplete(() => Destroy(gameObject));
		}
	}
}
