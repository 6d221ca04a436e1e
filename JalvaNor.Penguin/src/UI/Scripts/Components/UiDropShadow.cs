/*
 * Turns this RectTransform into a shadow of another one: UpdateShadow copies the caster's anchors,
 * pivot, size and position, enlarges it by Padding and shifts it by Offset. It runs only on
 * enable, so later moves of the caster need a manual call.
 */
using UnityEngine;

namespace JalvaNor.Penguin.UI.Scripts.Components
{
    [RequireComponent(typeof(RectTransform))]
    public class UiDropShadow : MonoBehaviour
    {
        [SerializeField]
        private RectTransform shadowCaster;
        public Vector2 Offset;
        public Vector2 Padding;

        /// <summary>
        /// Cached cast, null when the transform is not a RectTransform.
        /// </summary>
        RectTransform rt;
        RectTransform RectTransform
        {
            get
            {
                if (rt == null)
                {
                    rt = transform as RectTransform;
                }

                return rt;
            }
        }

        void OnEnable()
        {
            UpdateShadow();
        }

        public void UpdateShadow()
        {
            RectTransform.anchoredPosition = shadowCaster.anchoredPosition;
            RectTransform.pivot = shadowCaster.pivot;
            RectTransform.anchorMax = shadowCaster.anchorMax;
            RectTransform.anchorMin = shadowCaster.anchorMin;
            RectTransform.sizeDelta = shadowCaster.sizeDelta;

            RectTransform.sizeDelta += Padding;
            // Centres the padding on the caster: with pivot (0,0) and Padding (10,10), the size
            // grows by 10 and the position moves by (-5,-5), so 5 px stick out on each side.
            RectTransform.anchoredPosition += Padding * new Vector2(RectTransform.pivot.x - 0.5f, RectTransform.pivot.y - 0.5f);

            // Offset is added in local space after the padding.
            RectTransform.localPosition += (Vector3)Offset;
        }
    }
}
