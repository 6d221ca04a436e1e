/*
 * Holds the item views of one content category, creating them from a prefab under Content and
 * registering each view's toggle with the category's select-all toggle. Add, Remove and Clear keep
 * the list, the size label and the empty-state visuals in step. An empty category hides its
 * toggle, shows the empty markers and dims its CanvasGroup to 0.4 alpha and no input.
 */
using System.Collections.Generic;
using System.Linq;
using JalvaNor.Penguin.Source.Model;
using JalvaNor.Penguin.UI;
using TMPro;
using UnityEngine;
using JalvaNor.Platypus.Util;

namespace JalvaNor.Penguin.Scenes.General.SettingsComponents
{
    public class ContentManagementCategory : MonoBehaviour
    {
        [SerializeField] private string namedType;
        public string NamedType => namedType;

        public SelectAllToggle Toggle;
        public Transform ToggleEmpty;
        public Transform Content;
        public Transform ContentEmpty;

        public SettingsContentItemView ItemViewPrefab;

        private List<SettingsContentItemView> views = new List<SettingsContentItemView>();
        /// <summary>
        /// Builds a new list on every read, filtered to views whose toggle is on.
        /// </summary>
        public List<SettingsContentItemView> Selection => views.Where(view => view.Toggle.isOn).ToList();

        public TextMeshProUGUI SizeLabel;
        private CanvasGroup canvasGroup;


        private void Awake()
        {
            canvasGroup = gameObject.GetComponent<CanvasGroup>(true);
        }

        public SettingsContentItemView Create()
        {
            var createdView = Instantiate(ItemViewPrefab);
            Add(createdView);
            return createdView;
        }

        private bool Add(SettingsContentItemView view)
        {
            // A view already in the list is refused and left untouched, returning false.
            if (views.Contains(view)) return false;

            view.transform.SetParent(Content);
            view.transform.ResetTransform();
            view.Category = this;
            Toggle.RegisterToggle(view.Toggle);
            
            views.Add(view);
            UpdateFileSizeLabel();
			
            Toggle.gameObject.SetActive(true);
            ToggleEmpty.gameObject.SetActive(false);
            ContentEmpty.gameObject.SetActive(false);
            canvasGroup.alpha = 1;
            canvasGroup.interactable = true;

            return true;
        }

        public bool Remove(SettingsContentItemView view)
        {
            if (!views.Contains(view)) return false;
            
            view.Category = null;
            Toggle.UnregisterToggle(view.Toggle);

            views.Remove(view);
            // Destroyed at once rather than at frame end, so the view is gone before the label and
            // empty state update.
            DestroyImmediate(view.gameObject);
            UpdateFileSizeLabel();
			
            Toggle.gameObject.SetActive(views.Count != 0);
            ToggleEmpty.gameObject.SetActive(views.Count == 0);
            ContentEmpty.gameObject.SetActive(views.Count == 0);
            canvasGroup.alpha = views.Count == 0 ? 0.4f : 1;
            canvasGroup.interactable = views.Count == 0 ? false : true;

            return true;
        }

        public void Clear()
        {
            Toggle.UnregisterAllToggles();
            // The loop only destroys game objects and leaves the list unchanged, so the
            // enumeration stays valid until views.Clear empties it.
            foreach (var view in views)
            {
                DestroyImmediate(view.gameObject);
            }
            
            views.Clear();
            UpdateFileSizeLabel();
			
            Toggle.gameObject.SetActive(views.Count != 0);
            ToggleEmpty.gameObject.SetActive(views.Count == 0);
            ContentEmpty.gameObject.SetActive(views.Count == 0);
            canvasGroup.alpha = views.Count == 0 ? 0.4f : 1;
            canvasGroup.interactable = views.Count == 0 ? false : true;
        }

        public void UpdateFileSizeLabel()
        {
            long fileSize = GetFileSize();
            // A zero total, as in an empty category or one whose views have no data, leaves the
            // label blank instead of showing a zero size.
            if (fileSize > 0) SizeLabel.text = FileSize.Format(fileSize);
            else SizeLabel.text = "";
        }

        /// <summary>
        /// Views without data are skipped; with sizes 100 and 300 and only the second toggled,
        /// selected=true returns 300 and the default returns 400.
        /// </summary>
        public long GetFileSize(bool selected = false)
        {
            long fileSize = 0;
            foreach (var view in views)
            {
                if (view.GetData() == null) continue;
                if (!selected || view.Toggle.isOn) fileSize += view.GetData().FileSize;
            }

            return fileSize;
        }
    }
}
