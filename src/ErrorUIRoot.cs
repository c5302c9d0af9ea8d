/*
 * Scene root that only holds a public reference to a server error panel for other code to use.
 */
using UnityEngine;
using UnityEngine.UI;

using Alsanor;
using Alsanor.Coroutines;

using FyberPlugin;

using PearlsPeril;
using PearlsPeril.Logging;
using PearlsPeril.Shared;
using PearlsPeril.Island;
using PearlsPeril.GameState;


public class ErrorUIRoot : ABaseSceneRoot {
	public PanelServerError errorPanel;

	public ErrorUIRoot() {}
}
