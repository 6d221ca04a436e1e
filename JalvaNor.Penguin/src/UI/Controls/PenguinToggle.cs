using JalvaNor.Penguin.Source.Managers;
using JalvaNor.Penguin.UI.Controls.Styles;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace JalvaNor.Penguin.UI.Controls
{
    /// <summary>
    /// Toggle whose colours, label and sound are driven by a ToggleStyle asset.
    /// </summary>
    public class PenguinToggle : Toggle
    {
        [SerializeField] private ToggleStyle style;
        [SerializeField] private RectTransform visual;
        [SerializeField] private TextMeshProUGUI label;
        [SerializeField] private Graphic background;

        /// <summary>
        /// Not referenced in the code shown here.
        /// </summary>
        private static readonly Navigation NoNavigation = new Navigation() { mode = Navigation.Mode.None };

        private bool settingInstant;

        /// <summary>
        /// Set to false if you don't want to play a sound when toggling
        /// </summary>
        public bool UseSound { get; set; }

        /// <summary>
        /// If true, only play a sound if the button's state is on when toggled
        /// </summary>
        public bool UseOnSoundOnly { get; set; }

        /// <summary>
        /// Gets the style object that determines this toggle's vissual form.
        /// Should only be set using the setter. NEVER change the object's assets directrly.
        /// </summary>
        public ToggleStyle Style
        {
            get
            {
                return style;
            }
            set
            {
                style = value;
                if (style != null)
                {
                    // Applied with animation, so a runtime style change can also play the toggle
                    // sound.
                    style.ApplyStyle(this, false);
                }
            }
        }

        /// <summary>
        /// Gets or sets the colors of the toggle.
        /// </summary>
        public ColorBlock GraphicColors
        {
            get
            {
                // Alias for Selectable.colors; assigning a new block triggers a transition
                // refresh.
                return this.colors;
            }
            set
            {
                this.colors = value;
            }
        }

        /// <summary>
        /// The single value carried by this toggle.
        /// Meant to be used selectively.
        /// </summary>
        public object Value { get; set; }

        /// <summary>
        /// Gets the toggle's graphic.
        /// </summary>
        public Graphic Graphic
        {
            get
            {
                return graphic;
            }
        }

        /// <summary>
        /// Gets the toggle's visual container.
        /// </summary>
        public RectTransform Visual
        {
            get
            {
                return visual;
            }
        }

        /// <summary>
        /// Gets the toggle's label.
        /// </summary>
        public TextMeshProUGUI Label
        {
            get
            {
                return label;
            }
        }

        /// <summary>
        /// Gets the background object.
        /// </summary>
        public Graphic Background
        {
            get
            {
                return background;
            }
        }

        public void Toggle()
        {
            // Goes through isOn, so listeners and the animated style with sound both run.
            isOn = !isOn;
        }

        /// <summary>
        /// Use with caution!
        /// Applies style without animation, does not check if style asset are existant.
        /// </summary>
        /// <param name="newStyle"></param>
        public void SetStyleInstant(ToggleStyle newStyle)
        {
            style = newStyle;
            ApplyStyleInstant();
        }

        /// <summary>
        /// Use with caution!
        /// Applies value without animation and sound
        /// </summary>
        /// <param name="on"></param>
        public void SetValueInstant(bool on)
        {
            // onValueChanged still fires here for other listeners; Toggled skips the animated style.
            settingInstant = true;
            try
            {
                isOn = on;
            }
            finally
            {
                settingInstant = false;
            }
            ApplyStyleInstant();
        }

        protected override void Awake()
        {
            base.Awake();

            if (style != null)
            {
                // Runs before UseSound is set to true, so the initial styling stays silent.
                style.ApplyStyle(this, true);
            }
            // Added after the first style pass, so the initial state does not trigger Toggled.
            onValueChanged.AddListener(Toggled);

            UseSound = true;
        }

        private void Toggled(bool on)
        {
            if (style != null && !settingInstant)
            {
                style.ApplyStyle(this, false);
            }
        }

        /// <summary>
        /// Applies the style without animation, even if an animator is found
        /// </summary>
        private void ApplyStyleInstant()
        {
            if (style != null)
            {
                style.ApplyStyle(this, true);
            }
        }
    }
}
