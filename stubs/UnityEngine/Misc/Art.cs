// Stand-in for the Unity engine: textures, sprites, materials and shaders. Nothing is drawn; sizes, pixels the
// game writes and material values are kept so that the game can read them back.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum RenderTextureFormat
	{
		ARGB32 = 0,
		Depth = 1,
		ARGBHalf = 2,
		Default = 7,
	}

	public struct RenderBuffer
	{
	}

	public class Texture : Object
	{
		public int width { get; protected set; }

		public int height { get; protected set; }

		public FilterMode filterMode { get; set; } = FilterMode.Bilinear;

		public TextureWrapMode wrapMode { get; set; }
	}

	public class Texture2D : Texture
	{
		static Texture2D white;
		Color32[] pixels;
		readonly TextureFormat format;

		// A blank texture (art is not shipped) is 2 pixels square.
		Texture2D() : this(2, 2) { }

		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
		{
			format = textureFormat;
			Resize(width, height);
		}

		public static Texture2D whiteTexture
		{
			get
			{
				if (white == null)
				{
					white = new Texture2D(4, 4) { name = "UnityWhite" };
					for (int i = 0; i < white.pixels.Length; i++)
						white.pixels[i] = new Color32(255, 255, 255, 255);
				}
				return white;
			}
		}

		void Resize(int w, int h)
		{
			width = w;
			height = h;
			pixels = new Color32[Math.Max(0, w * h)];
		}

		int Wrap(int value, int size)
		{
			if (wrapMode == TextureWrapMode.Repeat)
				return ((value % size) + size) % size;
			return Mathf.Clamp(value, 0, size - 1);
		}

		public void SetPixel(int x, int y, Color color)
		{
			if (pixels.Length > 0)
				pixels[Wrap(y, height) * width + Wrap(x, width)] = color;
		}

		public void Apply(bool updateMipmaps) { }

		/// <summary>
		/// Unity's raw data for a texture made with a mip chain also holds every smaller mip level
		/// after the full-size one. This stub ignores mipChain and returns only the full-size
		/// pixels: for example, 4 x 4 pixels x 4 bytes gives 64 bytes for a 4 by 4 RGBA32 texture.
		/// </summary>
		public byte[] GetRawTextureData()
		{
			int size = format == TextureFormat.Alpha8 ? 1 : format == TextureFormat.RGB24 ? 3 : 4;
			var data = new byte[pixels.Length * size];
			for (int i = 0; i < pixels.Length; i++)
			{
				Color32 p = pixels[i];
				byte[] bytes = format == TextureFormat.Alpha8 ? new[] { p.a } : format == TextureFormat.RGB24 ? new[] { p.r, p.g, p.b } : format == TextureFormat.ARGB32 ? new[] { p.a, p.r, p.g, p.b } : new[] { p.r, p.g, p.b, p.a };
				bytes.CopyTo(data, i * size);
			}
			return data;
		}

		// Reads the size from a PNG or JPEG header; the pixels stay blank, since nothing decodes or draws them.
		public bool LoadImage(byte[] data)
		{
			if (data == null || data.Length < 24)
				return false;
			if (data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G')
			{
				Resize(BigEndian(data, 16, 4), BigEndian(data, 20, 4));
				return true;
			}
			if (data[0] != 0xFF || data[1] != 0xD8)
				return false;
			for (int i = 2; i + 9 < data.Length;)
			{
				if (data[i] != 0xFF)
					return false;
				byte marker = data[i + 1];
				if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
				{
					Resize(BigEndian(data, i + 7, 2), BigEndian(data, i + 5, 2));
					return true;
				}
				i += 2 + BigEndian(data, i + 2, 2);
			}
			return false;
		}

		static int BigEndian(byte[] data, int offset, int count)
		{
			int value = 0;
			for (int i = 0; i < count; i++)
				value = (value << 8) | data[offset + i];
			return value;
		}
	}

	public class RenderTexture : Texture
	{
		// A blank render texture (a scene's placeholder) is 256 pixels square.
		RenderTexture() : this(256, 256, 0, RenderTextureFormat.Default) { }

		public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
		{
			this.width = width;
			this.height = height;
			this.format = format;
		}

		public RenderTextureFormat format { get; set; }

		public RenderBuffer colorBuffer { get { return new RenderBuffer(); } }

		public RenderBuffer depthBuffer { get { return new RenderBuffer(); } }

		/// <summary>
		/// Unity hands back a released temporary texture of matching size and format from a pool.
		/// This stub makes a new one on every call, and ReleaseTemporary destroys it.
		/// </summary>
		public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format)
		{
			return new RenderTexture(width, height, depthBuffer, format);
		}

		public static void ReleaseTemporary(RenderTexture temp) { Destroy(temp); }

		public void DiscardContents() { }
	}

	public sealed class Sprite : Object
	{
		static Texture2D placeholderAtlas;

		// A blank sprite (art is not shipped) sits on one blank atlas, 100 pixels square at 100 pixels per unit.
		Sprite()
		{
			texture = placeholderAtlas ?? (placeholderAtlas = new Texture2D(256, 256) { name = "PlaceholderAtlas" });
			rect = new Rect(0f, 0f, 100f, 100f);
			pivot = new Vector2(50f, 50f);
			pixelsPerUnit = 100f;
		}

		public Texture2D texture { get; private set; }

		// Sprites are not split into colour and alpha textures.
		public Texture2D associatedAlphaSplitTexture { get { return null; } }

		Rect rect;
		Vector2 pivot;
		float pixelsPerUnit;

		public Bounds bounds
		{
			get
			{
				Vector2 size = rect.size / pixelsPerUnit;
				Vector2 center = (rect.size * 0.5f - pivot) / pixelsPerUnit;
				return new Bounds(center, size);
			}
		}

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) { return Create(texture, rect, pivot, 100f); }

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
		{
			if (texture == null)
				throw new ArgumentNullException(nameof(texture));
			return new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit = pixelsPerUnit };
		}
	}

	public class Shader : Object
	{
		static readonly Dictionary<string, int> ids = new Dictionary<string, int>();

		Shader() { }

		/// <summary>
		/// Unity's Shader.Find returns null for a name it does not know. This stub always returns a
		/// new shader with that name, so a null check after it never fires.
		/// </summary>
		public static Shader Find(string name) { return new Shader { name = name }; }

		public static int PropertyToID(string name)
		{
			lock (ids)
			{
				if (!ids.TryGetValue(name, out int id))
					ids[name] = id = ids.Count + 1;
				return id;
			}
		}

		public static void SetGlobalFloat(string name, float value) { }

		public static void EnableKeyword(string keyword) { }
	}

	public class Material : Object
	{
		internal readonly Dictionary<int, object> values = new Dictionary<int, object>();

		Material() { }

		public Material(Shader shader) { this.shader = shader; }

		public Material(Material source)
		{
			shader = source.shader;
			name = source.name;
			foreach (KeyValuePair<int, object> pair in source.values)
				values[pair.Key] = pair.Value;
		}

		public Shader shader { get; set; }

		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }

		public Texture mainTexture { get { return values.TryGetValue(Shader.PropertyToID("_MainTex"), out object value) ? value as Texture : null; } set { values[Shader.PropertyToID("_MainTex")] = value; } }

		public void SetFloat(string name, float value) { values[Shader.PropertyToID(name)] = value; }

		public float GetFloat(string name) { return values.TryGetValue(Shader.PropertyToID(name), out object value) && value is float f ? f : 0f; }

		public void SetColor(string name, Color value) { SetColor(Shader.PropertyToID(name), value); }

		public void SetColor(int nameID, Color value) { values[nameID] = value; }

		Color GetColor(string name) { return values.TryGetValue(Shader.PropertyToID(name), out object value) && value is Color c ? c : Color.white; }

		public void SetVector(string name, Vector4 value) { values[Shader.PropertyToID(name)] = value; }

		public void SetTexture(string name, Texture value) { values[Shader.PropertyToID(name)] = value; }

		public void SetInt(string name, int value) { values[Shader.PropertyToID(name)] = value; }
		public void EnableKeyword(string keyword) { }

		public void DisableKeyword(string keyword) { }
	}

	public sealed class MaterialPropertyBlock
	{
		internal readonly Dictionary<int, object> values = new Dictionary<int, object>();

		public void SetFloat(string name, float value) { values[Shader.PropertyToID(name)] = value; }
	}

	public class Font : Object
	{
	}

	public static class Graphics
	{
		/// <summary>
		/// Unity copies the source into the destination, through the material's pass in the second
		/// overload. Both overloads here leave the destination untouched.
		/// </summary>
		public static void Blit(Texture source, RenderTexture dest) { }

		public static void Blit(Texture source, RenderTexture dest, Material mat, int pass) { }
	}
}
