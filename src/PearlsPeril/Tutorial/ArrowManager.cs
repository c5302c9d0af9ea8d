using UnityEngine;

namespace PearlsPeril.Tutorial
{
	/// <summary>
	/// The tutorial arrow: points at a rect from one of its four sides, or at its centre.
	/// </summary>
	public class ArrowManager : MonoBehaviour
	{
		/// <summary>
		/// The side the arrow comes from and the way it points; the arrow art points down.
		/// </summary>
		public enum ArrowOrientation
		{
			TopToBottom,
			BottomToTop,
			LeftToRight,
			RightToLeft
		}

		[SerializeField] private RectTransform arrow;

		public void ShowArrow(bool show, RectTransform target, ArrowOrientation orientation = ArrowOrientation.TopToBottom, bool pointToCenter = true)
		{
			arrow.gameObject.SetActive(show);
			if (!show)
			{
				return;
			}

			Vector3[] corners = new Vector3[4];
			target.GetWorldCorners(corners);
			// Corners: bottom-left, top-left, top-right, bottom-right.
			Vector3 center = (corners[0] + corners[2]) / 2;
			Vector3 position = center;
			float angle = 0;

			switch (orientation)
			{
				case ArrowOrientation.TopToBottom:
					position = (corners[1] + corners[2]) / 2;
					break;
				case ArrowOrientation.BottomToTop:
					position = (corners[0] + corners[3]) / 2;
					angle = 180;
					break;
				case ArrowOrientation.LeftToRight:
					position = (corners[0] + corners[1]) / 2;
					angle = 90;
					break;
				case ArrowOrientation.RightToLeft:
					position = (corners[2] + corners[3]) / 2;
					angle = -90;
					break;
			}

			arrow.position = pointToCenter ? center : position;
			arrow.rotation = Quaternion.Euler(0, 0, angle);
		}
	}
}
