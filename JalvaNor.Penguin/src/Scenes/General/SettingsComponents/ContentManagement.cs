/*
 * Abstract base for a settings panel that lists catalog items by category with select-all toggles.
 * Subclasses supply behaviours, loading, item views, selection and size checks through the
 * abstract methods. In Awake this class wires each category toggle into a panel-wide select-all
 * toggle. When a UiItem on the same object finishes showing, it clears, reloads and re-sizes the
 * content. Panel states swap through SetBehaviour, and AnyValueChangedEvent reports whether any
 * item in any category is selected.
 */
using System.Collections.Generic;
using JalvaNor.Penguin.Source.Model;
using JalvaNor.Penguin.UI.Animation;
using JalvaNor.Penguin.Util;
using UnityEngine;

namespace JalvaNor.Penguin.Scenes.General.SettingsComponents
{
    public abstract class ContentManagement : MonoBehaviour
    {
        protected List<ContentManagementCategory> categories = new List<ContentManagementCategory>();
        [SerializeField] protected SelectAllToggle selectAllToggle;
        
        private ContentManagementBehaviour currentBehaviour;

        #region Abstract methods
        
        protected abstract void LoadBehaviours();
        protected abstract void LoadContent();
        protected abstract void InstantiateItemView(WapitiCatalogItem item);
        protected abstract List<SettingsContentItemView> Selection();
        protected abstract void ClearAllContent();
        protected abstract void CheckAllSizes();
        protected abstract void AnySelected(bool anySelected);

        #endregion
        
        #region MonoBehaviour Overrides

        protected virtual void Awake()
        {
            // LoadBehaviours runs first and categories starts empty, so categories must be filled
            // by then for the loop below to register their toggles.
            LoadBehaviours();
            
            foreach (var category in categories)
            {
                selectAllToggle.RegisterToggle(category.Toggle.Toggle);
            }

            // Clear and load on show complete of UI item.
            var uiItem = GetComponent<UiItem>();
            if (uiItem != null)
            {
                uiItem.OnShowComplete += OnShowComplete;
            }
        }

        protected virtual void Start()
        {
            
        }

        protected virtual void OnEnable()
        {
            
        }

        protected virtual void OnDisable()
        {

        }

        protected virtual void OnDestroy()
        {
            var uiItem = GetComponent<UiItem>();
            if (uiItem != null)
            {
                uiItem.OnShowComplete -= OnShowComplete;
            }
        }
        
        #endregion

        #region UI Callbacks

        
        protected virtual void OnShowComplete()
        {
            
            // Clearing first keeps a reload from stacking new views on old ones; sizes are checked
            // only after LoadContent has created the views they sum.
            ClearAllContent();
            LoadContent();
            CheckAllSizes();
        }

        protected void SetBehaviour(ContentManagementBehaviour behaviour)
        {
            if (behaviour == null) return;
            
            PLog.Info(nameof(ContentManagement), $"Setting behaviour to {behaviour.GetType()}");
            // The old state's Cleanup runs before the new Setup, and a null behaviour is ignored
            // before anything is logged.
            currentBehaviour?.Cleanup();
            behaviour.Setup();
            currentBehaviour = behaviour;
        }
        
        protected void AnyValueChangedEvent(bool isOn)
        {
            // A toggle switching on proves a selection exists without a scan; switching off needs
            // the scan below, which stops at the first toggled view in any category, so two
            // selected views with one turned off still report true.
            if (isOn) AnySelected(true);
            else
            {
                foreach (var category in categories)
                {
                    foreach (var view in category.Selection)
                    {
                        if (view.Toggle.isOn)
                        {
                            AnySelected(true);
                            return;
                        }
                    }
                }
                AnySelected(false);

            }
        }

        #endregion
    }
}
