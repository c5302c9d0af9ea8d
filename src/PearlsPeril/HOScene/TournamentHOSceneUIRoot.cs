/*
 * Declares a scene UI root that adds nothing beyond AGameSceneUIRoot.
 */
using UnityEngine;
using PearlsPeril.Shared;

namespace PearlsPeril.HOScene
{
    public class TournamentHOSceneUIRoot : AGameSceneUIRoot
    {
        public TournamentHOSceneUIRoot() : base()
        {
        }
    }
}
