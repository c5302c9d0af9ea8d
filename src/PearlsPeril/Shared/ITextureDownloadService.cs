/*
 * Declares texture loading by URL as a coroutine, with ReadWrite caching by default.
 */
using Alsanor.Coroutines;
using UnityEngine;

namespace PearlsPeril.Shared
{
    public interface ITextureDownloadService
    {

        Wooroutine<Texture2D> LoadTexture(string url, CachingMode mode = CachingMode.ReadWrite);

    }
}
