// Stand-in for the Unity engine: Image and Text, graphics that keep their content and draw nothing.
namespace UnityEngine.UI
{
	/// <summary>
	/// Type, the fill settings and preserveAspect are only stored: the mesh stays the inherited
	/// rectangle, while Unity builds sliced, tiled and filled meshes from them.
	/// </summary>
	public class Image : MaskableGraphic
	{
		public enum Type
		{
			Simple,
			Sliced,
			Tiled,
			Filled
		}

		public enum FillMethod
		{
			Horizontal,
			Vertical,
			Radial90,
			Radial180,
			Radial360
		}

		public enum OriginHorizontal { Left, Right }

		public enum OriginVertical { Bottom, Top }

		public enum Origin90 { BottomLeft, TopLeft, TopRight, BottomRight }

		public enum Origin180 { Bottom, Left, Top, Right }

		public enum Origin360 { Bottom, Right, Top, Left }

		[SerializeField]
		private Sprite m_Sprite;

		private Sprite m_OverrideSprite;

		[SerializeField]
		private Type m_Type = Type.Simple;

		[SerializeField]
		private bool m_PreserveAspect;

		[SerializeField]
		private FillMethod m_FillMethod = FillMethod.Radial360;

		[Range(0, 1)]
		[SerializeField]
		private float m_FillAmount = 1f;

		[SerializeField]
		private bool m_FillClockwise = true;

		[SerializeField]
		private int m_FillOrigin;

		public Sprite sprite
		{
			get { return m_Sprite; }
			set
			{
				if (m_Sprite == value)
					return;
				m_Sprite = value;
				SetAllDirty();
			}
		}

		public Sprite overrideSprite
		{
			get { return activeSprite; }
			set
			{
				if (m_OverrideSprite == value)
					return;
				m_OverrideSprite = value;
				SetAllDirty();
			}
		}

		private Sprite activeSprite { get { return m_OverrideSprite != null ? m_OverrideSprite : m_Sprite; } }

		public Type type { get { return m_Type; } set { m_Type = value; SetVerticesDirty(); } }

		public bool preserveAspect { get { return m_PreserveAspect; } set { m_PreserveAspect = value; SetVerticesDirty(); } }

		public FillMethod fillMethod { get { return m_FillMethod; } set { m_FillMethod = value; m_FillOrigin = 0; SetVerticesDirty(); } }

		public float fillAmount
		{
			get { return m_FillAmount; }
			set
			{
				float clamped = Mathf.Clamp01(value);
				if (m_FillAmount == clamped)
					return;
				m_FillAmount = clamped;
				SetVerticesDirty();
			}
		}

		public bool fillClockwise { get { return m_FillClockwise; } set { m_FillClockwise = value; SetVerticesDirty(); } }

		public int fillOrigin { get { return m_FillOrigin; } set { m_FillOrigin = value; SetVerticesDirty(); } }

		/// <summary>
		/// Null when there is no sprite, while Unity falls back to the material's texture and then
		/// to a white one.
		/// </summary>
		public override Texture mainTexture { get { return activeSprite != null ? activeSprite.texture : null; } }

		// The size the sprite has in canvas units, at the canvas's default 100 reference pixels
		// per unit.
		public override void SetNativeSize()
		{
			if (activeSprite == null)
				return;
			Vector3 size = activeSprite.bounds.size * 100f;
			rectTransform.anchorMax = rectTransform.anchorMin;
			rectTransform.sizeDelta = new Vector2(size.x, size.y);
		}
	}

	/// <summary>
	/// Gets the inherited rectangle mesh, not the quad per character that Unity's Text builds.
	/// </summary>
	public class Text : MaskableGraphic
	{
		[SerializeField]
		protected string m_Text = string.Empty;

		[SerializeField]
		private Font m_Font;

		[SerializeField]
		private int m_FontSize = 14;

		[SerializeField]
		private TextAnchor m_Alignment = TextAnchor.UpperLeft;

		[SerializeField]
		private bool m_RichText = true;

		public virtual string text
		{
			get { return m_Text; }
			set
			{
				value = value ?? string.Empty;
				if (m_Text == value)
					return;
				m_Text = value;
				SetVerticesDirty();
			}
		}

		public Font font { get { return m_Font; } set { m_Font = value; SetAllDirty(); } }

		public int fontSize { get { return m_FontSize; } set { m_FontSize = value; SetVerticesDirty(); } }

		public TextAnchor alignment { get { return m_Alignment; } set { m_Alignment = value; SetVerticesDirty(); } }

		public bool supportRichText { get { return m_RichText; } set { m_RichText = value; SetVerticesDirty(); } }
	}
}
