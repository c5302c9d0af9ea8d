/*
 * Declares the unlock popup's scene root, which adds nothing to its base class.
 */
using Alsanor.MinMVC;
using UnityEngine.UI;
using Alsanor.Coroutines;
using PearlsPeril.Shared;
using DG.Tweening;
using PearlsPeril.Tournament.Shop;

namespace PearlsPeril.Tournament
{
	public class TournamentUnlockUIRoot : ABaseSceneRoot
	{
		
	}
}
