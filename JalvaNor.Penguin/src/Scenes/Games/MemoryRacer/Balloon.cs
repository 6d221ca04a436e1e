/*
 * Balloon obstacle that shows a picture fitted inside its circle and, when a racer hits it,
 * disables itself and plays a pop-out animation.
 */
using JalvaNor.Penguin.Scenes.Games.Helpers;
using UnityEngine;

namespace JalvaNor.Penguin.Scenes.Games.MemoryRacer
{
    public class Balloon : Obstacle
    {
        [SerializeField] private SpriteRenderer circleRenderer;
        [SerializeField] private SpriteRenderer imageRenderer;

        /// <summary>
        /// The racer argument is not used here.
        /// </summary>
        public override void Hit(Racer racer)
        {
            Disable();
            AnimationHelper.PopOut(gameObject);
        }

        public void SetImage(Sprite sprite)
        {
            imageRenderer.sprite = sprite;
            LayoutHelper.FitImageInParentLetterBox(circleRenderer, imageRenderer);
        }
    }
}
