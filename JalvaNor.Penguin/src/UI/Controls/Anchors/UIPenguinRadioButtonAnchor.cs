using System.Collections.Generic;
using JalvaNor.Penguin.UI.Controls.Styles;
using UnityEngine;

namespace JalvaNor.Penguin.UI.Controls.Anchors
{
    /// <summary>
    /// Sets up a radio button without a sound during setup.
    /// </summary>
    [ExecuteInEditMode]
    public class UIPenguinRadioButtonAnchor : UIAnchor
    {
        [Header("Style (optional)")] [SerializeField]
        private RadioButtonStyle style;

        [SerializeField] private bool isOn;

        [ContextMenu("Refresh")]
        public override void SpawnPrefab()
        {
            base.SpawnPrefab();

            var prefabRadioButton = GetPrefabObject();

            var useSound = prefabRadioButton.UseSound;
            // Sound is off while style and state are set, so spawning does not play the toggle
            // sound.
            prefabRadioButton.UseSound = false;
            
            if (style != null)
            {
                prefabRadioButton.SetStyleInstant(style);
            }

            prefabRadioButton.isOn = isOn;

            // Sound is restored at frame end, after the change set above; this needs AppController
            // and its CoroutineSlave.
            App.AppController.Instance.CoroutineSlave.StartCoroutine(SetUseSound(prefabRadioButton, useSound));
        }

        public PenguinRadioButton GetPrefabObject()
        {
            return GetPrefabObject<PenguinRadioButton>();
        }

        private static System.Collections.IEnumerator SetUseSound(PenguinRadioButton toggle, bool use)
        {
            yield return new WaitForEndOfFrame();

            toggle.UseSound = use;
        }

        public bool IsOn
        {
            // Read from the live button, so it shows user changes the serialized field lacks.
            get => GetPrefabObject<PenguinRadioButton>().isOn;
            set
            {
                isOn = value;
                GetPrefabObject().isOn = isOn;
            }
        }

        public object Value
        {
            get => GetPrefabObject().Value;
            set => GetPrefabObject().Value = value;
        }
    }
}
