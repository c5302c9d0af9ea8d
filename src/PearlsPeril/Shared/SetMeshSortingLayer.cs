using UnityEngine;

namespace PearlsPeril.Shared
{
	//Sorts the MeshRenderer attached to this object
	public class SetMeshSortingLayer : MonoBehaviour 
	{

		public int sortingOrder = 0;
		public string sortingLayer = "Default";

		/// <summary>
		/// Set in Awake so the order applies before the first render; this needs a MeshRenderer on
		/// the same object.
		/// </summary>
		void Awake () 
		{
			MeshRenderer mr = GetComponent<MeshRenderer>();
			mr.sortingLayerName = sortingLayer;
			mr.sortingOrder = sortingOrder;
		}
	}
}
