/*
 * Spins its object about the Z axis at speed degrees per second, independent of frame rate.
 */
using UnityEngine;

namespace JalvaNor.Penguin.UI
{
    public class Spinner : MonoBehaviour
    {
        [SerializeField] private float speed = -180.0f;
        

        protected void Update()
        {
            transform.Rotate(0.0f, 0.0f, Time.deltaTime * speed);
        }
    }
}
