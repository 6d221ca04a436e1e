/*
 * Shows one paint color as a toggle. SetData stores a BrushColors entry and tints both toggle
 * graphics with its view color. Turning the toggle on reports that entry through OnSelected and
 * plays a small pop animation on the checkmark and background. While it is on, the toggle is not
 * interactable, so tapping it again does nothing until it turns off.
 */
using System;
using JalvaNor.Penguin.Scenes.Corners.DrawCorner.Scripts;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace JalvaNor.Penguin.Scenes.Corners.DrawCorner
{
    [RequireComponent(typeof(Toggle))]
    public class BrushColorToggle : MonoBehaviour
    {
        [SerializeField]
        private Color color;

        public Action<BrushColors> OnSelected;
        private BrushColors        currentColors;
        private Toggle             toggle;

        /// <summary>
        /// Runs in the editor when the serialized color changes and is also called by the Color
        /// setter, so the background and the checkmark graphic both take the new color.
        /// </summary>
        private void OnValidate()
        {
            GetComponent<Toggle>().targetGraphic.color = color;
            GetComponent<Toggle>().graphic.color       = color;
        }

        private void Awake()
        {
            toggle = GetComponent<Toggle>();
            toggle.onValueChanged.AddListener(Toggled);
        }

        /// <summary>
        /// Must run before the toggle is switched on, because Toggled passes currentColors to
        /// OnSelected and the field is null until set here.
        /// </summary>
        public void SetData(BrushColors colors)
        {
            currentColors = colors;
            Color         = currentColors.ViewColor;
        }

        public Color Color
        {
            get => color;
            set
            {
                color = value;
                OnValidate();
            }
        }

        public Toggle Toggle
        {
            get
            {
                if (toggle == null)
                {
                    toggle = GetComponent<Toggle>();
                }

                return toggle;
            }
        }

        private void Toggled(bool isOn)
        {
            // Setting the scale to zero on every change hides the checkmark at once when the
            // toggle turns off, and gives the grow tween its start point when it turns on.
            toggle.graphic.transform.localScale = Vector3.zero;

            if (isOn)
            {
                OnSelected?.Invoke(currentColors);
                // A random rotation between 0 and 360 degrees around the z axis makes each
                // checkmark sit at a different angle.
                toggle.graphic.transform.localEulerAngles = Vector3.forward * Random.Range(0f, 360f);
                toggle.graphic.transform.DOScale(Vector3.one, .4f).SetEase(Ease.InSine);
                toggle.targetGraphic.transform.DOScale(Vector3.one * 1.1f, .2f).SetLoops(2, LoopType.Yoyo);
            }

            Toggle.interactable = !isOn;
        }
    }
}
