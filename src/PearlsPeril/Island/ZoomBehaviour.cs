using UnityEngine;
using UnityEngine.EventSystems;
using PearlsPeril.Shared;
using Alsanor.MinMVC;

namespace PearlsPeril.Island
{
	/// <summary>
	/// The island camera's zoom: the mouse wheel and pinches change the ZoomModel, and every
	/// change of the model (also from the zoom panel) sets the camera's size, 0 being the
	/// closest and 1 the farthest view.
	/// </summary>
	[RequireComponent(typeof(Camera))]
	public class ZoomBehaviour : ContextBehaviour, IScrollHandler, IPinchHandler
	{
		[Inject] public ZoomModel zoomModel;

		[SerializeField] private float minOrthographicSize = 200;
		[SerializeField] private float maxOrthographicSize = 800;
		[SerializeField] private float zoomSpeedScroll = 0.1f;
		[SerializeField] private float zoomSpeedPinch = 0.002f;

		private Camera targetCamera;

		private void Awake()
		{
			Context.Inject(this);
			targetCamera = GetComponent<Camera>();
		}

		private void Start()
		{
			zoomModel.OnZoom.AddListener(ApplyZoom);
			ApplyZoom(zoomModel.CurrentZoom);
		}

		private void OnDestroy()
		{
			zoomModel.OnZoom.RemoveListener(ApplyZoom);
		}

		/// <summary>
		/// Wheel up zooms in: ZoomBy lowers the zoom for a positive delta.
		/// </summary>
		public void OnScroll(PointerEventData eventData)
		{
			zoomModel.ZoomBy(eventData.scrollDelta.y * zoomSpeedScroll);
		}

		/// <summary>
		/// Fingers moving apart (a positive delta) zoom in.
		/// </summary>
		public void OnPinch(PinchEventData data)
		{
			zoomModel.ZoomBy(data.pinchDelta * zoomSpeedPinch);
		}

		private void ApplyZoom(float zoom)
		{
			targetCamera.orthographicSize = Mathf.Lerp(minOrthographicSize, maxOrthographicSize, zoom);
		}
	}
}
