/*
 * Declares a scene root with no members of its own beyond ASceneRoot.
 */
using MinMVC;
using UnityEngine;
using UnityEngine.UI;

namespace PearlsPeril.AdventureClubs.Community {
	public class AdventureClubsClubCreationUnlockUIRoot : ASceneRoot {
	}
}
