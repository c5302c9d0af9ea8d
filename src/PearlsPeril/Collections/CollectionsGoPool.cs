using System.Collections.Generic;
using UnityEngine;

namespace PearlsPeril.Collections
{
	public class CollectionsGoPool : MonoBehaviour
	{
		private readonly Dictionary<string, List<GameObject>> pools = new Dictionary<string, List<GameObject>>();

		// Each pool keeps one object per index, made from the prefab under the parent the first
		// time the index is asked for.
		public GameObject GetFromPool(string poolName, int index, GameObject prefab, GameObject parent)
		{
			List<GameObject> pool;
			if (!pools.TryGetValue(poolName, out pool))
			{
				pool = new List<GameObject>();
				pools[poolName] = pool;
			}

			while (pool.Count <= index)
			{
				pool.Add(null);
			}

			if (pool[index] == null)
			{
				pool[index] = Instantiate(prefab, parent.transform, false);
			}

			pool[index].SetActive(true);
			return pool[index];
		}
	}
}
