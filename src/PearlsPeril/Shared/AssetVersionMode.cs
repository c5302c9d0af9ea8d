/*
 * Chooses whether server or bundled asset versions take precedence, or forces the bundled
 * manifest.
 */
namespace PearlsPeril.Shared
{
    public enum AssetVersionMode
    {
        UseServerVersionPrimarily,
        UseBundledVersionPrimarily,
        ForceBundledManifest
    }
}
