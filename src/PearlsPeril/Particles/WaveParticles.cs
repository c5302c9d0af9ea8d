/*
 * Each LateUpdate, in the editor too, reads the sibling ParticleSystem's live particles, replaces
 * their velocity with a cosine of their age, and writes them back.
 */
using UnityEngine;

namespace PearlsPeril.Particles
{
    /// <summary>
    /// A partcle system module that moves the particles in wave pattern.
    /// </summary>
    [ExecuteInEditMode]
    public class WaveParticles : MonoBehaviour
    {
        private ParticleSystem particleSystem;
        private ParticleSystem.Particle[] particles;
        [SerializeField]
        private Vector2 waveDirection = Vector2.right;
        [SerializeField]
        private float amplitude = 1f;
        [SerializeField]
        private float frequency = 1f;

        private void Awake()
        {
            particleSystem = GetComponent<ParticleSystem>();
        }

        private void InitParticleBuffer()
        {
            // The buffer only grows; it is reallocated just when maxParticles exceeds its length.
            if (particles == null || particles.Length < particleSystem.main.maxParticles)
            {
                particles = new ParticleSystem.Particle[particleSystem.main.maxParticles];
            }
        }

        private void LateUpdate()
        {
            InitParticleBuffer();
            var liveParticleCount = particleSystem.GetParticles(particles);
            // Age is startLifetime minus remainingLifetime: with amplitude 1 and frequency 1, a
            // new particle moves at waveDirection, and its velocity reverses after about 1.57
            // seconds of age.
            for (int i = 0; i < liveParticleCount; i++)
                particles[i].velocity = waveDirection * amplitude * Mathf.Cos(frequency * (particles[i].startLifetime - particles[i].remainingLifetime));
            // Passing the count writes back only the live particles read above.
            particleSystem.SetParticles(particles, liveParticleCount);
        }
    }
}
