/*
 * Declares the booster token feature: its config and active flag, and whether a token or an energy
 * boost is running. It also gives the running token's type and timer, looks up token amount and
 * type from a Resource, activates tokens and registers timer listeners. Activation and unlimited
 * energy are announced through two PPSignal properties.
 */
namespace PearlsPeril.BoosterTokens
{
    using GameState;
    using System;
    using System.Collections.Generic;
    using Alsanor.Signals;

    public interface IBoosterTokenService
    {
        BoosterTokenConfig Config { get; }

        bool IsFeatureActive { get; }

        bool HasActiveToken { get; }
        bool HasNonUnlimitedEnergyBoosterRunning { get; }
        bool HasUnlimitedEnergyRunning { get; }

        BoosterTokenType ActiveTokenType { get; }
        TimeSpan TokenTimeLeft { get; }
        DateTime TokenTimerFinishedAt { get; }

        bool IsTokenAvailable( Resource resource );
        int GetTokenAmount( Resource resource );
        BoosterTokenType GetBoosterTokenTypeFromResource( Resource resource );
        bool IsTokenOfTypeActive( BoosterTokenType tokenType );
        BoosterTokenConfigEntry GetBoosterTokenConfigEntry( string tokenId );

        void ActivateToken( Resource resource );

        /// <summary>
        /// tickHandler receives the remaining TimeSpan on each tick and finishedHandler takes no
        /// argument; the IDisposable values are handed back to the caller.
        /// </summary>
        IEnumerable<IDisposable> AddTimerListeners( Action<TimeSpan> tickHandler, Action finishedHandler );

        void ForceTokenTimerUpdate();

        PPSignal OnBoosterTokenActivatedSignal { get; }
        PPSignal OnUnlimitedEnergyActivatedSignal { get; }
    }
}
