/*
 * Plays a short particle effect at a position as several bursts spaced by a delay in a coroutine,
 * each burst emitting a random number of single particles. Start puts the particle renderer on the
 * "Front" sorting layer.
 */
using System.Collections;
using UnityEngine;

namespace JalvaNor.Penguin.Scenes.Games.Helpers
{
    public class ParticlePlayer : MonoBehaviour
    {
        [SerializeField] private int minEmit = 10;
        [SerializeField] private int maxEmit = 20;
        [SerializeField] private int bursts = 3;
        [SerializeField] private float burstInterval = .01f;
        [SerializeField] private ParticleSystem particleSystem;
        [SerializeField] private Gradient colorGradient;

        private void Start()
        {
            var particleRenderer = particleSystem.GetComponent<ParticleSystemRenderer>();
            particleRenderer.sortingLayerName = "Front";
            // Order -10 draws the particles behind renderers on that layer with a higher order.
            particleRenderer.sortingOrder = -10;
        }

        [ContextMenu("Emit")]
        public void Emit()
        {
            Emit(transform.position);
        }

        public void Emit(Vector3 position)
        {
            Emit(position, Vector3.one);
        }

        public void Emit(Vector3 position, Vector3 scale)
        {
            StartCoroutine(EmitRoutine(position, scale));
        }

        private IEnumerator EmitRoutine(Vector3 position, Vector3 scale)
        {
            // Waits burstInterval after each burst, including the last.
            for (var p = 0; p < bursts; ++p)
            {
                EmitBurst(position);
                yield return new WaitForSeconds(burstInterval);
            }
        }

        private void EmitBurst(Vector3 position)
        {
            // The integer Random.Range excludes its maximum, so 10 and 20 yield 10 to 19
            // particles.
            var nParticles = Random.Range(minEmit, maxEmit);
            for (var p = 0; p < nParticles; ++p)
            {
                // Particles are emitted one at a time with applyShapeToPosition, so each is offset
                // by the system's shape from the same base position.
                particleSystem.Emit(new ParticleSystem.EmitParams()
                {
                    position = position,
                    applyShapeToPosition = true,
                }, 1);
            }
        }
    }
}
