/*
 * Declares loading of island item assets: sprites by id and level, connectable sprites, offsets,
 * animation frames, sprite pairs, asset bundle loading and config lookups. Async loads yield a
 * SpritePair through a Wooroutine or run as a Unity Coroutine. Finished loading and load progress
 * are reported through two signals, with IsReady and Reset alongside.
 */
namespace PearlsPeril.Island
{
    using GameState;
    using Alsanor.Coroutines;
    using Alsanor.Downloads;
    using Alsanor.Signals;
    using UnityEngine;

    public interface IIsoLoaderService
    {
        bool IsItemConnectable(IsoItemConfig isoItemConfig);
        Sprite GetSpriteForConnectable(string id, int connectionValue);
        Sprite GetSprite(string id, int level);
        Vector3 GetSpriteOffset(string spriteName);
        Sprite[] GetAnimationFrames(string id, int level);
        /// <summary>
        /// Reports success as a bool and hands the config back through the out parameter.
        /// </summary>
        bool TryGetConfigById(string isoItemId, out IsoItemConfig isoItemConfig);
        /// <summary>
        /// level defaults to 0 here and in GetSpritePair, while GetPreviewSprites requires it.
        /// </summary>
        Wooroutine<SpritePair> LoadSpritePair(string spriteName, int level = 0);
        SpritePair GetSpritePair(string id, int level = 0);
        Wooroutine<SpritePair> GetPreviewSprites(IsoItemConfig config, int level);
        void LoadBundles();
        Coroutine LoadBundlesForGameData( IsoGameData data );
        void DispatchFinishedLoadingIso();
        bool HasItemConfig(string toString);
        void Reset();
        bool IsReady { get; }
        PPSignal FinishedLoadingIso { get; }
        PPSignal<LoadProgress> OnLoadProgressUpdated { get; }
    }
}
