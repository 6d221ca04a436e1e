using JalvaNor.Penguin.UI.Animation;
using JalvaNor.Penguin.UI.Controls.Styles;
using JalvaNor.Platypus.Localisation;
using UnityEngine;

namespace JalvaNor.Penguin.UI.Controls.Anchors
{
    /// <summary>
    /// Spawns a text button with localised text, an optional icon, a style and an optional
    /// animation override.
    /// </summary>
    [ExecuteInEditMode]
    public class UIPenguinTextButtonAnchor : UIAnchor
    {
        [Header("Localization")] [SerializeField]
        private string key;

        [Header("Style")] [SerializeField] private TextButtonStyle style;

        [SerializeField] [Tooltip("Can be null")]
        private UiAnimation overrideAnimation;

        [SerializeField] [Tooltip("Inverted")] private RectTransform icon;

        [ContextMenu("Refresh")]
        public override void SpawnPrefab()
        {
            base.SpawnPrefab();

            UpdatePrefab();
        }

        public void UpdatePrefab()
        {
            // Nothing has been spawned yet, so there is nothing to update.
            if (prefabInstance == null) return;

            var cast = GetPrefabObject<PenguinTextButton>();

            cast.Text = LanguageManager.Instance.GetLocalisedString(key);

            if (icon != null)
            {
                // The icon is added on each update, so a repeat Refresh calls AddIcon again with
                // it.
                cast.AddIcon(icon);
            }

            cast.SetStyle(style);

            // A null override keeps the button's own animation.
            if (overrideAnimation != null)
            {
                cast.OverrideAnimation(overrideAnimation);
            }
        }

        public string Key
        {
            get => key;
            set
            {
                key = value;
                GetPrefabObject<PenguinTextButton>().Text = LanguageManager.Instance.GetLocalisedString(key);
            }
        }

        /// <summary>
        /// Setting Style or Icon changes only the stored field; call UpdatePrefab to apply it.
        /// </summary>
        public TextButtonStyle Style
        {
            get => style;
            set => style = value;
        }

        public RectTransform Icon
        {
            get => icon;
            set => icon = value;
        }

        /// <summary>
        /// Looks on the anchor first, then on the spawned button. The != null check uses Unity's
        /// destroyed-object test.
        /// </summary>
        public UiItemBase UiItem
        {
            get
            {
                var item = GetComponent<UiItemBase>();
                return item != null ? item : GetPrefabObject().gameObject.GetComponent<UiItemBase>();
            }
        }

        public PenguinTextButton GetPrefabObject()
        {
            return GetPrefabObject<PenguinTextButton>();
        }
    }
}
