using PearlsPeril.Tutorial;
using UnityEngine;

namespace PearlsPeril.Shared
{
	/// <summary>
	/// Base of the tutorial overlays: a canvas over everything, a panel that blocks input to what
	/// lies below, and the arrow.
	/// </summary>
	public abstract class BaseTutorialOverlayRoot : ABaseSceneRoot
	{
		[SerializeField] protected Canvas canvas;
		[SerializeField] protected GameObject panelBlocker;
		[SerializeField] protected ArrowManager arrowManager;
		[SerializeField] private RectTransform arrowTarget;

		public bool IsBlocking
		{
			get { return panelBlocker.activeSelf; }
			set { panelBlocker.SetActive(value); }
		}

		/// <summary>
		/// Points the arrow at a world position; with a camera the position is seen through it,
		/// without one it is taken as it is.
		/// </summary>
		public void ShowArrow(Vector3 position, ArrowManager.ArrowOrientation orientation, Camera camera)
		{
			if (camera != null)
			{
				Vector2 screenPoint = camera.WorldToScreenPoint(position);
				RectTransformUtility.ScreenPointToWorldPointInRectangle((RectTransform)canvas.transform, screenPoint, canvas.worldCamera, out position);
			}

			arrowTarget.position = position;
			arrowManager.ShowArrow(true, arrowTarget, orientation, true);
		}

		public void HideArrow()
		{
			arrowManager.ShowArrow(false, null);
		}
	}
}
