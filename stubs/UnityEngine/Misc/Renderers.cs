// Stand-in for the Unity engine: renderers, sorting layers and particle systems. Nothing is drawn; the state
// that the game sets (sprites, colours, materials, sorting) is kept, and bounds are computed from the sprite.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public struct SortingLayer
	{
		// "Default" and the layers the game names; the first three are never given to atlases
		// (see SortingLayerManager), the rest are the atlas layers it hands out in order.
		static readonly SortingLayer[] all = new[] { "Default", "Clouds", "SelectedObject" }
			.Concat(Enumerable.Range(1, 12).Select(i => "Atlas" + i))
			.Select((name, i) => new SortingLayer { name = name, id = i })
			.ToArray();

		public string name { get; private set; }

		public int id { get; private set; }

		public static SortingLayer[] layers { get { return (SortingLayer[])all.Clone(); } }

		internal static int NameToID(string name) { return all.FirstOrDefault(l => l.name == name).id; }

		internal static string IDToName(int id) { return all.FirstOrDefault(l => l.id == id).name; }
	}

	public class Renderer : Component
	{
		Material sharedMaterialValue = new Material(Shader.Find("Sprites/Default")) { name = "Sprites-Default" };
		bool materialInstanced;
		readonly Dictionary<int, object> propertyBlock = new Dictionary<int, object>();

		public Material sharedMaterial
		{
			get { return sharedMaterialValue; }
			set { sharedMaterialValue = value; materialInstanced = false; }
		}

		public Material material
		{
			get
			{
				if (!materialInstanced && sharedMaterialValue != null)
				{
					sharedMaterialValue = new Material(sharedMaterialValue) { name = sharedMaterialValue.name + " (Instance)" };
					materialInstanced = true;
				}
				return sharedMaterialValue;
			}
			set { sharedMaterialValue = value; materialInstanced = true; }
		}

		public string sortingLayerName { get; set; } = "Default";

		public int sortingLayerID
		{
			get { return SortingLayer.NameToID(sortingLayerName); }
			set { sortingLayerName = SortingLayer.IDToName(value); }
		}

		public int sortingOrder { get; set; }

		/// <summary>
		/// Unity measures the geometry a renderer draws. Here a mesh, line or particle renderer has
		/// none, so its bounds is a zero-size box at the transform's position.
		/// </summary>
		public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }

		public void GetPropertyBlock(MaterialPropertyBlock properties)
		{
			properties.values.Clear();
			foreach (KeyValuePair<int, object> pair in propertyBlock)
				properties.values[pair.Key] = pair.Value;
		}

		public void SetPropertyBlock(MaterialPropertyBlock properties)
		{
			propertyBlock.Clear();
			foreach (KeyValuePair<int, object> pair in properties.values)
				propertyBlock[pair.Key] = pair.Value;
		}
	}

	public class SpriteRenderer : Renderer
	{
		public Sprite sprite { get; set; }

		public Color color { get; set; } = Color.white;

		public override Bounds bounds
		{
			get
			{
				if (sprite == null)
					return base.bounds;
				Bounds local = sprite.bounds;
				var world = new Bounds(transform.TransformPoint(local.min), Vector3.zero);
				foreach (Vector3 corner in new[] { new Vector3(local.max.x, local.min.y), new Vector3(local.min.x, local.max.y), local.max })
					world.Encapsulate(transform.TransformPoint(corner));
				return world;
			}
		}
	}

	public class MeshRenderer : Renderer
	{
	}

	public class LineRenderer : Renderer
	{
		Vector3[] positions = new Vector3[0];

		public int positionCount
		{
			get { return positions.Length; }
			set { Array.Resize(ref positions, value); }
		}

		public void SetPosition(int index, Vector3 position) { positions[index] = position; }

		public Color startColor { get; set; } = Color.white;

		public Color endColor { get; set; } = Color.white;

		public float startWidth { get; set; } = 1f;

		public float endWidth { get; set; } = 1f;
	}

	public class ParticleSystemRenderer : Renderer
	{
	}

	public enum ParticleSystemStopBehavior
	{
		StopEmittingAndClear = 0,
		StopEmitting = 1,
	}

	// No particles are emitted: playing and stopping do nothing, and there are never live particles.
	public class ParticleSystem : Component
	{
		bool emitting = true;

		public MainModule main { get { return new MainModule(); } }

		public EmissionModule emission { get { return new EmissionModule(this); } }

		public void Play() { }

		public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior) { }

		public int GetParticles(Particle[] particles) { return 0; }

		public void SetParticles(Particle[] particles, int size) { }

		public struct MainModule
		{
			/// <summary>
			/// Unity's default is also 1000, but there the value can be set. Here the property has
			/// only a getter, so it is always 1000.
			/// </summary>
			public int maxParticles { get { return 1000; } }
		}

		public struct EmissionModule
		{
			readonly ParticleSystem system;

			internal EmissionModule(ParticleSystem system) { this.system = system; }

			public bool enabled { get { return system.emitting; } set { system.emitting = value; } }
		}

		public struct Particle
		{
			public Vector3 velocity { get; set; }

			public float startLifetime { get; set; }

			public float remainingLifetime { get; set; }
		}
	}
}

namespace UnityEngine.Rendering
{
	public sealed class SortingGroup : Behaviour
	{
		public string sortingLayerName { get; set; } = "Default";

		public int sortingOrder { get; set; }
	}
}
