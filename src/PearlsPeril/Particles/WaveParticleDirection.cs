/*
 * Enumerates the two axes, X and Y, for a wave particle direction.
 */
namespace PearlsPeril.Particles {
	public enum WaveParticleDirection {
		X,
		Y
	}
}
