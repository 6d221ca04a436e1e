/*
 * Instantiates a prefab RectTransform as a child of this object and fits it to this object's rect,
 * both in the editor and in play mode. The instance is kept in a serialized field, so one spawned
 * in edit mode is saved with the scene, and Awake spawns only when none exists. SpawnPrefab first
 * removes any earlier instance, then optionally copies this rect's anchors and pivot, then
 * stretches the instance on the axes chosen by matchWidth and matchHeight.
 */
using JalvaNor.Penguin.UI.Animation;
using JalvaNor.Penguin.Util;
using UnityEngine;

namespace JalvaNor.Penguin.UI.Controls
{
    /// <summary>
    /// Replicates the container with an objects position and size from
    /// the editor in game
    /// </summary>
    [ExecuteInEditMode]
    [SelectionBase]
    public class UIAnchor : MonoBehaviour
    {
        private const string TAG = nameof(UIAnchor);

        #region Serialized Properties

        [Header("Anchor settings")] [SerializeField]
        protected RectTransform prefab;

        //default to true, as anchor containers are mostly supposed to stretch
        [SerializeField] protected bool matchWidth = true;
        [SerializeField] protected bool matchHeight = true;
        /// <summary>
        /// When true, the instance keeps the prefab's own anchors and pivot instead of copying this
        /// object's before any axis matching.
        /// </summary>
        [SerializeField] protected bool keepAnchors = false;

        [SerializeField] protected RectTransform prefabInstance;

        #endregion

        #region Methods

        protected void Awake()
        {
            if (prefabInstance == null)
            {
                SpawnPrefab();
            }
        }

        [ContextMenu("State")]
        public virtual void SpawnPrefab()
        {
            // Unity's overloaded equality reports a destroyed component as null, so this guards a
            // call, for example from the context menu, on a component that is already destroyed.
            if (this == null)
            {
                PLog.Error(TAG,"'this' is null! o.O",nameof(SpawnPrefab));
                return;
            }
            
            // The old instance is removed even when prefab turns out to be null, so clearing the
            // prefab and respawning leaves no instance.
            DestroyPrefabInstance();
            
            if (prefab == null)
            {
                PLog.Warning(TAG,"prefab is null.",nameof(SpawnPrefab));
                return;
            }

            prefabInstance = Instantiate(prefab, transform, false);
            prefabInstance.gameObject.SetActive(true);

            var rectTransform = (RectTransform) transform;

            if (!keepAnchors)
            {
                //match container size
                prefabInstance.anchorMax = rectTransform.anchorMax;
                prefabInstance.anchorMin = rectTransform.anchorMin;
                prefabInstance.pivot = rectTransform.pivot;
            }

            prefabInstance.localPosition = Vector3.zero;

            if (matchWidth && matchHeight)
            {
                prefabInstance.anchorMax = Vector2.one;
                prefabInstance.anchorMin = Vector2.zero;
                prefabInstance.sizeDelta = Vector2.zero;
                prefabInstance.localPosition = Vector3.zero;
                prefabInstance.anchoredPosition = Vector2.zero;
                prefabInstance.pivot = Vector2.one * 0.5f;
            }
            else if (matchWidth)
            {
                // With width only, the x anchors become 0 and 1 with a zero x size offset, so the
                // width follows this rect, while the y anchors, size and position from the prefab
                // or the copied anchors remain.
                prefabInstance.anchorMax = new Vector2(1, prefabInstance.anchorMax.y);
                prefabInstance.anchorMin = new Vector2(0, prefabInstance.anchorMin.y);
                prefabInstance.sizeDelta = new Vector2(0, prefabInstance.sizeDelta.y);
                prefabInstance.localPosition = new Vector2(0, prefabInstance.localPosition.y);
                prefabInstance.anchoredPosition = new Vector2(0, prefabInstance.anchoredPosition.y);
                prefabInstance.pivot = new Vector2(0.5f, prefabInstance.pivot.y);
            }
            else if (matchHeight)
            {
                prefabInstance.anchorMax = new Vector2(prefabInstance.anchorMax.x, 1);
                prefabInstance.anchorMin = new Vector2(prefabInstance.anchorMin.x, 0);
                prefabInstance.sizeDelta = new Vector2(prefabInstance.sizeDelta.x, 0);
                prefabInstance.localPosition =
                    new Vector2(prefabInstance.localPosition.x, 0);
                prefabInstance.anchoredPosition =
                    new Vector2(prefabInstance.anchoredPosition.x, 0);
                prefabInstance.pivot = new Vector2(prefabInstance.pivot.x, 0.5f);
            }

            if (Application.isPlaying)
            {
                // Only in play mode, and only when a UiItemChildren is on this object, is it told
                // to update its children after the instance changes.
                var itemChildren = this.GetComponent<UiItemChildren>();
                if (itemChildren != null)
                {
                    itemChildren.UpdateChildren();
                }
            }
        }

        protected void DestroyPrefabInstance()
        {
            if (prefabInstance == null) return;
            // DestroyImmediate works in edit mode, where Destroy is not allowed, and removes the
            // old child before the new one is created.
            DestroyImmediate(prefabInstance.gameObject);
            prefabInstance = null;
        }

        public T GetPrefabObject<T>()
        {
            if (prefabInstance == null)
            {
                SpawnPrefab();
            }

            // The instance is spawned lazily on first use; with no prefab assigned the result is
            // default(T), which is null for component types.
            return prefabInstance != null
                ? prefabInstance.gameObject.GetComponent<T>()
                : default(T);
        }

        private void SetHideFlagsRecursively(Transform parent)
        {
            parent.gameObject.hideFlags = HideFlags.HideInHierarchy | HideFlags.DontSaveInEditor |
                                          HideFlags.NotEditable | HideFlags.DontSaveInBuild;

            for (var i = 0; i < parent.childCount; i++)
            {
                SetHideFlagsRecursively(parent.GetChild(i));
            }
        }

        #endregion
    }
}
