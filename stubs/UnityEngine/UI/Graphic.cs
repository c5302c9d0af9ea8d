// Stand-in for the Unity engine: Graphic and MaskableGraphic, the visible UI elements; they keep their state and draw nothing.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public enum CanvasUpdate
	{
		Prelayout = 0,
		Layout = 1,
		PostLayout = 2,
		PreRender = 3,
		LatePreRender = 4,
		MaxUpdateValue = 5
	}

	public interface ICanvasElement
	{
		void Rebuild(CanvasUpdate executing);

		Transform transform { get; }

		void LayoutComplete();

		void GraphicUpdateComplete();

		bool IsDestroyed();
	}

	// Holds the vertices a graphic would draw; the stand-in draws none, so it only counts them.
	public class VertexHelper : System.IDisposable
	{
		private readonly List<Vector3> m_Positions = new List<Vector3>();
		private readonly List<Color32> m_Colors = new List<Color32>();
		private readonly List<int> m_Indices = new List<int>();

		public int currentVertCount { get { return m_Positions.Count; } }

		public int currentIndexCount { get { return m_Indices.Count; } }

		public void Clear()
		{
			m_Positions.Clear();
			m_Colors.Clear();
			m_Indices.Clear();
		}

		/// <summary>
		/// uv0 is dropped in this stub; Unity's VertexHelper stores it with the vertex.
		/// </summary>
		public void AddVert(Vector3 position, Color32 color, Vector2 uv0)
		{
			m_Positions.Add(position);
			m_Colors.Add(color);
		}

		public void AddTriangle(int idx0, int idx1, int idx2)
		{
			m_Indices.Add(idx0);
			m_Indices.Add(idx1);
			m_Indices.Add(idx2);
		}

		public void Dispose() { Clear(); }
	}

	[DisallowMultipleComponent]
	[RequireComponent(typeof(RectTransform))]
	public abstract class Graphic : UIBehaviour, ICanvasElement
	{
		private static Material s_DefaultMaterial;

		[SerializeField]
		protected Material m_Material;

		[SerializeField]
		private Color m_Color = Color.white;

		[SerializeField]
		private bool m_RaycastTarget = true;

		public virtual Color color
		{
			get { return m_Color; }
			set
			{
				if (m_Color == value)
					return;
				m_Color = value;
				SetVerticesDirty();
			}
		}

		public virtual bool raycastTarget { get { return m_RaycastTarget; } set { m_RaycastTarget = value; } }

		public RectTransform rectTransform { get { return (RectTransform)transform; } }

		public Canvas canvas { get { return GetComponentInParent<Canvas>(); } }

		public virtual Material defaultMaterial
		{
			get { return s_DefaultMaterial ?? (s_DefaultMaterial = (Material)Placeholders.Asset(typeof(Material), "Default UI Material")); }
		}

		public virtual Material material
		{
			get { return m_Material != null ? m_Material : defaultMaterial; }
			set
			{
				if (m_Material == value)
					return;
				m_Material = value;
				SetMaterialDirty();
			}
		}

		/// <summary>
		/// Null in this stub, while Unity's Graphic returns a white texture here.
		/// </summary>
		public virtual Texture mainTexture { get { return null; } }

		public virtual void SetAllDirty()
		{
			SetVerticesDirty();
			SetMaterialDirty();
		}

		// Nothing is drawn, so a dirty graphic rebuilds at once: its mesh and material hooks run
		// when they would before the next render.
		public virtual void SetVerticesDirty()
		{
			if (IsActive())
				UpdateGeometry();
		}

		public virtual void SetMaterialDirty()
		{
			if (IsActive())
				UpdateMaterial();
		}

		/// <summary>
		/// Both hooks run on every PreRender call, while Unity redoes only the geometry or the
		/// material that was marked dirty.
		/// </summary>
		public virtual void Rebuild(CanvasUpdate update)
		{
			if (update != CanvasUpdate.PreRender)
				return;
			UpdateGeometry();
			UpdateMaterial();
		}

		public virtual void LayoutComplete() { }

		public virtual void GraphicUpdateComplete() { }

		protected virtual void UpdateMaterial() { }

		/// <summary>
		/// The vertices are thrown away when the helper is disposed; Unity copies them into a mesh
		/// for the canvas renderer.
		/// </summary>
		protected virtual void UpdateGeometry()
		{
			using (var vh = new VertexHelper())
				OnPopulateMesh(vh);
		}

		protected virtual void OnPopulateMesh(VertexHelper vh)
		{
			vh.Clear();
			Rect r = rectTransform.rect;
			Color32 c = color;
			vh.AddVert(new Vector3(r.xMin, r.yMin), c, new Vector2(0f, 0f));
			vh.AddVert(new Vector3(r.xMin, r.yMax), c, new Vector2(0f, 1f));
			vh.AddVert(new Vector3(r.xMax, r.yMax), c, new Vector2(1f, 1f));
			vh.AddVert(new Vector3(r.xMax, r.yMin), c, new Vector2(1f, 0f));
			vh.AddTriangle(0, 1, 2);
			vh.AddTriangle(2, 3, 0);
		}

		public virtual void SetNativeSize() { }

		protected override void OnEnable()
		{
			base.OnEnable();
			SetAllDirty();
		}
	}

	public abstract class MaskableGraphic : Graphic
	{
	}
}
