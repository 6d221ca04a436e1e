/*
 * Shows one zizo key as a tile whose background color and icon come from the ZizoCollection passed
 * in through SetCollection. ProcessData records the key, looks up its entry and completes
 * immediately. A click reports the recorded key through OnClick.
 */
using System;
using System.Collections;
using JalvaNor.Penguin.Scenes.General.Catalog.Scripts;
using JalvaNor.Penguin.Scenes.General.Catalog.Zizo;
using JalvaNor.Penguin.UI.Animation;
using JalvaNor.Penguin.UI.Controls;
using UnityEngine;
using UnityEngine.UI;

namespace JalvaNor.Penguin.Scenes.General.Catalog
{
    public class ZizoControl : BaseCatalogControl<string>
    {
        [SerializeField]
        private UiItemBase uiItem;

        [SerializeField]
        private Graphic background;

        [SerializeField]
        private Image iconImage;

        [SerializeField]
        private PenguinButton button;

        private ZizoCollection zizoCollection;
        private string currentZizo;

        public Action<string> OnClick;

        private void Start()
        {
            // The click listener is added once, in Start.
            button.onClick.AddListener(Clicked);
        }

        public override void Show()
        {
            uiItem.SetVisibility(true);
        }

        public override void Hide()
        {
            uiItem.SetVisibility(false);
        }

        public override void InstantShow()
        {
            uiItem.SetInstantVisibility(true);
        }

        public override void InstantHide()
        {
            uiItem.SetInstantVisibility(false);
        }

        public override IEnumerator ProcessData(string zizo, Action onComplete = null)
        {
            currentZizo = zizo;
            // Returns early, still calling onComplete, when no collection is set or the key is
            // unknown, so the group's loading count still reaches zero for this tile.
            if (zizoCollection == null)
            {
                onComplete?.Invoke();
                yield break;
            }
            var zizoData = zizoCollection.GetZizoData(zizo);
            if (zizoData == null)
            {
                onComplete?.Invoke();
                yield break;
            }
            // Only a found entry changes the tile; otherwise the tile keeps its previous color and
            // icon.
            background.color = zizoData.Color;
            iconImage.sprite = zizoData.Icon;
            onComplete?.Invoke();
        }

        public override IEnumerator RefreshState(string zizo, Action onComplete = null)
        {
            onComplete?.Invoke();
            yield break;
        }

        /// <summary>
        /// Matches every key, so the group's update pass pairs existing tiles with items by
        /// position. With three tiles and four keys, the first three keys reuse those tiles without
        /// reloading their data, and only the fourth key gets a new tile.
        /// </summary>
        public override bool ItemEquals(string item)
        {
            return true;
        }

        public void SetCollection(ZizoCollection collection)
        {
            zizoCollection = collection;
        }

        private void Clicked()
        {
            OnClick?.Invoke(currentZizo);
        }
    }
}
