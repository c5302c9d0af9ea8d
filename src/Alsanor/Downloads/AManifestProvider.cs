/*
 * Abstract contract for fetching a manifest entry by URL and version mode.
 */
using PearlsPeril.Shared;
using UnityEngine;
using Alsanor.Coroutines;

namespace Alsanor.Downloads
{
    public abstract class AManifestProvider
    {
        public abstract Wooroutine<IManifestEntry> GetManifestEntry(string url, AssetVersionMode assetVersionMode);
    }
}
