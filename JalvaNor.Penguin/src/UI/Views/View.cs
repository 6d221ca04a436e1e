/*
 * Base class for every screen that ViewController manages. Initialize stores the data, activates
 * the object and runs the overridable Load coroutine. OnVisualShowComplete fires once Load has
 * finished and no transition is running. This is checked after Load and again from ShowComplete,
 * so whichever finishes last raises the event. Subclasses set InTransition while animating. Close
 * is ignored during a transition and otherwise hands the view to ViewController, which reads the
 * public flags to decide stacking, sorting, history and destruction.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using JalvaNor.Penguin.Scenes.General.Loading;
using JalvaNor.Penguin.Source.Managers;
using JalvaNor.Penguin.Source.Util;
using JalvaNor.Penguin.UI.Animation;
using JalvaNor.Penguin.Util;
using Debug = UnityEngine.Debug;

namespace JalvaNor.Penguin.UI.Views
{
    public abstract class View : MonoBehaviour
    {
        public const string BACK_BEHAVIOUR_KEY = "view.back.behaviour";

        public bool InTransition { get; protected set; }
        public bool IsInitialized { get; private set; }
        public bool IsDeactivated { get; private set; }

        [Header("View Settings")]
        [Tooltip("Destroy the Game Object when view is closed")]
        public bool DestroyWhenClosed = true;
        [Tooltip("Disable views that are under this one in the stack")]
        public bool DisableViewsUnderneath = true;
        [Tooltip("Make sure this view is always on top")]
        public bool AlwaysOnTop = false;
        [Tooltip("Don't include this view in the view history")]
        public bool ExcludeFromViewHistory = false;

        public System.Action OnVisualShow;
        public System.Action OnVisualShowComplete;
        public System.Action OnVisualHide;
        public System.Action<View> OnVisualHideComplete;
        public System.Action OnClose;

        ViewData viewData;
        public ViewData ViewData
        {
            get { return viewData; }
            protected set
            {
                // Null is replaced by an empty ViewData, so the property is non-null once it has
                // been set. Before the first assignment it is null.
                viewData = value ?? new ViewData();
            }
        }

        virtual protected void Awake() { }
        virtual protected void Start() { }

        public virtual void Initialize(ViewData vd)
        {
            ViewData = vd;
            gameObject.SetActive(true);

            // The coroutine runs on this MonoBehaviour, so it stops if the GameObject is
            // deactivated or destroyed before Load ends.
            StartCoroutine(InternalLoadRoutine());
        }

        IEnumerator InternalLoadRoutine()
        {
            yield return Load();
            // Nothing in this class resets IsInitialized; Reactivate and Deactivate leave it as it
            // is.
            IsInitialized = true;

            CheckShowComplete();
        }

        protected virtual IEnumerator Load()
        {
            yield break;
        }

        protected virtual void ShowLoadingState(bool loading)
        {
            if (loading)
            {
                ViewController.Instance.ShowLoadingView();
            }
            else
            {
                ViewController.Instance.HideLoadingView();
            }
        }

        public void Close()
        {
            // Ignored while showing or hiding, so back presses during an animation do nothing.
            if (!InTransition)
            {
                OnClose?.Invoke();
                ViewController.Instance.CloseView(this);
            }
        }

        public virtual void OnBackPressed()
        {
            Close();
        }

        [ContextMenu("Visual Show")]
        public virtual void VisualShow()
        {
            OnVisualShow?.Invoke();
        }

        protected virtual void ShowComplete()
        {
            CheckShowComplete();
        }

        /// <summary>
        /// Reuses the current data, which passes through the ViewData setter again.
        /// </summary>
        public void Reactivate()
        {
            Reactivate(ViewData);
        }

        public virtual void Reactivate(ViewData vd)
        {
            ViewData = vd;
            IsDeactivated = false;
        }

        public virtual void Deactivate()
        {
            IsDeactivated = true;
        }

        [ContextMenu("Visual Hide")]
        public virtual void VisualHide()
        {
            OnVisualHide?.Invoke();
        }

        /// <summary>
        /// For example, if the show animation ends before Load, completion is reported when Load
        /// finishes, and the other way round.
        /// </summary>
        private void CheckShowComplete()
        {
            if (IsInitialized && !InTransition)
            {
                OnVisualShowComplete?.Invoke();
            }
        }
    }
}
