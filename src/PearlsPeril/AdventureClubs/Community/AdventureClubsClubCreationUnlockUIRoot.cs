using MinMVC;
using Plugins.PearlPeril;
using UnityEngine;
using UnityEngine.UI;
using TransitionComplete = Plugins.PearlPeril.TransitionComplete;

namespace PearlsPeril.AdventureClubs.Community {
	/// <summary>
	/// Adds nothing to ASceneRoot; exists as a distinct root type.
	/// </summary>
	public class AdventureClubsClubCreationUnlockUIRoot : ASceneRoot {
	}
}
