/*
 * Lays out catalog items in a grid whose row count is capped by SetMaxSize, and sizes its layout
 * element and content container from that count. Search shows or hides each control by testing its
 * item's keywords against a SearchData. It also swaps the placeholder text between the original
 * label and a localised no-matches message. CancelSearch shows the controls again and restores the
 * original label.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JalvaNor.Penguin.Managers;
using JalvaNor.Penguin.Model;
using JalvaNor.Penguin.Model.Wapiti;
using JalvaNor.Penguin.Source.Model;
using JalvaNor.Penguin.UI.Animation;
using JalvaNor.Penguin.Util;
using JalvaNor.Platypus.Localisation;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace JalvaNor.Penguin.Scenes.General.Catalog.Scripts
{
    public class CatalogItemGroup : BaseCatalogGroup<ICatalogItem>, ISearchable
    {
        [SerializeField]
        private CatalogItemControl controlPrefab;

        /// <summary>
        /// Upper bound on grid rows. SetSizeInternal clamps any requested size into 1..maxSize.
        /// </summary>
        private int maxSize = 1;

        [SerializeField]
        [Header("Layout")]
        private LayoutElement layout;

        [SerializeField]
        private RectTransform contentContainer;

        /// <summary>
        /// Height added on top of the grid rows when computing the layout's minimum height.
        /// </summary>
        [SerializeField]
        private float headerSize = 204;

        [SerializeField]
        private GridLayoutGroup grid;

        private LocalisableTextMeshProUGUI placeholderLabel;
        private string initLabelLocaleKey = "";
        /// <summary>
        /// Locale key for the no-matches text. Its "{0}" is replaced with the localised
        /// CornerLocaleKey text.
        /// </summary>
        private const string NO_MATCHES_LOCALE = "catalog.search.no_matches";

        public string CornerLocaleKey;

        protected override List<ICatalogItem> Items { get; set; } = new List<ICatalogItem>();

        private void Start()
        {
            if (this.placeHolder == null)
            {
                return;
            }
            
            this.placeholderLabel = this.placeHolder.GetComponent<LocalisableTextMeshProUGUI>();
            if (placeholderLabel == null)
            {
                return;
            }

            // Keeps the label's locale key. If the label has none, the displayed text is kept
            // instead, so later lookups use that text as the key.
            this.initLabelLocaleKey = this.placeholderLabel.GetKey() ?? placeholderLabel.GetComponent<TextMeshProUGUI>().text;
        }

        protected override BaseCatalogControl<ICatalogItem> GetPrefab(ICatalogItem wapitiCatalogItem)
        {
            return this.controlPrefab;
        }

        /// <summary>
        /// maxSize is set first, so the clamp in SetSizeInternal reduces to max(1, size) here.
        /// </summary>
        public void SetMaxSize(int size)
        {
            this.maxSize = size;
            this.SetSizeInternal(size);
        }

        private void SetSizeInternal(int size)
        {
            var constraintCount = Mathf.Min(Mathf.Max(1, size), this.maxSize);
            this.grid.constraintCount = constraintCount;
            // Assumes constraintCount counts rows. For example, 2 rows of 300-high cells with 20
            // spacing give 2*300 + 1*20 = 620, and minHeight becomes 204 + 620 = 824.
            var cellHeight = (constraintCount * this.grid.cellSize.y) + ((constraintCount - 1) * this.grid.spacing.y);
            this.layout.minHeight = this.headerSize + cellHeight;
            var sizeDelta = this.contentContainer.sizeDelta;
            sizeDelta.y = cellHeight;
            this.contentContainer.sizeDelta = sizeDelta;
        }

        /// <summary>
        /// Assumes Controls[i] is the control for Items[i]. Non-matching controls are hidden
        /// instantly and then deactivated. Returns the number of matches. The placeholder is only
        /// touched when Start found a localisable label.
        /// </summary>
        public virtual int Search(SearchData searchData)
        {
            Animate = false;

            int count = 0;
            for (var i = 0; i < this.Items.Count; i++)
            {
                var itemMatches = searchData.IsMatch(Items[i].Keywords);

                if (itemMatches)
                {
                    Controls[i].gameObject.SetActive(true);
                    Controls[i].Show();
                    count++;
                }
                else
                {
                    Controls[i].InstantHide();
                    Controls[i].gameObject.SetActive(false);
                }
            }

            if (this.placeholderLabel == null) return count;

            if (this.placeHolder != null)
            {
                this.placeHolder.SetInstantVisibility(count <= 0);
            }

            string text = LanguageManager.Instance.GetLocalisedString(count <= 0 ? NO_MATCHES_LOCALE : this.initLabelLocaleKey);

            if (count <= 0)
            {
                string cornerText = LanguageManager.Instance.GetLocalisedString(CornerLocaleKey);
                text = text.Replace("{0}", cornerText);
            }

            // The string passed to SetKey has already been localised.
            this.placeholderLabel.SetKey(text);

            return count;
        }


        /// <summary>
        /// Non-null controls are shown again. The placeholder is visible only when the grid has no
        /// children.
        /// </summary>
        public virtual void CancelSearch()
        {
            foreach (var item in Controls)
            {
                if (item == null) continue;
                item.Show();
            }

            if (this.placeholderLabel != null)
            {
                this.placeholderLabel.SetKey(LanguageManager.Instance.GetLocalisedString(this.initLabelLocaleKey));
            }

            if (placeHolder != null)
            {
                this.placeHolder.SetInstantVisibility(this.grid.transform.childCount <= 0);
            }
        }
    }
}
