/*
 * Subscribes a callback to every Toggle under a ToggleGroup's object, including inactive ones.
 */
using System;
using UnityEngine.UI;

namespace PearlsPeril.Shared
{
    public static class ToggleGroupExtensions
    {
        public static void AddChangedListener(this ToggleGroup toggleGroup, Action<Toggle> sendActiveToogle)
        {
            foreach (Toggle toggle in toggleGroup.GetComponentsInChildren<Toggle>(true))
            {
                Toggle localToggle = toggle;
                localToggle.onValueChanged.AddListener(result =>
                                                       {
                                                           // onValueChanged fires both when a toggle turns on
                                                           // and when it turns off; this check drops the off
                                                           // events, so only the newly selected toggle is
                                                           // reported.
                                                           if (localToggle.isOn) sendActiveToogle(localToggle);
                                                       });
            }
        }
    }
}
