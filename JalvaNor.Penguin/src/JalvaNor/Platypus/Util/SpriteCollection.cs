using UnityEngine;

namespace JalvaNor.Platypus.Util
{
	[CreateAssetMenu(fileName = "SpriteCollection", menuName = "Collections/Sprites")]
	public class SpriteCollection : Collection<Sprite>
	{
	}
}
