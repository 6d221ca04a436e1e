/*
 * Empty MonoBehaviour that adds no fields or behavior of its own.
 */
using UnityEngine;

namespace JalvaNor.Penguin.Scenes.Corners.ReadCorner
{
	public class ReadCornerSettings : MonoBehaviour
	{
	}
}
