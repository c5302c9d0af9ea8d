/*
 * Declares a scene root with no members of its own beyond ASceneRoot.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PearlsPeril.AdventureClubs.Community {
	public class AdventureClubsConnectToFacebookPopupRoot : ASceneRoot {
	}
}
