/*
 * Base for settings panels: it keeps a stack of back-navigation callbacks tied to an optional back
 * button, and lets a parent view block input. Subclasses push actions with AddBackButtonAction.
 * Each back click pops and runs the most recent action, and the button stays visible only while
 * actions remain. SetInteraction has no effect until Setup has been given a parent view.
 */
#region

using System;
using System.Collections.Generic;
using JalvaNor.Penguin.UI.Controls;
using JalvaNor.Penguin.UI.Scripts.Components;
using JalvaNor.Penguin.UI.Views;
using UnityEngine;

#endregion

namespace JalvaNor.Penguin.Scenes.General.SettingsComponents
{
    public class SettingsComponentsBase : MonoBehaviour
    {
        #region Var's

        /// <summary>
        /// The stack is last in, first out: the action pushed most recently runs first on back.
        /// </summary>
        private Stack<Action> BackButtonActions = new Stack<Action>();
        protected InlineLoader LoaderPrefab => loaderPrefab;
        private SimpleView parentView;

        #endregion

        #region Inspector

        [SerializeField] protected InlineLoader loaderPrefab;
        [SerializeField] protected PenguinButton btnBack;

        #endregion

        #region Unity

        protected virtual void Awake()
        {
            if (btnBack != null)
            {
                btnBack.onClick.AddListener(OnBackClicked);
                // The button starts hidden unless actions were pushed before wake.
                btnBack.gameObject.SetActive(BackButtonActions.Count > 0);
            }
        }

        private void OnBackClicked()
        {
            if (btnBack != null && BackButtonActions.Count > 0)
            {
                BackButtonActions.Pop().Invoke();
                // Visibility is checked again after each pop, so with two pushed actions the
                // button hides after the second click.
                btnBack.gameObject.SetActive(BackButtonActions.Count > 0);
            }
        }

        public void AddBackButtonAction(Action action)
        {
            BackButtonActions.Push(action);

            if (btnBack != null)
            {
                btnBack.gameObject.SetActive(BackButtonActions.Count > 0);
            }
        }

        public void Setup(SimpleView parentView)
        {
            this.parentView = parentView;
        }

        #endregion

        #region Methods

        public void Show()
        {
            gameObject.SetActive(true);
        }

        protected void SetInteraction(bool interactable)
        {
            if (parentView != null)
            {
                // Disabling the parent's graphic raycaster stops pointer input from reaching the
                // view. With no parent set, this does nothing.
                this.parentView.GraphicsRaycaster.enabled = interactable;
            }
        }

        #endregion
    }
}
