/*
 * A brush button that holds a PaintCraft Brush, its paint color, the color shown on the button and
 * a list of size steps; UpdateLineConfig copies these into the LineConfig used for drawing. The
 * first tap turns the toggle on, and a tap on a toggle that is already on raises BrushTapped
 * instead. Changing Color plays the select-color sound, while ViewColor tints the toggle's target
 * graphic through OnValidate.
 */
using System.Collections.Generic;
using JalvaNor.Penguin.Audio;
using JalvaNor.Penguin.Source.Managers;
using JalvaNor.Penguin.Util;
using PaintCraft.Tools;
using UnityEngine;
using UnityEngine.UI;
using Event = System.Action;

namespace JalvaNor.Penguin.Scenes.Corners.DrawCorner
{
    [RequireComponent(typeof(Toggle))]
    public class BrushToggle : MonoBehaviour
    {
        [SerializeField]
        private Toggle toggle;
        [SerializeField]
        private Brush brush;
        [SerializeField]
        private DrawCornerColorSwatch swatch;
        [SerializeField]
        private Color color;
        [SerializeField]
        private Color viewColor;
        [SerializeField, AudioString()]
        private string audioSelectTool;
        [SerializeField, AudioString()]
        private string audioSelectColor;

        [Header("Scale")] [SerializeField]
        private bool canScale = true;
        [SerializeField]
        private List<float> scales = new() { 0.25f, 0.50f, 0.75f, 1.00f };
        
        /// <summary>
        /// CurrentScale is 1-based: a value n selects scales[n - 1], so the default 4 picks the
        /// fourth entry, 1.00 in the default list.
        /// </summary>
        public int CurrentScale = 4;
        
        public Event BrushTapped;

        public string AudioSelectTool  => audioSelectTool;
        public string AudioSelectColor => audioSelectColor;

        public Brush Brush => brush;
        public DrawCornerColorSwatch Swatch => swatch;

        public Color ViewColor
        {
            get => viewColor;
            set
            {
                viewColor = value;
                OnValidate();
            }
        }

        public Color Color
        {
            get => color;
            set
            {
                // The early return keeps the select-color sound from playing when the same color
                // is picked again.
                if (color == value)
                {
                    return;
                }

                AudioManager.Instance.PlayAudio(Sounds.Instance.GetAudio(AudioSelectColor));
                color = value;
                OnValidate();
            }
        }

        public bool CanScale => canScale;
        
        private void Awake()
        {
            if (toggle == null)
            {
                toggle = GetComponent<Toggle>();
            }
        }

        /// <summary>
        /// Also called at runtime by the ViewColor and Color setters. It fetches the Toggle again
        /// each time and tints the target graphic with viewColor only, never with the paint color.
        /// </summary>
        private void OnValidate()
        {
            toggle = GetComponent<Toggle>();
            var graphic = toggle.targetGraphic;

            if (graphic == null)
            {
                PLog.Warning("[BrushToggle] Target graphic of toggle not assigned, picked color will not be shown");

                return;
            }

            graphic.color = viewColor;
        }

        public void OnTap()
        {
            // A second tap on the active brush raises BrushTapped for listeners; setting isOn here
            // would change nothing because it is already true.
            if (toggle.isOn)
            {
                BrushTapped?.Invoke();
                return;
            }
            
            toggle.isOn = true;
        }

        public virtual void UpdateLineConfig(LineConfig lineConfig)
        {
            lineConfig.color.Color = color;
            lineConfig.brush       = brush;
            if (CanScale)
            {
                // Out-of-range sizes are clamped instead of throwing. With four scales,
                // CurrentScale 0 maps to index 0 (0.25) and 7 maps to index 3 (1.00). An empty
                // list falls back to 1.
                lineConfig.scale       = scales.Count > 0 ? this.scales[Mathf.Clamp(CurrentScale - 1, 0, scales.Count - 1)] : 1f;
            }
            else
            {
                lineConfig.scale       = 1f;
            }
        }
    }
}
