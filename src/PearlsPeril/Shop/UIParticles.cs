using UnityEngine;
using UnityEngine.UI;

namespace PearlsPeril.Particles
{
	/// <summary>
	/// Draws the particle system on its object as part of the UI, with this graphic's material.
	/// </summary>
	[RequireComponent(typeof(ParticleSystem))]
	public class UIParticles : MaskableGraphic
	{
		public ParticleSystem ParticleSystem
		{
			get { return GetComponent<ParticleSystem>(); }
		}
	}
}
