/*
 * Declares config loading, either from a JSON string through Init or from a URL as a Unity
 * Coroutine, plus A/B test overrides and typed lookups by type or file name.
 */
namespace PearlsPeril.Config {
    using System.Collections.Generic;
    using UnityEngine;

    public interface IConfigService {
        void Init(string configJson);
        void ApplyABTests(Dictionary<string, string> activeABTests);
        Coroutine Load(string url);
        T Get<T>() where T : class;
        T Get<T>(string fileName) where T : class;
        bool HasConfig<T>() where T : class;
        bool Has(string fileName);
        string GetJson<T>(string configName);
    }
}
