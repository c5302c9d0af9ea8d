/*
 * Subclasses ASceneRoot and overrides Go with an empty body, so the base Go does not run.
 */
using UnityEngine;

namespace PearlsPeril.Island
{
    public class TournamentMainPopupUIRoot : ASceneRoot
    {
        public TournamentMainPopupUIRoot() : base()
        {
        }

        protected override void Go()
        {
        }
    }
}
