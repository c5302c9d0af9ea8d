/*
 * Lets a Dictionary pass through Unity serialization by copying its pairs into parallel key and
 * value lists before serializing, then rebuilding the dictionary from those lists afterwards. A
 * private lock object keeps the two callbacks from running at the same time on one instance.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class SerializableDictionary<K, V> : Dictionary<K, V>, ISerializationCallbackReceiver
{
    [SerializeField, HideInInspector]
    List<K> _keys = new List<K>();

    [SerializeField, HideInInspector]
    List<V> _values = new List<V>();

    object _lock = new object();

    #region ISerializationCallbackReceiver implementation

    public void OnBeforeSerialize()
    {
        lock (_lock)
        {
            _keys.Clear();
            _values.Clear();

            foreach (var pair in this)
            {
                _keys.Add(pair.Key);
                _values.Add(pair.Value);
            }
        }
    }

    public void OnAfterDeserialize()
    {
        lock (_lock)
        {
            this.Clear();

            for (var i = 0; i < _keys.Count; i++)
            {
                // The indexer is used, so a repeated key keeps its last value instead of throwing.
                this[_keys[i]] = _values[i];
            }
        }
    }
    #endregion
}

[Serializable]
public class SerializableStringToStringDict : SerializableDictionary<string, string>
{

}
