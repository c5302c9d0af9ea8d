/*
 * LoadTexture runs LoadTextureRoutine on the injected runner and returns its Wooroutine. The
 * CachingMode flags decide whether a cached file may be read and whether a download is written
 * back. The decoded texture is the last value the routine yields.
 */
using System;
using System.Collections;
using System.IO;
using PearlsPeril.Backend;
using UnityEngine;
using Alsanor.Coroutines;
using Alsanor.MinMVC;

namespace PearlsPeril.Shared
{
	/// <summary>
	/// Downloads a texture, keeping its bytes in a file named after the url's hash when caching
	/// allows it.
	/// </summary>
	public class TextureDownloadService : ITextureDownloadService
	{
		[Inject] public IWooroutineRunner wooroutineRunner;

		public Wooroutine<Texture2D> LoadTexture(string url, CachingMode mode = CachingMode.ReadWrite)
		{
			return wooroutineRunner.StartWooroutine<Texture2D>(LoadTextureRoutine(url, mode));
		}

		private IEnumerator LoadTextureRoutine(string url, CachingMode mode)
		{
			string directory = Path.Combine(Application.persistentDataPath, "textures");
			// Each url has a fixed file path, so a second load with Read set finds the file from
			// the first load.
			string path = Path.Combine(directory, SignatureProvider.GetMd5Hash(url));
			byte[] bytes;
			if ((mode & CachingMode.Read) != 0 && File.Exists(path))
			{
				bytes = File.ReadAllBytes(path);
			}
			else
			{
				var www = new WWW(url);
				yield return www;
				if (www.error != null)
				{
					// A failed download throws and skips writing to the cache, so no broken file
					// is stored.
					throw new Exception(www.error);
				}
				bytes = www.bytes;
				if ((mode & CachingMode.Write) != 0)
				{
					// CreateDirectory does nothing if the folder already exists, so it is safe to
					// call on every write.
					Directory.CreateDirectory(directory);
					File.WriteAllBytes(path, bytes);
				}
			}
			// The 2x2 size is only a starting size, because LoadImage resizes the texture to the
			// image it decodes.
			var texture = new Texture2D(2, 2);
			texture.LoadImage(bytes);
			yield return texture;
		}
	}
}
