/*
 * Component marking an object, by default, as snappable.
 */
using UnityEngine;

public class SnapItem : MonoBehaviour
{
	public bool isSnappable = true;
}
