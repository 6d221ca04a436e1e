/*
 * Shows one spread thumbnail in the culled thumbnail scroll list. Set links the click zone to a
 * caller action and to turning on the toggle within a group; toggle changes scale the thumbnail,
 * and hovering gives it a short upward punch. The scroll rect's culling calls OnHide and OnShow.
 * OnShow checks the toggle against the shared BookViewThumbnails.CurrentActiveToggle and starts
 * the assigned LoadTextureRoutine, unless SetThumbnail has already supplied a sprite.
 */
using JalvaNor.Penguin.UI.Scripts.Components;
using DG.Tweening;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace JalvaNor.Penguin.Scenes.Corners.NarrationCorner
{
    public class SpreadThumbnail : MonoBehaviour, IPointerEnterHandler, ScrollRectWithCulling.ICullable
    {
        [SerializeField] private Image highlight;
        [SerializeField] private Image leftPage;
        [SerializeField] private Image rightPage;
        [SerializeField] private Toggle toggle;
        [SerializeField] private ClickZone clickZone;

        private const float TOGGLE_ACTIVE_ZOOM_SCALE = 1.15f;
        private const float TOGGLE_HOVER_PUNCH_HEIGHT = 10f;

        private Vector2 initLocalPosition;
        private Coroutine loadingRoutine;

        /// <summary>
        /// This becomes true once SetThumbnail receives at least one non-null sprite, and then
        /// OnShow stops starting the load routine.
        /// </summary>
        private bool alreadyLoaded = false;

        public Image RightPage => rightPage;

        /// <summary>
        /// The routine can be assigned from outside but only read here, where OnShow starts it.
        /// </summary>
        public IEnumerator LoadTextureRoutine { private get; set; }

        private void Start()
        {
            toggle.onValueChanged.AddListener(Zoom);
        }

        public void Set(ToggleGroup group, UnityAction action)
        {
            clickZone.OnClick.AddListener(action);
            // A click also turns the toggle on, so the toggle group moves the selection to this
            // thumbnail.
            clickZone.OnClick.AddListener(() => toggle.isOn = true);
            toggle.group = group;
            toggle.isOn = false;
        }

        public void SetThumbnail(Sprite left, Sprite right)
        {
            leftPage.sprite = left;
            rightPage.sprite = right;

            if (leftPage.sprite != null || rightPage.sprite != null)
            {
                alreadyLoaded = true;
            }
        }

        public void Highlight()
        {
            // The active toggle is stored in a static shared by all thumbnails; OnShow compares
            // against it.
            BookViewThumbnails.CurrentActiveToggle = toggle;
            toggle.isOn = true;
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            // Running tweens are completed first, so the punch starts from the resting position
            // and does not stack.
            transform.DOKill(true);
            transform.DOPunchPosition(Vector2.up * TOGGLE_HOVER_PUNCH_HEIGHT, 0.25f);
        }

        public void Zoom(bool isOn)
        {
            transform.DOKill(true);
            // The selected thumbnail grows to 1.15 times its size, and a deselected one returns to
            // 1.
            transform.DOScale(Vector2.one * (isOn ? TOGGLE_ACTIVE_ZOOM_SCALE : 1f), 0.25f);
        }

        private void ToggleVisibility(bool show)
        {
            highlight.gameObject.SetActive(show);
            // A culled thumbnail hides its highlight and disables its toggle.
            toggle.enabled = show;
        }

        public void OnHide()
        {
            ToggleVisibility(false);
        }

        public void OnShow()
        {
            if (toggle.isOn && toggle.group != null)
            {
                // A toggle that is on and in a group stays on only if it is the shared active
                // toggle, which clears stale selections after scrolling.
                toggle.isOn = BookViewThumbnails.CurrentActiveToggle != null && BookViewThumbnails.CurrentActiveToggle.Equals(toggle);
            }

            ToggleVisibility(true);

            if (!alreadyLoaded)
            {
                // loadingRoutine is never cleared, so the load routine starts at most once per
                // thumbnail.
                if (loadingRoutine == null && LoadTextureRoutine != null)
                {
                    loadingRoutine = StartCoroutine(LoadTextureRoutine);
                }
            }
        }
    }
}
