/*
 * Declares an empty MonoBehaviour that offers only what MonoBehaviour itself provides, such as
 * StartCoroutine.
 */
using UnityEngine;

namespace JalvaNor.Penguin.Utils
{
    public class CoroutineSlave : MonoBehaviour
    {

    }
}
