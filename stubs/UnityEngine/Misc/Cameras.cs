// Stand-in for the Unity engine: the screen, cameras, canvases and the screen/world conversions, computed for
// orthographic cameras over Screen.width x Screen.height pixels. Nothing is rendered.
using System.Linq;

namespace UnityEngine
{
	public static class Screen
	{
		/// <summary>
		/// Unity's Screen.width and height are read-only and give the real window size. Here they
		/// can be set and start at 1920 by 1080, and every camera's pixelRect, aspect and screen
		/// conversions follow them.
		/// </summary>
		public static int width { get; set; } = 1920;

		public static int height { get; set; } = 1080;

		public static float dpi { get; set; } = 160f;

		public static bool fullScreen { get; set; } = true;
	}

	public class Camera : Behaviour
	{
		float? aspectValue;

		public static Camera main { get { return FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled && c.CompareTag("MainCamera")); } }

		/// <summary>
		/// New Unity cameras are perspective. This stub starts orthographic, and its viewport,
		/// screen and world conversions always use orthographic math, even when orthographic is set
		/// false.
		/// </summary>
		public bool orthographic { get; set; } = true;

		public float orthographicSize { get; set; } = 5f;

		public float nearClipPlane { get; set; } = 0.3f;

		public float depth { get; set; }

		public int cullingMask { get; set; } = -1;

		public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;

		public bool allowHDR { get; set; }

		public bool allowMSAA { get; set; }

		public bool useOcclusionCulling { get; set; } = true;

		// The viewport rectangle, in fractions of the screen.
		public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);

		public Rect pixelRect { get { return new Rect(rect.x * Screen.width, rect.y * Screen.height, rect.width * Screen.width, rect.height * Screen.height); } }

		public int pixelWidth { get { return (int)pixelRect.width; } }

		public int pixelHeight { get { return (int)pixelRect.height; } }

		public float aspect
		{
			get { return aspectValue ?? (pixelRect.height == 0f ? 1f : pixelRect.width / pixelRect.height); }
			set { aspectValue = value; }
		}

		public void Render() { }

		public void RenderWithShader(Shader shader, string replacementTag) { }

		public void SetTargetBuffers(RenderBuffer colorBuffer, RenderBuffer depthBuffer) { }

		public Vector3 ViewportToWorldPoint(Vector3 position)
		{
			var local = new Vector3((position.x * 2f - 1f) * orthographicSize * aspect, (position.y * 2f - 1f) * orthographicSize, position.z);
			return transform.position + transform.rotation * local;
		}

		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			return new Vector3((local.x / (orthographicSize * aspect) + 1f) * 0.5f, (local.y / orthographicSize + 1f) * 0.5f, local.z);
		}

		public Vector3 ScreenToViewportPoint(Vector3 position)
		{
			Rect r = pixelRect;
			return new Vector3((position.x - r.x) / r.width, (position.y - r.y) / r.height, position.z);
		}

		Vector3 ViewportToScreenPoint(Vector3 position)
		{
			Rect r = pixelRect;
			return new Vector3(r.x + position.x * r.width, r.y + position.y * r.height, position.z);
		}

		public Vector3 ScreenToWorldPoint(Vector3 position) { return ViewportToWorldPoint(ScreenToViewportPoint(position)); }

		public Vector3 WorldToScreenPoint(Vector3 position) { return ViewportToScreenPoint(WorldToViewportPoint(position)); }

		public Ray ScreenPointToRay(Vector3 position)
		{
			return new Ray(ScreenToWorldPoint(new Vector3(position.x, position.y, nearClipPlane)), transform.rotation * Vector3.forward);
		}
	}

	[RequireComponent(typeof(RectTransform))]
	public class Canvas : Behaviour
	{
		public Camera worldCamera { get; set; }

		public int sortingOrder { get; set; }

		public static void ForceUpdateCanvases() { }
	}

	public class CanvasGroup : Behaviour
	{
		public float alpha { get; set; } = 1f;

		public bool interactable { get; set; } = true;

		public bool blocksRaycasts { get; set; } = true;
	}

	public static class RectTransformUtility
	{
		public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
		{
			return cam == null ? new Vector2(worldPoint.x, worldPoint.y) : (Vector2)cam.WorldToScreenPoint(worldPoint);
		}

		public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
		{
			Ray ray = cam == null ? new Ray(new Vector3(screenPoint.x, screenPoint.y, -100f), Vector3.forward) : cam.ScreenPointToRay(screenPoint);
			Vector3 normal = rect.rotation * Vector3.back;
			float facing = Dot(ray.direction, normal);
			worldPoint = Vector3.zero;
			if (Mathf.Abs(facing) < 1e-6f)
				return false;
			float distance = Dot(rect.position - ray.origin, normal) / facing;
			if (distance < 0f)
				return false;
			worldPoint = ray.origin + ray.direction * distance;
			return true;
		}

		public static Bounds CalculateRelativeRectTransformBounds(Transform root, Transform child)
		{
			RectTransform[] rects = child.GetComponentsInChildren<RectTransform>(false);
			if (rects.Length == 0)
				return new Bounds(Vector3.zero, Vector3.zero);
			var corners = new Vector3[4];
			Bounds bounds = default(Bounds);
			bool first = true;
			foreach (RectTransform rect in rects)
			{
				rect.GetWorldCorners(corners);
				foreach (Vector3 corner in corners)
				{
					Vector3 local = root.InverseTransformPoint(corner);
					if (first)
						bounds = new Bounds(local, Vector3.zero);
					else
						bounds.Encapsulate(local);
					first = false;
				}
			}
			return bounds;
		}

		static float Dot(Vector3 a, Vector3 b) { return a.x * b.x + a.y * b.y + a.z * b.z; }
	}
}
