/*
 * Shows a theatre background as a centred sprite and, when clicked, hides the movable manipulator.
 */
using JalvaNor.Penguin.Util;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

namespace JalvaNor.Penguin.Scenes.Corners.TheatreCorner
{
    [RequireComponent(typeof(SpriteRenderer))]
    public class TheatreBackgroundView : MonoBehaviour, IPointerClickHandler
    {
        private TheatreBackground data;
        public TheatreBackground Data
        {
            get
            {
                return data;
            }
            // Any 3D Collider is destroyed and a BoxCollider2D is added once the new sprite is
            // set; the sprite uses the whole texture, a centre pivot and 153.6 pixels per unit.
            set
            {
                data = value;
                
                Destroy(GetComponent<Collider>());
                GetComponent<SpriteRenderer>().sprite = Sprite.Create(data.Background, new Rect(0, 0, data.Background.width, data.Background.height), Vector2.one * .5f, 153.6f);
                gameObject.AddComponent<BoxCollider2D>();
            }
        }

        private TheatreMovableManipulator manipulator;

        void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
        {
            // The manipulator is searched for only until one is found and then kept; Hide(0f) runs
            // only if one exists.
            if (manipulator == null)
            {
                manipulator = Object.FindObjectOfType<TheatreMovableManipulator>();
            }
            if (manipulator != null)
            {
                manipulator.Hide(0f);
            }
        }
    }
}
