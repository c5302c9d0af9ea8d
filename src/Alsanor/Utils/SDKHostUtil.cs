/*
 * Finds or creates a named GameObject, gives it exactly one DontDestroyOnLoad component, and
 * returns that component, whose Awake keeps the object across scene loads.
 */
using UnityEngine;

namespace Alsanor.Core.Utilities {
	public class SDKHostUtil {

		public static MonoBehaviour CreateHost(string name) {
			GameObject ownerNode = GameObject.Find(name);
			if(ownerNode == null) {
				ownerNode = new GameObject { name = name };
			}

			if(ownerNode.GetComponent<DontDestroyOnLoad>() == null) {
				ownerNode.AddComponent<DontDestroyOnLoad>();
			}
			return ownerNode.GetComponent<DontDestroyOnLoad>();
		}

		public class DontDestroyOnLoad : MonoBehaviour {
			void Awake() {
				DontDestroyOnLoad(gameObject);
			}
		}
	}
}
