using System;
using JalvaNor.Penguin.UI.Controls.Styles;
using UnityEngine;
using UnityEngine.UI;

namespace JalvaNor.Penguin.UI.Controls
{
    /// <summary>
    /// Toggle that delegates its look and its click sound to a RadioButtonStyle asset; with no
    /// style assigned, nothing is recoloured and no sound plays.
    /// </summary>
    public class PenguinRadioButton : Toggle
    {
        [SerializeField] private RadioButtonStyle style;
        [SerializeField] private Graphic background;

        /// <summary>
        /// Gets the style object that determines this radiobutton's vissual form.
        /// Should only be set using the setter. NEVER change the object's assets directrly.
        /// </summary>
        public RadioButtonStyle Style
        {
            get
            {
                return style;
            }
            set
            {
                style = value;
                // Applied with animation, so assigning a style at runtime can also play the toggle
                // sound.
                this.ApplyStyle(false);
            }
        }

        /// <summary>
        /// Opaque payload for callers; this class never reads it.
        /// </summary>
        public object Value { get; set; }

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

        public Graphic Graphic
        {
            get { return graphic; }
        }

        /// <summary>
        /// Raised after the style has been reapplied, so handlers see the new colours.
        /// </summary>
        public event Action<PenguinRadioButton, bool> SelectedChanged;

        /// <summary>
        /// Set to false if you don't want to play a sound when toggling
        /// </summary>
        public bool UseSound { get; set; }

        /// <summary>
        /// If true, only play a sound if the button's state is on when toggled
        /// </summary>
        public bool UseOnSoundOnly { get; set; }


        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Removes every listener on onValueChanged, including ones added in the inspector or
            // by other scripts.
            onValueChanged.RemoveAllListeners();
        }

        protected override void Awake()
        {
            base.Awake();

            // Applied before the listener is added, so the initial state never raises
            // SelectedChanged.
            this.ApplyStyle(true);
			onValueChanged.AddListener(OnValueChanged);

            // Set after the first ApplyStyle, so that call runs with UseSound still false and
            // stays silent.
            UseSound = true;
        }

        /// <summary>
        /// Internal callback to listen to onValueChanged
        /// </summary>
        /// <param name="on"></param>
        private void OnValueChanged(bool on)
        {
            ApplyStyle(false);

            if (SelectedChanged != null)
            {
                SelectedChanged.Invoke(this, on);
            }
        }

        /// <summary>
        /// Use with caution!
        /// Applies style without animation, does not check if style asset are existant.
        /// </summary>
        /// <param name="newStyle"></param>
        public void SetStyleInstant(RadioButtonStyle newStyle)
        {
            style = newStyle;
            ApplyStyle(true);
        }

        /// <summary>
        /// Use with caution!
        /// Applies value without animation and sound
        /// </summary>
        /// <param name="on"></param>
        public void SetValueInstant(bool on)
        {
            // Setting isOn still fires onValueChanged, so SelectedChanged is raised and ApplyStyle
            // runs twice.
            isOn = on;
            ApplyStyle(true);
        }

        /// <summary>
        /// Applies the style to the toggle
        /// </summary>
		/// <param name="instant">If true, no animations are played</param>
		private void ApplyStyle(bool instant)
        {
            if (style != null)
            {
                style.ApplyStyle(this, instant);
            }
        }
    }
}
