/*
 * Makes a sprite movable with up to two pointers. Drag events store each pointer's latest event
 * data in a two-slot list indexed by pointer id, and tapCount counts the drags in progress.
 * LateUpdate then applies the result: one pointer moves the object, and two pointers move, rotate
 * and scale it around their midpoint relative to values captured when the second drag began.
 * Clicks are counted into single and double click callbacks, which are suppressed while dragging.
 * Step-based Scale, Rotate and Mirror serve scroll input and outside callers, and a Wind component
 * is paused during hover and rotation.
 */
using System;
using System.Collections.Generic;
using JalvaNor.Penguin.Util;
using UnityEngine;
using UnityEngine.EventSystems;
using JalvaNor.Platypus.Util;
using JalvaNor.Penguin.Scenes.Corners.TheatreCorner.Scripts.Model;

namespace JalvaNor.Penguin.Scenes.Corners.TheatreCorner
{
    public class TheatreMoveable : MonoBehaviour, IPointerClickHandler, IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler, IScrollHandler, IDestructible
    {
        public Action<TheatreMoveable> OnClick;
        public Action<TheatreMoveable> OnDoubleClick;
        public Action<TheatreMoveable> OnDestroyed;

        public SpriteRenderer SpriteRenderer;

        /// <summary>
        /// Drags begun minus drags ended; 1 means a single-pointer move and 2 means a two-pointer
        /// gesture.
        /// </summary>
        private int tapCount = 0;
        private bool dragging = false;

        /// <summary>
        /// Snapshot of the input slots from the previous LateUpdate; rotation and scaling only run
        /// when that frame also had both pointers.
        /// </summary>
        private List<PointerEventData> previousInputs = new List<PointerEventData>(2);
        /// <summary>
        /// Start fills both slots with null, so pointer ids 0 and 1 can later be written by index.
        /// </summary>
        private readonly List<PointerEventData> inputs = new List<PointerEventData>(2);
        /// <summary>
        /// World-space offset from the pointer, or from the two-pointer midpoint, to the object, so
        /// the object keeps its grip point instead of jumping under the finger.
        /// </summary>
        private Vector3 offset;
        /// <summary>
        /// These four values are the gesture's baseline, captured when the second pointer starts:
        /// the vector from finger 0 to finger 1, the z angle, the finger distance and the absolute
        /// x scale.
        /// </summary>
        private Vector3 referenceOrientation;
        private float startAngle;
        private float referenceScale;
        private float startScale;
        private Camera cam;

        /// <summary>
        /// The scale limits apply to the absolute scale, so mirrored negative scales are limited by
        /// magnitude; ROTATE_STEP is in degrees.
        /// </summary>
        public const float SCALE_STEP = 0.05F;
        public const float SCALE_LIMIT_MIN = 0.2F;
        public const float SCALE_LIMIT_MAX = 3F;
        public const float ROTATE_STEP = 10F;

        private int clickCount = 0;
        private float lastClickTime = 0;

        private bool savedWindEnabled = true;

        private GameObject scaleObject;

        private void Start()
        {
            cam = Camera.main;
            inputs.Add(null);
            inputs.Add(null);
        }

        private void OnDestroy()
        {
            OnDestroyed?.Invoke(this);
        }

        #region EventSystem Overrides

        public void OnBeginDrag(PointerEventData eventData)
        {
            // Every drag is counted, but only pointer ids 0 and 1 get a slot; a third finger
            // raises tapCount without being tracked.
            tapCount++;
            dragging = true;

            // Mouse pointers have negative ids in the Unity event system, so any mouse button is
            // mapped to slot 0.
            if (eventData.pointerId < 0)
            {
                eventData.pointerId = 0;
            }

            if ((eventData.pointerId >= 0) && (eventData.pointerId < 2))
            {
                inputs[eventData.pointerId] = eventData;

                // Starting the second finger records the baseline. For example, fingers at world x
                // 0 and 2 with the object at x 1 give offset 0, reference length 2 and the current
                // angle and scale.
                if (tapCount == 2 && inputs[0] != null && inputs[1] != null)
                {
                    Vector3 p0 = cam.ScreenToWorldPoint(inputs[0].position);
                    Vector3 p1 = cam.ScreenToWorldPoint(inputs[1].position);

                    offset = transform.position - (p0 + p1) / 2F;
                    referenceOrientation = (p1 - p0);
                    startAngle = transform.localEulerAngles.z;
                    referenceScale = referenceOrientation.magnitude;
                    startScale = Mathf.Abs(transform.localScale.x);
                }
                else
                {
                    offset = transform.position - cam.ScreenToWorldPoint(eventData.position);
                }
            }
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            tapCount--;

            if (eventData.pointerId < 0)
            {
                eventData.pointerId = 0;
            }

            if ((eventData.pointerId >= 0) && (eventData.pointerId < 2))
            {
                inputs[eventData.pointerId] = null;

                // Re-anchors the offset to the remaining finger, so lifting one finger of a pinch
                // does not snap the object from the midpoint to that finger.
                if (inputs[0] != null)
                {
                    offset = transform.position - cam.ScreenToWorldPoint(inputs[0].position);
                }
                else if (inputs[1] != null)
                {
                    offset = transform.position - cam.ScreenToWorldPoint(inputs[1].position);
                }
            }

            // Stays true until every drag has ended, so a click that arrives during a gesture is
            // ignored.
            if (tapCount <= 0)
            {
                dragging = false;
            }
        }

        public void OnDrag(PointerEventData eventData)
        {
            if (eventData.pointerId < 0)
            {
                eventData.pointerId = 0;
            }

            if ((eventData.pointerId >= 0) && (eventData.pointerId < 2))
            {
                inputs[eventData.pointerId] = eventData;
            }
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            // Clicks less than 0.75 s after the last handled click add up. For example, clicks at
            // 10.0 and 10.5 give count 2 and a double click, while a third click at 10.9 gives 3,
            // which fires neither callback.
            if ((eventData.clickTime - lastClickTime) < 0.75f)
            {
                clickCount++;
            }
            else
            {
                clickCount = 1;
            }

            // Returns before lastClickTime is updated, so clicks made during a drag do not move
            // the timing reference.
            if (dragging)
            {
                return;
            }

            if (clickCount == 1)
            {
                OnClick?.Invoke(this);
            }
            else if (clickCount == 2)
            {
                OnDoubleClick?.Invoke(this);
            }

            lastClickTime = eventData.clickTime;
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            // Moves the object to the end of its parent's child order as soon as it is pressed.
            transform.SetAsLastSibling();
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            // Only logs: tapCount is left unchanged when no touches remain.
            if (Input.touchCount <= 0 && tapCount > 0)
            {
                PLog.Warning("stray touch cleaned up");
            }
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            // Hovering pauses Wind and remembers whether it was enabled, so OnPointerExit can
            // restore that state.
            savedWindEnabled = true;
            Wind wind = GetComponent<Wind>();

            if (wind != null)
            {
                savedWindEnabled = wind.enabled;
                wind.enabled = false;
            }
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            Wind wind = GetComponent<Wind>();

            if (wind != null)
            {
                wind.enabled = savedWindEnabled;
            }
        }

        public void OnScroll(PointerEventData eventData)
        {
            // Horizontal scroll rotates and vertical scroll scales; a vertical delta of 1 adds
            // 0.05 to the scale.
            Rotate(ROTATE_STEP * -eventData.scrollDelta.x);
            Scale(SCALE_STEP * eventData.scrollDelta.y);
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Changes only the magnitude, taken from x, and keeps each axis's sign. For example, (-1,
        /// 1, 1) with step 0.05 becomes (-1.05, 1.05, 1.05), so a mirror survives, and all three
        /// axes end up with the same magnitude.
        /// </summary>
        public void Scale(float step)
        {
            Vector3 scale = transform.localScale;
            float mag = Mathf.Clamp(Math.Abs(transform.localScale.x) + step, SCALE_LIMIT_MIN, SCALE_LIMIT_MAX);
            Vector3 sign = new Vector3(Mathf.Sign(scale.x), Mathf.Sign(scale.y), Mathf.Sign(scale.z));
            scale = mag * sign;

            transform.localScale = scale;
        }

        /// <summary>
        /// Wind is switched off for the rotation and switched back on only if it was on before; a
        /// Wind that was already disabled stays off.
        /// </summary>
        public void Rotate(float step)
        {
            Wind wind = GetComponent<Wind>();
            bool windChanged = false;

            if (wind == null || wind.enabled)
            {
                windChanged = true;

                if (wind != null)
                {
                    wind.enabled = false;
                }
            }

            // Rotating around Vector3.back means a positive step lowers the z Euler angle.
            transform.Rotate(Vector3.back, step);

            if (windChanged && wind != null)
            {
                wind.enabled = true;
            }
        }

        public void MirrorX()
        {
            // The z angle is negated together with the x scale, so a tilted sprite flips as its
            // mirror image; for example, 30 degrees becomes -30.
            transform.localEulerAngles = transform.localEulerAngles.Set(z: transform.localEulerAngles.z * -1F);
            transform.localScale = transform.localScale.Set(x: transform.localScale.x * -1F);
        }

        public void MirrorY()
        {
            transform.localEulerAngles = transform.localEulerAngles.Set(z: transform.localEulerAngles.z * -1F);
            transform.localScale = transform.localScale.Set(y: transform.localScale.y * -1F);
        }

        #endregion

        private Vector2 ScreenToGUI(Vector2 screen)
        {
            // Flips y between screen space (origin bottom-left) and GUI space (origin top-left).
            return new Vector2(screen.x, Screen.height - screen.y);
        }

        /// <summary>
        /// Runs after this frame's drag events have updated the slots, so it applies the latest
        /// pointer positions once per frame.
        /// </summary>
        private void LateUpdate()
        {
            if (tapCount == 1)
            {
                PointerEventData ed;

                if (inputs[0] != null)
                {
                    ed = inputs[0];
                }
                else if (inputs[1] != null)
                {
                    ed = inputs[1];
                }
                else
                {
                    return;
                }

                Vector3 p = cam.ScreenToWorldPoint(ed.position);
                p += offset;
                // Keeps the object's own depth, not the z that the screen-to-world conversion
                // produced.
                transform.position = p.Set(z: transform.position.z);
            }
            else if (tapCount == 2 && inputs[0] != null && inputs[1] != null)
            {
                Vector3 p0 = cam.ScreenToWorldPoint(inputs[0].position);
                Vector3 p1 = cam.ScreenToWorldPoint(inputs[1].position);
                Vector3 middle = (p0 + p1) / 2F;

                middle = middle + offset;
                transform.position = middle.Set(z: transform.position.z);

                if (previousInputs.Count == 2
                    && previousInputs[0] != null
                    && previousInputs[1] != null)
                {
                    Vector3 orientation = (p1 - p0);
                    // The angle is measured from the current finger vector to the reference one,
                    // so it is negated when passed to RotateAround.
                    float deltaAngle = Vector3.SignedAngle(orientation, referenceOrientation, Vector3.forward);

                    // Rotation is reset to the start angle and the change is applied around the
                    // midpoint in one step, so errors do not build up from frame to frame.
                    transform.localEulerAngles = new Vector3(0F, 0F, startAngle);
                    transform.RotateAround((p0 + p1) / 2F, Vector3.forward, -deltaAngle);

                    Vector3 sign = new Vector3(Mathf.Sign(transform.localScale.x), Mathf.Sign(transform.localScale.y), Mathf.Sign(transform.localScale.z));
                    float mag = orientation.magnitude;
                    // Scale follows the ratio of finger distances. For example, start scale 1,
                    // reference distance 2 and current distance 3 give 1.5, which is then clamped
                    // to 0.2 through 3 with the axis signs kept.
                    float f = Mathf.Abs(startScale * (mag / referenceScale));
                    f = Mathf.Clamp(f, SCALE_LIMIT_MIN, SCALE_LIMIT_MAX);
                    transform.localScale = sign * f;
                }
            }
            else
            {
                // Clearing the snapshot makes the first frame of the next two-finger gesture only
                // position the object, because its baseline is captured before any rotation or
                // scaling.
                previousInputs.Clear();
                return;
            }

            // A separate list, so the next frame can check whether both slots were filled in this
            // frame.
            previousInputs = new List<PointerEventData>(inputs);
        }

        public void OnDestroyRequest()
        {
            // Destroying the game object triggers OnDestroy, which raises OnDestroyed for
            // listeners.
            Destroy(this.gameObject);
        }
    }
}
