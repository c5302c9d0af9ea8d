/*
 * Declares local preference storage: device and Facebook auth records plus the current Auth, the
 * PlayerPrefsData, saving through a handler, JSON import, writing, and a notice before the app
 * goes inactive.
 */
namespace PearlsPeril.GameState
{
    using System;

    public interface IPlayerPrefsService
    {
        IAuthData DeviceAuth { get; }
        IAuthData FacebookAuth { get; }
        PlayerPrefsData Data { get; }

        IAuthData Auth { get; }
        bool ProcessPreferencePaneData();
        void UpdateAuth(IAuthData authData, string userId, string tokenId);
        /// <summary>
        /// auth defaults to null when omitted.
        /// </summary>
        void DeleteAuth(IAuthData auth = null);

        /// <summary>
        /// forceFlush defaults to false here but to true in WriteData.
        /// </summary>
        void Save(Action<PlayerPrefsData> handler, bool forceFlush = false);
        void ImportData(string json);
        void WriteData(bool forceFlush = true);

        void WillBecomeInactive();
    }
}
