/*
 * Maps keys to localized text; Localize returns the stored text, or logs a warning and returns the
 * key itself when the key is missing.
 */
namespace PearlsPeril.Shared
{
    using System;
    using System.Collections.Generic;
    using System.Resources;
    using UnityEngine;

    public class LocalizedDictionary : Dictionary<string, string>
    {
        public string Localize(string itemKey)
        {
            var rv = String.Empty;
            bool found = TryGetValue(itemKey, out rv);
            if (!found)
            {
                Debug.LogWarning("Key not found for item " + itemKey);
                rv = itemKey;
            }
            return rv;
        }
    }
}
