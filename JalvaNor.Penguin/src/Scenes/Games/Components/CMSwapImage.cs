/*
 * Swaps the SpriteRenderer's sprite between two assigned sprites, and refuses to run on an object
 * without a SpriteRenderer.
 */
using UnityEngine;

namespace JalvaNor.Penguin.Scenes.Games.Components
{
    public class CMSwapImage : CMSwap
    {
        [Header("Variables")]
        [SerializeField]
        private Sprite sprite1 = null;

        [SerializeField]
        private Sprite sprite2 = null;

        public Sprite Sprite1 { get => sprite1; set => sprite1 = value; }
        public Sprite Sprite2 { get => sprite2; set => sprite2 = value; }

        protected override void RequireComponentCheck()
        {
            base.RequireComponentCheck();
            if (GetComponent<SpriteRenderer>() == null)
                throw new MissingComponentException($"{gameObject.name} is missing {typeof(SpriteRenderer).FullName}");
        }

        protected override void InternalSwap()
        {
            var sr = GetComponent<SpriteRenderer>();
            // Any sprite other than Sprite1, including null or a third sprite, becomes Sprite1;
            // only Sprite1 becomes Sprite2.
            sr.sprite = sr.sprite == Sprite1 ? Sprite2 : Sprite1;
        }
    }
}
