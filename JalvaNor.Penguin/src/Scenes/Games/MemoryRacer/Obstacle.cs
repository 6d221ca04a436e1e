/*
 * Base component for things the racer can collide with; subclasses define Hit, and Disable
 * switches off every Collider2D on the object and its children.
 */
using UnityEngine;

namespace JalvaNor.Penguin.Scenes.Games.MemoryRacer {
    public abstract class Obstacle : MonoBehaviour {
        public abstract void Hit(Racer racer);
        public void Disable() {
            var colliders = GetComponentsInChildren<Collider2D>();
            foreach (var c in colliders) {
                c.enabled = false;
            }
        }
    }
}
