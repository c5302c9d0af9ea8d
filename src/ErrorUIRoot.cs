using UnityEngine;
using UnityEngine.UI;

using Alsanor;
using Alsanor.Coroutines;
using Alsanor.Logging;
using Alsanor.Wui;
using Alsanor.Wui.SceneOrchestrator;

using FyberPlugin;

using PearlsPeril;
using PearlsPeril.Logging;
using PearlsPeril.Settings;
using PearlsPeril.Settings.Networking;
using PearlsPeril.Shared;
using IO = PearlsPeril.IO;
using PearlsPeril.IO;
using PearlsPeril.Losers;
using PearlsPeril.Island;
using PearlsPeril.Acquisitions;
using PearlsPeril.Journal.Networking;
using PearlsPeril.GameState;
using PearlsPeril.GameState.Networking;

using Stores;

/// <summary>
/// Scene root that exposes the server error panel through errorPanel, which is set from outside
/// this class.
/// </summary>
public class ErrorUIRoot : ABaseSceneRoot {
	public PanelServerError errorPanel;

	public ErrorUIRoot() {}
}
