/*
 * Builds a checkbox for each variant of each A/B test in the config, plus a "default" box per
 * test. Boxes start ticked from the server's active assignment, or else from the locally saved
 * override. Ticking a box unticks the others in its test, like radio buttons. The Update button
 * gathers the ticked choices into the player prefs debug overrides and restarts the game. The
 * checkbox names carry the test and variant keys, and ToggleClicked uses them to find the group.
 */
using PearlsPeril.Config;
using PearlsPeril.GameState;
using PearlsPeril.GameStateServices;
using PearlsPeril.Shared;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Alsanor.MinMVC;

namespace PearlsPeril.Island
{
    public class DebugABTestsView : ContextBehaviour
    {
        [SerializeField]
        private Toggle checkBoxPrefab;

        [SerializeField]
        private Button reloadButtonPrefab;

        [SerializeField]
        private RectTransform content;

        [Inject]
        public IPlayerPrefsService playerPrefsService;

        [Inject]
        public IGameStateService gameStateService;

        [Inject]
        public IConfigService configService;

        /// <summary>
        /// Test key to (variant key to checkbox), with one "default" entry per test. It is filled
        /// in AddClientSideABTests and read by ReloadHandler and ToggleClicked.
        /// </summary>
        private Dictionary<string, Dictionary<string, Toggle>> toggles;

        /// <summary>
        /// Test "t" with variant "b" gives the name "t#b". ToggleClicked splits names on '#', so
        /// keys must not contain '#'.
        /// </summary>
        private const string nameFormat = "{0}#{1}";

        private void Start()
        {
            // Injection must run before the services are read below.
            Context.Inject(this);

            toggles = new Dictionary<string, Dictionary<string, Toggle>>();

            // Checkboxes are parented first, so the Update button lands after them in the content.
            AddClientSideABTests();
            AddUpdateButton();
        }

        private void AddUpdateButton()
        {
            Button reloadButton = Instantiate(reloadButtonPrefab);

            TMPro.TextMeshProUGUI label = reloadButton.gameObject.GetComponentInChildren<TMPro.TextMeshProUGUI>();
            label.text = "Update";

            reloadButton.onClick.AddListener(ReloadHandler);

            var transform = reloadButton.transform;
            transform.SetParent(content.transform, false);
        }

        private void ReloadHandler()
        {
            var serverABTests = gameStateService.GameData.ab_tests.ActiveTests();
            var allTests = new Dictionary<string, string>();

            // A test with several ticked boxes keeps the last one visited. A test with none ticked
            // gets no entry.
            foreach (var pair in toggles)
            {
                foreach (var checkbox in pair.Value)
                {
                    if (checkbox.Value.isOn)
                    {
                        var hasServerABTest = serverABTests.Keys.Contains(pair.Key);
                        // "default" is stored only for tests the server has active, so it can
                        // override the server's variant. For other tests, default simply means no
                        // override.
                        if (hasServerABTest || checkbox.Key != "default")
                        {
                            allTests[pair.Key] = checkbox.Key;
                        }
                    }
                }
            }

            playerPrefsService.Save(data =>
            {
                // Replaces the whole override dictionary, so overrides for tests not collected
                // above are dropped.
                data.debugInfo.abtests = allTests;
            }, false);

            // Restarts so the saved overrides take effect.
            BootstrapRoot.Restart();
        }

        private void AddClientSideABTests()
        {
            var abTestsConfig = configService.Get<ABTestsConfig>();
            var serverABTests = gameStateService.GameData.ab_tests.ActiveTests();

            foreach (var pair in abTestsConfig)
            {
                toggles[pair.Key] = new Dictionary<string, Toggle>();

                bool hasServerSideGroup = false;

                foreach (var test in pair.Value)
                {
                    // Ticked when the saved override for this test names this variant.
                    bool active = playerPrefsService.Data.debugInfo.abtests.ContainsKey(pair.Key) && playerPrefsService.Data.debugInfo.abtests[pair.Key] == test.Key;
                    bool hasServerABTest = serverABTests.Keys.Contains(pair.Key);

                    // A server assignment wins over a saved override. If the server gives test "t"
                    // variant "b" and "c" was saved, only "b" is ticked.
                    if (hasServerABTest)
                    {
                        bool serverABTest = serverABTests[pair.Key] == test.Key;
                        active = serverABTest;
                        if (serverABTest)
                        {
                            hasServerSideGroup = true;
                        }
                    }

                    string checkboxLabel = string.Format(nameFormat, pair.Key, test.Key);

                    Toggle checkbox = AddCheckBox(checkboxLabel, active, true);

                    toggles[pair.Key].Add(test.Key, checkbox);
                }

                // "default" starts ticked unless the server assigned one of the listed variants.
                toggles[pair.Key].Add("default", AddCheckBox(string.Format(nameFormat, pair.Key, "default"), !hasServerSideGroup, true));
            }
        }

        private Toggle AddCheckBox(string label, bool active = false, bool interactable = true)
        {
            Toggle checkbox = Instantiate(checkBoxPrefab);

            var text = checkbox.gameObject.GetComponentInChildren<TMPro.TextMeshProUGUI>();
            text.text = label;
            checkbox.interactable = interactable;
            checkbox.isOn = active;

            checkbox.name = label;
            var transform = checkbox.transform;
            transform.SetParent(content.transform, false);
            checkbox.gameObject.SetActive(true);

            // The lambda captures this checkbox and fires on every change, turning off as well as
            // on.
            checkbox.onValueChanged.AddListener(value => ToggleClicked(checkbox));

            return checkbox;
        }

        private void ToggleClicked(Toggle activeToggle)
        {
            // parts[0] is the test key and parts[1] the variant key, from nameFormat.
            string[] parts = activeToggle.name.Split('#');
            var groupDict = toggles[parts[0]];

            // remove all values changed event to deactivate the other toggles
            Toggle.ToggleEvent emptyEvent = new Toggle.ToggleEvent();
            foreach (var pair in groupDict)
            {
                // Each box's listeners are swapped for the empty event while isOn is changed, so
                // untick calls do not re-enter ToggleClicked. The saved listeners are then
                // restored. The clicked box is left as it is, so unticking it leaves its test with
                // no box ticked.
                var savedEvent = pair.Value.onValueChanged;
                pair.Value.onValueChanged = emptyEvent;
                if (pair.Key != parts[1])
                {
                    pair.Value.isOn = false;
                }
                pair.Value.onValueChanged = savedEvent;
            }
        }
    }
}
