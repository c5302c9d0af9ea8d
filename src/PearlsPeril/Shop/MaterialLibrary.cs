using System.Linq;
using UnityEngine;

namespace Shared.Scripts
{
	/// <summary>
	/// The materials a scene picks by name; an unknown name gives null.
	/// </summary>
	public class MaterialLibrary : MonoBehaviour, IMaterialLibrary
	{
		[SerializeField]
		private Material[] materials = new Material[0];

		public Material Get(string name)
		{
			return materials.FirstOrDefault(material => material != null && material.name == name);
		}
	}
}
