/*
 * Declares a popup scene root that adds nothing to ABaseSceneRoot.
 */
using Alsanor.Coroutines;
using Alsanor.Signals;
using UnityEngine;
using UnityEngine.UI;
using PearlsPeril.Shared;
using Alsanor.UnityFramework;
using PearlsPeril.GameState;

namespace PearlsPeril.Island
{
	public class PrestigeExplanationPopupRoot : ABaseSceneRoot
	{
	}
}
