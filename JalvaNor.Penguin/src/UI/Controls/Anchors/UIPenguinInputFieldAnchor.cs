using JalvaNor.Penguin.UI.Controls.Styles;
using JalvaNor.Platypus.Localisation;
using TMPro;
using UnityEngine;

namespace JalvaNor.Penguin.UI.Controls.Anchors
{
    /// <summary>
    /// Spawns an input field with a localised placeholder, a style, a content type and optional
    /// lifting.
    /// </summary>
    [ExecuteInEditMode]
    public class UIPenguinInputFieldAnchor : UIAnchor
    {
        [Header("Localization")] [SerializeField]
        private string key;

        [Header("Style")] [SerializeField] private InputFieldStyle style;

        [SerializeField] private TMP_InputField.ContentType contentType;

        [Header("Lift container (optional)")] [SerializeField]
        private RectTransform container;

        [SerializeField] private bool doLift;

        [ContextMenu("Refresh")]
        public override void SpawnPrefab()
        {
            base.SpawnPrefab();

            var cast = GetPrefabObject<PenguinInputField>();

            // key is a localisation key, not the text shown.
            cast.PlaceholderText = LanguageManager.Instance.GetLocalisedString(key);
            cast.SetStyle(style);
            cast.ContentType = contentType;
            // container may be left empty; it is passed on as is along with doLift.
            cast.LiftContainer = container;
            cast.DoLift = doLift;
        }

        public string Key
        {
            get => key;
            set
            {
                // Stored first so a later Refresh keeps the new key, then applied to the live
                // field.
                key = value;
                GetPrefabObject<PenguinInputField>().PlaceholderText =
                    LanguageManager.Instance.GetLocalisedString(key);
            }
        }

        public TMP_InputField.ContentType ContentType
        {
            get => contentType;
            set
            {
                contentType = value;
                // Pushed at once to the spawned field, which must already exist.
                GetPrefabObject<PenguinInputField>().ContentType = contentType;
            }
        }

        public PenguinInputField GetPrefabObject()
        {
            return GetPrefabObject<PenguinInputField>();
        }
    }
}
