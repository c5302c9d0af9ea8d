using PearlsPeril.HOScene;
using UnityEngine;

namespace PearlsPeril.Tournament.Game
{
    /// <summary>
    /// Hint controller that reports its game type as Tournament and otherwise keeps all base
    /// behaviour.
    /// </summary>
    public class TournamentHOSceneHintController : HoSceneHintController
    {
        public override HOSceneType GameType
        {
            get
            {
                return HOSceneType.Tournament;
            }
        }
    }
}
