/*
 * Scene root whose game object is kept across scene loads from Start onward.
 */
using UnityEngine;

using PearlsPeril.Shared;

public class DevOverlayRoot : ABaseSceneRoot {

	public DevOverlayRoot() {}

	void Start() {	
        DontDestroyOnLoad(gameObject);
	}
}
