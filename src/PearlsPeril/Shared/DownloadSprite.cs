using System.Collections;
using UnityEngine;
using Alsanor.Coroutines;
using Alsanor.MinMVC;
using Alsanor.UnityFramework;

namespace PearlsPeril.Shared
{
/// <summary>
/// Wraps a downloaded texture as a sprite, falling back to a caller-supplied sprite.
/// </summary>
public class DownloadSprite
    {
        [Inject] public IWooroutineRunner runner;
        [Inject] public ITextureDownloadService textureDownloadService;

        /// <summary>
        /// Loads a sprite from a url using the implementation of the ITextureDownloadService (<see cref="PearlsPeril.Shared.ITextureDownloadService"/>) 
        /// </summary>
        /// <param name="url">the url to the image</param>
        /// <param name="sprite">[optional] a default sprite <see cref="UnityEngine.Sprite"/>, used if loading from url fails</param>
        /// <returns>a WooTask that yields a <see cref="UnityEngine.Sprite"/></returns>
        public Wooroutine<Sprite> Execute(string url, Sprite sprite = default(Sprite)) {
            return runner.StartWooroutine<Sprite>(LoadRoutine(url, sprite));
        }

        private IEnumerator LoadRoutine(string url, Sprite sprite) {
            // ReadWrite caching lets a repeated url be served from the cache and stores fresh
            // downloads.
            Wooroutine<Texture2D> loadRoutine = textureDownloadService.LoadTexture(url, CachingMode.ReadWrite);
            yield return loadRoutine;

            // A failed load or a null texture both fall through to the default sprite, which may
            // itself be null.
            if (!loadRoutine.HasError && loadRoutine.ReturnValue != null) {
                Texture2D texture = loadRoutine.ReturnValue;
                // The rect covers the whole texture, and pivot 0.5/0.5 centres it.
                Rect rect = new Rect(0, 0, texture.width, texture.height);
                Vector2 pivot = new Vector2(0.5f, 0.5f);
                // At 1 pixel per unit, a 256x128 texture becomes a sprite 256x128 units in size.
                sprite = Sprite.Create(texture, rect, pivot, 1f);
            }
            // The last yielded value becomes the routine's return value.
            yield return sprite;
        }
    }
}
