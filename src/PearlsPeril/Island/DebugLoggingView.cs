/*
 * Builds toggles that show and change the logging setup at run time. Log levels form one radio
 * group, each appender type gets its own toggle, and a few global switches sit in a third
 * container. Every toggle starts from the current setting and writes to it only when changed.
 * Injection in Awake makes logs available before Start renders the toggles.
 */
using PearlsPeril.Logging;
using PearlsPeril.Shared;
using System;
using UnityEngine;
using UnityEngine.UI;
using Alsanor.MinMVC;

namespace PearlsPeril.Island
{
    public class DebugLoggingView : ContextBehaviour
    {
        [Inject]
        public ILogs logs;

        [SerializeField]
        private Toggle togglePrefab;

        [SerializeField]
        private RectTransform toggleContainer;

        [SerializeField]
        private RectTransform appenderContainer;

        [SerializeField]
        private RectTransform othersContainer;

        private void Awake()
        {
            Context.Inject(this);
        }

        private void Start()
        {
            // Each render adds new toggles without removing old ones, so it runs once, from Start.
            RenderConfig();
        }

        private void RenderConfig()
        {
            SetLogLevels();
            SetAppenders();
            SetOthers();
        }

        private void SetOthers()
        {
            var stackTraceToggle = AddToggle(othersContainer, "StackTrace", logs.Config.AllStackTraces);
            stackTraceToggle.onValueChanged.AddListener((isOn) =>
            {
                logs.Config.AllStackTraces = isOn;
            });

            var unityLoggingToggle = AddToggle(othersContainer, "Unity Logging", Debug.unityLogger.logEnabled);
            unityLoggingToggle.onValueChanged.AddListener((isOn) =>
            {
                Debug.unityLogger.logEnabled = isOn;
            });

            // On only when MinSeverity is NotSet. Switching off sets Silent and switching on sets
            // NotSet, so any other severity shows as off.
            var utilsLoggingToggle = AddToggle(othersContainer, "Alsanor Utils Logging", Alsanor.Utils.Log.MinSeverity == Alsanor.Utils.SeverityId.NotSet);
            utilsLoggingToggle.onValueChanged.AddListener((isOn) =>
            {
                Alsanor.Utils.Log.MinSeverity = isOn ? Alsanor.Utils.SeverityId.NotSet : Alsanor.Utils.SeverityId.Silent;
            });
        }

        private void SetAppenders()
        {
            SetAppenderToggle<ConsoleAppender>();
            SetAppenderToggle<ServerAppender>();
            SetAppenderToggle<FileAppender>();
        }

        private void SetLogLevels()
        {
            // The shared group makes the level toggles mutually exclusive.
            var toggleGroup = toggleContainer.gameObject.EnsureComponent<ToggleGroup>();

            foreach (var logLevel in (LogLevel[])Enum.GetValues(typeof(LogLevel)))
            {
                var toggle = AddToggle(toggleContainer, logLevel.ToString(), logLevel == logs.Config.LogLevel);
                toggle.group = toggleGroup;
                // Each loop pass captures its own logLevel, so every toggle sets its own level.
                toggle.onValueChanged.AddListener((isOn) =>
                {
                    // Only the toggle turned on writes the level. The one the group switches off
                    // is ignored, so a change from Info to Error writes Error once.
                    if (isOn) { logs.Config.LogLevel = logLevel; }
                });
            }
        }

        private Toggle AddToggle(Transform container, string text, bool isOn)
        {
            Toggle toggle = Instantiate(togglePrefab);
            toggle.GetComponentInChildren<Text>().text = text;
            toggle.transform.SetParent(container, false);
            // isOn is set before any listener is attached, so this start-up value writes no
            // config.
            toggle.isOn = isOn;

            return toggle;
        }

        private void SetAppenderToggle<T>() where T: ILogAppender
        {
            // Labelled with the type name, e.g. "ConsoleAppender". It starts ticked when that
            // appender is present.
            var toggle = AddToggle(appenderContainer, typeof(T).Name, logs.HasAppender<T>());
            toggle.onValueChanged.AddListener((isOn) =>
            {
                if (isOn) { logs.AddAppender<T>(); }
                else { logs.RemoveAppender<T>(); }
            });
        }
    }
}
