/*
 * Scene root subclass whose only member is a constructor calling ASceneRoot's.
 */
using UnityEngine;

namespace PearlsPeril.Island
{
    public class TournamentRewardsUIRoot : ASceneRoot
    {
        public TournamentRewardsUIRoot() : base()
        {
        }
    }
}
