/*
 * Adds an extension method on LocalizationService that looks up the display text for a scene id.
 */
using UnityEngine;
using Alsanor.Lambda.Control.Concurrent;
using Alsanor.UnityFramework;
using Alsanor.Coroutines;
using PearlsPeril.Localization;
using Alsanor.Downloads;

namespace PearlsPeril.Island
{
    public static class LocalizationServiceExtensions
    {
        public static string GetSceneName(this LocalizationService ls, string sceneId)
        {
            AlsanorDebug.Log(sceneId);
            // The key is "scene." plus the id; for example, id "beach" looks up "scene.beach".
            string result = ls.GetText("scene." + sceneId);
            return result;
        }
    }
}
