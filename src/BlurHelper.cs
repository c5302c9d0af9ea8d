/*
 * Blurs a render texture in place with a shared material. The material is created on first use and
 * cached in a static field. A pass 0 blit copies the source into a same-sized temporary. Each
 * iteration then runs pass 1 and pass 2 into fresh temporaries, releasing the previous one each
 * time. Finally the result is copied back into the source. A missing shader falls back to a
 * magenta Standard material, so the effect shows up visibly wrong instead of failing.
 */
using UnityEngine;
using static PearlsPeril.Shared.PPAdapters;

public static class BlurHelper
{
	const string BLUR_SHADER_NAME = "Alsanor/Blur/FastBlur";

	/// <summary>
	/// Shared by every ApplyBlur call, and rebuilt only when it compares equal to null.
	/// </summary>
	static Material blurMaterial;

	static Material BlurMaterial
	{
		get
		{
			if (blurMaterial == null)
			{
				blurMaterial = CreateBlurMaterial();
			}

			return blurMaterial;
		}
	}

	static Material CreateBlurMaterial()
	{
		Material material;
		Shader shader = Shader.Find(BLUR_SHADER_NAME);

		if (shader == null)
		{
			Logs.Warn("Missing Shader in Build: " + BLUR_SHADER_NAME);
			
			// The fallback keeps ApplyBlur working with a valid material when the blur shader was
			// left out of the build.
			material = new Material(Shader.Find("Standard"));
			material.color = Color.magenta;
		}
		else
		{
			material = new Material(shader);
		}

		// HideAndDontSave hides the runtime-only material from the hierarchy and keeps it out of
		// saved scenes.
		material.hideFlags = HideFlags.HideAndDontSave;

		return material;
	}
		
	public static void ApplyBlur(RenderTexture source, int blurIterations = 2, float blurSize = 1.0f, int downSample = 0)
	{
		// This is 1 / 2^downSample, so downSample 0 gives 1 and 2 gives 0.25. The temporaries stay
		// at source size, so downSample only scales the sampling offsets.
		float widthMod = 1.0f / (1.0f * (1 << downSample));

		BlurMaterial.SetVector("_Parameter", new Vector2(blurSize * widthMod, -blurSize * widthMod));

		int width = source.width;
		int height = source.height;

		RenderTexture temp = RenderTexture.GetTemporary(width, height, 0, source.format);
		temp.filterMode = FilterMode.Bilinear;
		temp.wrapMode = TextureWrapMode.Clamp;

		// With blurIterations 0, only this pass 0 result is copied back into the source.
		Graphics.Blit(source, temp, BlurMaterial, 0);

		for (int i = 0; i < blurIterations; i++)
		{
			float iteration = (float)i;

			// The offset grows by the iteration index. With blurSize 1 and widthMod 1, iteration 0
			// uses (1,-1) and iteration 1 uses (2,-2).
			BlurMaterial.SetVector("_Parameter", new Vector4(blurSize * widthMod + iteration,
				-blurSize * widthMod - iteration, 0.0f, 0.0f));

			RenderTexture pass1 = RenderTexture.GetTemporary(width, height, 0, source.format);
			pass1.filterMode = FilterMode.Bilinear;
			Graphics.Blit(temp, pass1, BlurMaterial, 1);
			// The texture just read from is released at once, so at most two temporaries are held
			// at a time.
			RenderTexture.ReleaseTemporary(temp);
			temp = pass1;

			RenderTexture pass2 = RenderTexture.GetTemporary(width, height, 0, source.format);
			pass2.filterMode = FilterMode.Bilinear;
			Graphics.Blit(temp, pass2, BlurMaterial, 2);
			RenderTexture.ReleaseTemporary(temp);
			temp = pass2;
		}

		// Discarding first tells Unity the old contents need not be kept before they are
		// overwritten.
		source.DiscardContents();
		Graphics.Blit(temp, source);

		temp.DiscardContents();
		RenderTexture.ReleaseTemporary(temp);
	}
}
