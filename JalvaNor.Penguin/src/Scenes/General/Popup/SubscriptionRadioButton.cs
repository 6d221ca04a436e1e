/*
 * Wraps a radio button anchor and a label as one list entry: its properties pass straight through
 * to the anchor or its prefab object. Awake applies the serialized style and subscribes to the
 * prefab's SelectedChanged, which is relayed as a bool through onSelectedChanged.
 */
using JalvaNor.Penguin.UI.Controls;
using JalvaNor.Penguin.UI.Controls.Anchors;
using JalvaNor.Penguin.UI.Controls.Styles;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace JalvaNor.Penguin.Scenes.General.Popup
{
    public class SubscriptionRadioButton : MonoBehaviour
    {
        #region Constants

        // EMPTY

        #endregion

        #region Private variables

        #region Unity-Editor Assigned

        [SerializeField]
        private UIPenguinRadioButtonAnchor radioButtonAnchor;

        [SerializeField]
        private RadioButtonStyle radioButtonStyle;

        [SerializeField]
        private TextMeshProUGUI lblSubscription;

        #endregion

        #endregion

        #region Public variables

        /// <summary>
        /// Public event the popup subscribes to; it receives only the new selected state.
        /// </summary>
        public Toggle.ToggleEvent onSelectedChanged = new Toggle.ToggleEvent();

        public bool IsOn
        {
            set => radioButtonAnchor.IsOn = value;
            get => radioButtonAnchor.IsOn;
        }

        public object Value
        {
            set => radioButtonAnchor.Value = value;
            get => radioButtonAnchor.Value;
        }

        public string Text
        {
            set => lblSubscription.text = value;
            get => lblSubscription.text;

        }

        public RadioButtonStyle Style
        {
            // Read and written on the prefab object behind the anchor.
            set => radioButtonAnchor.GetPrefabObject().Style = value;
            get => radioButtonAnchor.GetPrefabObject().Style;
        }

        public ToggleGroup Group
        {
            set => radioButtonAnchor.GetPrefabObject().group = value;
            get => radioButtonAnchor.GetPrefabObject().group;
        }

        #endregion

        #region Unity methods

        /// <summary>
        /// Applies the serialized style without animation; a style set later through Style replaces
        /// it.
        /// </summary>
        private void Awake()
        {
            radioButtonAnchor.GetPrefabObject().SetStyleInstant(radioButtonStyle);
            radioButtonAnchor.GetPrefabObject().SelectedChanged += OnSelectedChanged;
        }

        #endregion

        #region Callback methods

        // EMPTY

        #endregion

        #region Protected methods
        
        protected void OnDestroy()
        {
            // Drops listeners added by the popup when this button is destroyed.
            onSelectedChanged.RemoveAllListeners();
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Relays the selected state of the prefab button to onSelectedChanged listeners.
        /// </summary>
        private void OnSelectedChanged(PenguinRadioButton sender, bool selected)
        {
            onSelectedChanged?.Invoke(selected);
        }

        #endregion
    }
}
