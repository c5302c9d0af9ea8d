/*
 * Holds a character image and sets its sprite on request.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PearlsPeril.Collections
{
	public class CollectionsCharacterView : MonoBehaviour
	{
		[SerializeField] private Image characterImage;

		public void SetCharacterImage(Sprite sprite)
		{
			characterImage.SetSprite(sprite);
		}
	}
}
