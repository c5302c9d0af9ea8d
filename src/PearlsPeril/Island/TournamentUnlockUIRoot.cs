/*
 * Scene root subclass whose only member is a constructor calling ASceneRoot's.
 */
using UnityEngine;

namespace PearlsPeril.Island
{
    public class TournamentUnlockUIRoot : ASceneRoot
    {
        public TournamentUnlockUIRoot() : base()
        {
        }
    }
}
