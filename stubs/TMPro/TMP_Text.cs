// Stand-in for TextMeshPro: TMP_Text and its UI and world-space kinds, which keep their text and style; nothing is drawn.
using System.Globalization;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
	public abstract class TMP_Text : MaskableGraphic
	{
		[SerializeField]
		protected string m_text = string.Empty;

		[SerializeField]
		protected TMP_FontAsset m_fontAsset;

		[SerializeField]
		protected Material m_sharedMaterial;

		[SerializeField]
		protected float m_fontSize = 36f;

		[SerializeField]
		protected TMP_SpriteAsset m_spriteAsset;

		public virtual string text
		{
			get { return m_text; }
			set
			{
				if (m_text == value)
					return;
				m_text = value ?? string.Empty;
				SetVerticesDirty();
			}
		}

		public TMP_FontAsset font
		{
			get { return m_fontAsset; }
			set
			{
				if (m_fontAsset == value)
					return;
				m_fontAsset = value;
				SetAllDirty();
			}
		}

		public virtual Material fontSharedMaterial
		{
			get { return m_sharedMaterial != null ? m_sharedMaterial : m_fontAsset != null ? m_fontAsset.material : null; }
			set
			{
				m_sharedMaterial = value;
				SetMaterialDirty();
			}
		}

		public float fontSize
		{
			get { return m_fontSize; }
			set
			{
				m_fontSize = value;
				SetVerticesDirty();
			}
		}

		public float alpha
		{
			get { return color.a; }
			set
			{
				Color c = color;
				c.a = value;
				color = c;
			}
		}

		// The face colour multiplies the vertex colour in the text shader; it is kept with the text.
		public Color32 faceColor { get; set; } = new Color32(255, 255, 255, 255);

		public TMP_SpriteAsset spriteAsset { get { return m_spriteAsset; } set { m_spriteAsset = value; } }

		public void SetText(string text) { this.text = text; }

		public void SetText(string text, float arg0) { SetText(text, arg0, 0f, 0f); }

		public void SetText(string text, float arg0, float arg1) { SetText(text, arg0, arg1, 0f); }

		// {n} takes the n-th number, {n:d} the n-th number with d decimals.
		public void SetText(string text, float arg0, float arg1, float arg2)
		{
			float[] args = { arg0, arg1, arg2 };
			this.text = Regex.Replace(text, @"\{([0-2])(?::(\d))?\}", m =>
			{
				float value = args[m.Groups[1].Value[0] - '0'];
				int decimals = m.Groups[2].Success ? m.Groups[2].Value[0] - '0' : 0;
				return value.ToString("F" + decimals, CultureInfo.InvariantCulture);
			});
		}
	}

	public class TextMeshProUGUI : TMP_Text
	{
	}

	public class TextMeshPro : TMP_Text
	{
	}
}
