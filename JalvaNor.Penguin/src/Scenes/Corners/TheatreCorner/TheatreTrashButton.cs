/*
 * A drop target that deletes dragged theatre objects. While an object carrying IDestructible is
 * dragged over it, the button swaps its icon and tweens its background alpha and size, and leaving
 * restores the exit look. Dropping asks the object to destroy itself, plays the trash sound, and
 * then sends the button a pointer-exit event so that it returns to its resting look.
 */
using DG.Tweening;
using JalvaNor.Penguin.Audio;
using JalvaNor.Penguin.Scenes.Corners.TheatreCorner.Scripts.Model;
using JalvaNor.Penguin.Source.Managers;
using JalvaNor.Penguin.Util;
using JalvaNor.Platypus.Util;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace JalvaNor.Penguin.Scenes.Corners.TheatreCorner
{
    public class TheatreTrashButton: MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IDropHandler
    {
        [SerializeField] private Image background;
        [SerializeField] private Image icon;
        /// <summary>
        /// The time in seconds for both the fade tween and the resize tween.
        /// </summary>
        [SerializeField] private float duration;

        [Header("Pointer Enter")]
        [SerializeField] private Sprite pointerEnterSprite;
        [SerializeField] private float pointerEnterAlpha;
        [SerializeField] private Vector2 pointerEnterSizeDelta;
        
        [Header("Pointer Exit")]
        [SerializeField] private Sprite pointerExitSprite;
        [SerializeField] private float pointerExitAlpha;
        [SerializeField] private Vector2 pointerExitSizeDelta;

        [SerializeField, AudioString] private string trashAudio;

        /// <summary>
        /// Highlights only for drags of destructible objects; plain hovering or dragging anything
        /// else leaves the look unchanged.
        /// </summary>
        public void OnPointerEnter(PointerEventData eventData)
        {
            if (eventData.pointerDrag != null && eventData.pointerDrag.GetComponent<IDestructible>() != null)
            {
                icon.sprite = pointerEnterSprite;
                // Keeps the icon's fitter matched to the new sprite's proportions, so the icon is
                // not stretched.
                icon.GetComponent<AspectRatioFitter>().aspectRatio = pointerEnterSprite.AspectRatio();
                background.DOFade(pointerEnterAlpha, duration);
                background.GetComponent<RectTransform>().DOSizeDelta(pointerEnterSizeDelta, duration);
            }
        }

        /// <summary>
        /// Resets in every case; when no highlight was shown, the exit values are simply applied
        /// again.
        /// </summary>
        public void OnPointerExit(PointerEventData eventData)
        {
            icon.sprite = pointerExitSprite;
            icon.GetComponent<AspectRatioFitter>().aspectRatio = pointerExitSprite.AspectRatio();
            background.DOFade(pointerExitAlpha, duration);
            background.GetComponent<RectTransform>().DOSizeDelta(pointerExitSizeDelta, duration);
        }

        public void OnDrop(PointerEventData eventData)
        {
            var destructible = eventData.pointerDrag.GetComponent<IDestructible>();
            if (destructible != null)
            {
                destructible.OnDestroyRequest();
                // trashAudio is a key that Sounds.GetAudio resolves to a clip.
                AudioManager.Instance.PlayAudio(Sounds.Instance.GetAudio(trashAudio), 0);
            }
            
            // The pointer is still over the button after a drop, so no exit event would come on
            // its own. Executing one here resets the icon and tweens the background back.
            ExecuteEvents.Execute(gameObject, eventData, ExecuteEvents.pointerExitHandler);

            // This event is logged on every drop, whether or not anything was destroyed.
            PenguinAnalytics.Custom("theatre_delete_asset");
        }
    }
}
