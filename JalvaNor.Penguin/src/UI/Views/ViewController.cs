/*
 * Scene-persistent singleton that owns all view instances and their order. ViewStack lists open
 * views from bottom to top, with the last entry on top. instancedViews caches created instances
 * for reuse by exact type. ViewHistory records the view covered by each opening, so CloseView can
 * bring it back. Opening a view deactivates the old top, records it in history, appends the new
 * view and re-sorts canvases, then initializes or reactivates and shows it. Views underneath are
 * hidden only after the new view reports show completion. Prefabs come from one of three
 * ViewContainer assets, chosen by a setting or the device type.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using JalvaNor.Penguin.Scenes.General.Loading;
using JalvaNor.Penguin.Source.Managers;
using JalvaNor.Penguin.Source.Util;
using JalvaNor.Penguin.Util;
using UnityEngine.Serialization;

namespace JalvaNor.Penguin.UI.Views
{
    public class ViewController : MonoBehaviour
    {
        private const string TAG = "ViewController";

        private static ViewController instance = null;
        /// <summary>
        /// Throws rather than returning null; HasInstance checks without the exception.
        /// </summary>
        public static ViewController Instance
        {
            get
            {
                if (instance == null)
                    throw new System.Exception("No instance of ViewController!");
                return instance;
            }
        }
        public static bool HasInstance()
        {
            return instance != null;
        }

        /// <summary>
        /// The type of the view last passed to CloseView; it stays set until the next close.
        /// </summary>
        public System.Type ReturnFromViewType { get; private set; }
        /// <summary>
        /// Only the top of ViewStack is checked. The solo and loading views are never placed in the
        /// stack.
        /// </summary>
        public bool InTransition() 
        {
            View tempView = GetTopView();
            return tempView != null && tempView.InTransition;
        }

        /// <summary>
        /// Instances created by GetViewInstance. A lookup returns the first entry whose runtime
        /// type equals the requested type instead of instantiating a new prefab.
        /// </summary>
        readonly List<View> instancedViews = new List<View>();
        public List<View> ViewStack { get; } = new List<View>();
        /// <summary>
        /// Each entry stores a type and data rather than an instance, so a view destroyed on close
        /// can be recreated from it.
        /// </summary>
        public Stack<HistoryEntry> ViewHistory { get; } = new Stack<HistoryEntry>();

        [Header("View containers")]
        [FormerlySerializedAs("viewContainer")]
        [SerializeField]
        ViewContainer tabletViewContainer;
        [SerializeField] ViewContainer phoneViewContainer;
        [SerializeField] ViewContainer desktopViewContainer;
        ViewContainer currentViewContainer;
        LoadingView loadingView;
        public System.Action<View> OnShowView;
        public System.Action<View> OnHideView;

        public class HistoryEntry
        {
            public readonly System.Type ViewType;
            public readonly ViewData Data;

            public HistoryEntry(System.Type viewType, ViewData data = null)
            {
                ViewType = viewType;
                Data = data;
            }
        }

        private void Awake()
        {
            if (instance == null || instance == this)
            {
                // First instance (scene view), or non instantiated view
                instance = this;
                DontDestroyOnLoad(gameObject);
            }
            else
            {
                // Destroy takes effect at the end of the frame, so the duplicate still runs
                // SetDefaultViewContainer below.
                Destroy(gameObject);
            }

            SetDefaultViewContainer();
        }

        void OnDestroy()
        {
            if (instance == this) instance = null;
        }

        void Update()
        {
            // Unity also reports the Android back button as Escape. An open solo view takes the
            // press before the top of the stack.
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                if (soloView != null)
                {
                    soloView.OnBackPressed();
                }
                else
                {
                    View view = GetTopView();
                    if (view != null) view.OnBackPressed();
                }
            }
        }

        public void OpenView(Type type, ViewData viewData)
        {
            // Reuses an instance of exactly this type, or instantiates the prefab from the current
            // container.
            View viewInstance = GetViewInstance(type, true);
            StackViewOnTop(viewInstance, viewData);
        }

        public void OpenView<T>(ViewData viewData = null) where T : View
        {
            T viewInstance = GetViewInstance<T>();
            StackViewOnTop(viewInstance, viewData);
        }

        /// <summary>
        /// The core of opening a view. If the stack is not empty and its top is a different view
        /// still in transition, the request is dropped: nothing is stacked, initialized or shown.
        /// Otherwise the old top is deactivated and OnHideView is raised, but it stays visible
        /// until the new view has finished showing.
        /// </summary>
        void StackViewOnTop(View view, ViewData viewData)
        {
            View oldTopView = GetTopView();

            if (ViewStack.Count > 0)
            {
                if (oldTopView != view)
                {
                    if (oldTopView.InTransition)
                    {
                        return;
                    }
                    else
                    {
                        oldTopView.Deactivate();
                        OnHideView?.Invoke(oldTopView);
                    }
                }

                if (view.DisableViewsUnderneath)
                {
                    // Delay removing the rest until we are visible

                    view.OnVisualShowComplete += delegate
                   {
                       // Walks down from the top, hiding every other view until it has hidden one
                       // that itself disables views underneath, since views below that one are
                       // already hidden. For example, with stack [A(disables), B, C(new)], B is
                       // hidden, then A, and the loop stops at A.
                       for (var i = ViewStack.Count - 1; i >= 0; i--)
                       {
                           var oldView = ViewStack[i];
                           if (oldView == view) continue;
                           if (oldView == null) continue;

                           // Views meant to be destroyed on close are destroyed when their hide
                           // completes. Reopening a view removes this handler further down.
                           if (oldView.DestroyWhenClosed)
                               oldView.OnVisualHideComplete += DestroyViewInstance;

                           oldView.VisualHide();

                           if (oldView.DisableViewsUnderneath)
                               break;
                       }
                   };
                }
            }
            else
            {
                // First view, set the view to be sorted below all other UI elements
                view.GetComponent<Canvas>().sortingOrder = 2;
            }

            // Store old view in history
            if (oldTopView != null && !oldTopView.ExcludeFromViewHistory)
            {
                // For example, opening C over B pushes B's type and B's current data.
                ViewHistory.Push(new HistoryEntry(oldTopView.GetType(), oldTopView.ViewData));
            }

            // A view already in the stack keeps its position and is not moved to the end.
            if (!ViewStack.Contains(view)) ViewStack.Add(view);

            // Update sorting orders of the stack
            UpdateSortingOrder();

            // Cancels a destroy left pending by an earlier close or cover, so a view reopened
            // during its hide animation survives.
            view.OnVisualHideComplete -= DestroyViewInstance;

            // A view deactivated while covered is reactivated with the new data. Any other view
            // runs Initialize.
            if (view.IsDeactivated)
                view.Reactivate(viewData);
            else
                view.Initialize(viewData);

            view.VisualShow();
            OnShowView?.Invoke(view);
        }

        /// <summary>
        /// Used when closing restores a view that no longer exists. The new instance is appended
        /// without touching history or deactivating other views. Because CloseView has already
        /// removed the closing view, the new one ends up on top.
        /// </summary>
        void AddViewBelow(View view, ViewData viewData)
        {
            // Add the new view to the view stack
            if (!ViewStack.Contains(view)) ViewStack.Add(view);

            // Open and show new view as an inactive instance
            if (view.IsDeactivated)
                view.Reactivate(viewData);
            else
                view.Initialize(viewData);

            // Update sorting orders of the new stack
            UpdateSortingOrder();

            // Show in background
            view.VisualShow();
        }

        /// <summary>
        /// Registers an externally created view for reuse and appends it to ViewStack, without
        /// initializing it, showing it or re-sorting the canvases.
        /// </summary>
        public void AddViewInstance(View view)
        {
            if (!instancedViews.Contains(view)) instancedViews.Add(view);
            ViewStack.Add(view);
        }

        public void CloseView(View viewToClose)
        {
            ReturnFromViewType = viewToClose.GetType();

            ViewStack.Remove(viewToClose);

            // Raising the canvas by two keeps the closing view drawn above the remaining ones
            // during its hide. For example, the top of a three-view stack moves from order 4 to 6.
            viewToClose.GetComponent<Canvas>().sortingOrder += 2;

            // The view is dropped from instancedViews at once, so a reopen during the hide creates
            // a new instance. The GameObject itself is destroyed only when the hide completes.
            if (viewToClose.DestroyWhenClosed)
            {
                instancedViews.Remove(viewToClose);
                viewToClose.OnVisualHideComplete += DestroyViewInstance;
            }

            viewToClose.VisualHide();
            OnHideView?.Invoke(viewToClose);

            // Reshows views from the top down until one that disables views underneath, undoing
            // what StackViewOnTop hid.
            if (viewToClose.DisableViewsUnderneath)
            {
                foreach (var tempView in Enumerable.Reverse(ViewStack))
                {
                    tempView.VisualShow();
                    if (tempView.DisableViewsUnderneath)
                        break;
                }
            }

            // Reopening B while B is on top pushes B itself into history. Closing B then drops
            // that entry, so the view before it is restored.
            if (!viewToClose.ExcludeFromViewHistory && ViewHistory.Count > 0 && ViewHistory.Peek().ViewType == viewToClose.GetType())
            {
                // Remove last entry in history, since we already were on that view before closing the last one
                ViewHistory.Pop();
            }

            if (ViewHistory.Count > 0)
            {
                HistoryEntry lastState = ViewHistory.Pop();
                // create is false, so this only finds an existing instance. A view destroyed on
                // close has left instancedViews and is recreated by the branch below.
                View viewInstance = GetViewInstance(lastState.ViewType, false);

                if (viewInstance != null)
                {
                    // Reactivation only restores data and state; its visibility comes from the
                    // reshow loop above.
                    viewInstance.Reactivate(lastState.Data);
                }
                else
                {
                    viewInstance = GetViewInstance(lastState.ViewType, true);
                    AddViewBelow(viewInstance, lastState.Data);
                }

                OnShowView?.Invoke(viewInstance);
            }
            else
            {
                Debug.LogWarning("No more views left!");
            }
        }

        /// <summary>
        /// Assigns orders from 2 upward in stack order. AlwaysOnTop views get 99 and do not advance
        /// the counter. For example, [A, B(always on top), C] gives 2, 99, 3.
        /// </summary>
        void UpdateSortingOrder()
        {
            int sortingOrder = 2;

            foreach (View tempView in ViewStack)
            {
                Canvas temp = tempView.GetComponent<Canvas>();
                temp.sortingOrder = tempView.AlwaysOnTop ? 99 : sortingOrder++;
            }
        }

        public View GetTopView()
        {
            if (ViewStack.Count == 0) return null;
            return ViewStack.Last();
        }
        
        /// <summary>
        /// Called from OnVisualHideComplete and from ClearHistory. It removes the view from both
        /// lists before the GameObject is destroyed at the end of the frame.
        /// </summary>
        void DestroyViewInstance(View view)
        {
            instancedViews.Remove(view);
            if (ViewStack.Contains(view))
                ViewStack.Remove(view);
            Destroy(view.gameObject);
        }

        T GetViewInstance<T>(bool create = true) where T : View
        {
            foreach (View view in instancedViews)
            {
                // Matching is by exact runtime type, not by subclass. A reused instance has its
                // GameObject activated.
                if (typeof(T) == view.GetType())
                {
                    view.gameObject.SetActive(true);
                    return (T)view;
                }
            }

            if (create == false)
                return null;

            // Parented to this controller, so views live under the persistent object and survive
            // scene loads.
            T newInstance = Instantiate(
                currentViewContainer.GetPrefab<T>(),
                transform
                );

            instancedViews.Add(newInstance);
            return newInstance;
        }

        /// <summary>
        /// Unlike the generic overload, this returns a reused instance without activating its
        /// GameObject.
        /// </summary>
        View GetViewInstance(Type type, bool create)
        {
            foreach (View view in instancedViews)
            {
                if (type == view.GetType())
                {
                    return view;
                }
            }

            if (create == false)
                return null;

            View newInstance = Instantiate(
                currentViewContainer.GetPrefab(type),
                transform
                );

            instancedViews.Add(newInstance);

            return newInstance;
        }

        /// <summary>
        /// Kept outside ViewStack and history. Escape is routed here while the field is set.
        /// </summary>
        View soloView;
        public void ShowSoloView<T>(ViewData viewData) where T : View
        {
            soloView = GetViewInstance<T>();
            soloView.Initialize(viewData);
            soloView.VisualShow();
            // Order 99 matches AlwaysOnTop views; the loading view uses 100 to stay above it.
            soloView.GetComponent<Canvas>().sortingOrder = 99;
            OnShowView?.Invoke(soloView);
        }

        public void CloseSoloView(View viewToClose)
        {
            // Dropped from the cache immediately, so the next ShowSoloView creates a new instance.
            // The old one is destroyed when its hide completes.
            instancedViews.Remove(viewToClose);
            viewToClose.OnVisualHideComplete += DestroyViewInstance;
            viewToClose.VisualHide();
            OnHideView?.Invoke(viewToClose);
        }

        public void ClearHistory()
        {
            // Keeps only the top view. All views below it are destroyed immediately rather than
            // hidden, and the history is emptied.
            if (ViewStack.Count > 1)
            {
                // Every view except the top is destroyed; counting down keeps the indices still to
                // visit from shifting.
                for (var i = ViewStack.Count - 2; i >= 0; i--)
                {
                    var oldView = ViewStack[i];
                    DestroyViewInstance(oldView);
                }
            }

            ViewHistory.Clear();
        }

        public void SetHistory(IList<HistoryEntry> newHistory)
        {
            ClearHistory();

            // Entries are pushed from the end backwards, so newHistory[0] ends up on top and is
            // restored first. For example, [B, A] restores B on the next close, then A.
            for (var i = newHistory.Count - 1; i >= 0; i--)
            {
                var entry = newHistory[i];
                ViewHistory.Push(entry);
            }
        }

        public void ShowLoadingView()
        {
            ShowLoadingView(null);
        }

        public void ShowLoadingView(ViewData viewData)
        {
            // Created once and kept. It is never put into ViewStack or history, and order 100
            // draws it above AlwaysOnTop views.
            if (loadingView == null)
            {
                loadingView = GetViewInstance<LoadingView>();
                loadingView.Initialize(viewData);
                loadingView.GetComponent<Canvas>().sortingOrder = 100;
            }

            // A HideComplete deactivates the object, so the view is reactivated only after a
            // completed hide. Otherwise the show is simply started again.
            if (!loadingView.gameObject.activeSelf)
            {
                loadingView.Reactivate(viewData);
            }
            loadingView.VisualShow();
        }

        public void HideLoadingView()
        {
            if (loadingView != null && loadingView.gameObject.activeSelf)
            {
                loadingView.VisualHide();
            }
        }

        public bool IsLoadingViewVisible()
        {
            // True only once fully shown; during a show or hide animation it reports false.
            return loadingView != null && loadingView.gameObject.activeSelf && !loadingView.InTransition;
        }

        public void SetViewContainer(ViewContainer newViewContainer)
        {
            // A null container keeps the current one. Only if none is set yet does it fall back to
            // the tablet container.
            if (newViewContainer == null)
            {
                PLog.Warning(TAG, "The requested viewController is not valid", "SetViewContainer");
                if (currentViewContainer == null)
                {
                    currentViewContainer = tabletViewContainer;
                }
                return;
            }

            currentViewContainer = newViewContainer;
        }

        public void SetDefaultViewContainer()
        {
            // A stored setting wins. Without one, the device type picks the mode, with tablet used
            // for anything other than phone or desktop.
            var viewMode = SettingsManager.Instance.GetStringSetting("settings_view_mode", "view_mode_unknown");

            if (viewMode.Equals("view_mode_unknown"))
            {
                switch (DeviceInformation.Type)
                {
                    default:
                        viewMode = "view_mode_tablet";
                        break;
                    case DeviceInformation.DeviceType.Phone:
                        viewMode = "view_mode_phone";
                        break;
                    case DeviceInformation.DeviceType.Desktop:
                        viewMode = "view_mode_desktop";
                        break;
                }
            }

            PLog.Info(TAG, "Setting ViewContainer to " + viewMode + " ", "SetDefaultViewContainer");
            switch (viewMode)
            {
                // Unrecognised mode strings fall through to the tablet container.
                default:
                case "view_mode_tablet":
                    SetViewContainer(tabletViewContainer);
                    break;
                case "view_mode_phone":
                    SetViewContainer(phoneViewContainer);
                    break;
                case "view_mode_desktop":
                    SetViewContainer(desktopViewContainer);
                    break;
            }
        }
    }
}
