/*
 * Keeps a list of draggable objects and hooks each one's CMDraggable events to its own handlers.
 * While any of them is dragged, it moves the dragged object to the front sorting layer and turns
 * off every tracked Collider2D, then undoes both when the drag ends. During a drag it keeps the
 * object inside the screen area given by LayoutHelper. The static methods store a start position
 * and scale in the object's CMData and tween back to them later. A drop off screen, if enabled,
 * uses those stored values to send the item home.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JalvaNor.Penguin.Scenes.Games.Components;
using JalvaNor.Penguin.Util;
using JalvaNor.Platypus.Util;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Rendering;

namespace JalvaNor.Penguin.Scenes.Games.Helpers
{
    public class DragHelper
    {
        /// <summary>
        /// Every object here has its collider switched off and on as a group by StartDrag and
        /// StopDrag, whichever object is being dragged.
        /// </summary>
        private readonly List<GameObject> dragItems = new List<GameObject>();

        /// <summary>
        /// Read only when AddDragItem runs and copied into that item's CMData. Changing it later
        /// leaves items already added unchanged.
        /// </summary>
        public bool UseAudio = true;
        /// <summary>
        /// Like UseAudio, checked only inside AddDragItem, so it must be set before the items are
        /// added.
        /// </summary>
        public bool ReturnOnOffscreenDrop = true;

        public Action OnDragStart;
        public Action OnDragEnd;

        /// <summary>
        /// CMData keys shared by the instance and static methods. ReturnToStartPosition reads the
        /// audio key back, and the scale and position keys must be registered before the return
        /// tweens have anything to do.
        /// </summary>
        private const string USE_AUDIO_KEY = "drag.helper.use.audio";
        private const string IMAGE_START_POS_KEY = "drag.item.position.start";
        private const string IMAGE_START_SCALE = "drag.item.scale.start";
        private const string IMAGE_TARGET_SCALE = "drag.item.scale.target";

        #region New Methods

        public void AddDragItem(GameObject dragItem)
        {
            dragItems.Add(dragItem);
            var drag = dragItem.GetComponent<CMDraggable>(true);
            if (drag != null)
            {
                drag.OnBeginDrag.AddListener(StartDrag);
                drag.OnEndDrag.AddListener(StopDrag);
                drag.OnDrag.AddListener(Drag);
                if (ReturnOnOffscreenDrop)
                {
                    // CatchOffscreen is static and reads only CMData. It works only if
                    // RegisterStartPosition and/or RegisterDragScale were called for this item.
                    drag.OnOffscreenDrop.AddListener(CatchOffscreen);
                }
            }

            var data = dragItem.GetComponent<CMData>(true);
            data.SetData(USE_AUDIO_KEY, UseAudio);
        }

        public void RemoveDragItem(GameObject dragItem)
        {
            dragItems.Remove(dragItem);
            var drag = dragItem.GetComponent<CMDraggable>();
            if (drag != null)
            {
                drag.OnBeginDrag.RemoveListener(StartDrag);
                drag.OnEndDrag.RemoveListener(StopDrag);
                drag.OnDrag.RemoveListener(Drag);
            }
        }

        public void Clear()
        {
            dragItems.Clear();
        }

        /// <summary>
        /// The dragged object's own collider is in dragItems too, so it is also disabled. While
        /// disabled, none of the tracked items take part in 2D physics hit tests until StopDrag.
        /// </summary>
        public void StartDrag(GameObject image)
        {
            var sortingGroup = image.GetComponent<SortingGroup>(true);
            sortingGroup.sortingLayerName = GamePieceConstants.FrontLayer;

            foreach (var dragItem in dragItems)
            {
                var c = dragItem.GetComponent<Collider2D>();
                if (c == null)
                {
                    continue;
                }

                c.enabled = false;
            }
            OnDragStart?.Invoke();
        }

        /// <summary>
        /// Mirrors StartDrag: it returns the layer to Default rather than to whatever layer the
        /// item had before the drag, then re-enables every tracked collider.
        /// </summary>
        public void StopDrag(GameObject image)
        {
            var sortingGroup = image.GetComponent<SortingGroup>();
            sortingGroup.sortingLayerName = GamePieceConstants.DefaultLayer;

            foreach (var dragItem in dragItems)
            {
                var c = dragItem.GetComponent<Collider2D>();
                if (c == null)
                {
                    continue;
                }

                c.enabled = true;
            }
            OnDragEnd?.Invoke();
        }

        private void Drag(GameObject image)
        {
            // The viewport corners (0,0) and (1,1) are turned into world positions. For example,
            // with min.x -8 and max.x 8, a dragged x of 9.5 becomes 8, while z is left as it is.
            var min = LayoutHelper.GetRelativePosition(0f, 0f);
            var max = LayoutHelper.GetRelativePosition(1f, 1f);
            image.transform.position = new Vector3(Mathf.Clamp(image.transform.position.x, min.x, max.x), Mathf.Clamp(image.transform.position.y, min.y, max.y), image.transform.position.z);
        }

        /// <summary>
        /// Each return call handles a missing registration by itself: the position tween logs a
        /// warning and returns null, and the scale tween returns null, so one can run without the
        /// other.
        /// </summary>
        private static void CatchOffscreen(GameObject dragItem)
        {
            ReturnToStartPosition(dragItem);
            ReturnToStartScale(dragItem);
        }

        #endregion

        #region Static Methods

        /// <summary>
        /// Uses the current world position. Call it before the item is moved if that position is
        /// meant to be its home.
        /// </summary>
        public static void RegisterStartPosition(GameObject dragItem)
        {
            RegisterStartPosition(dragItem, dragItem.transform.position);
        }

        public static void RegisterStartPosition(GameObject dragItem, Vector3 position)
        {
            var data = dragItem.GetComponent<CMData>(true);
            data.SetData(IMAGE_START_POS_KEY, position);
        }

        public static Tween ReturnToStartPosition(GameObject dragItem)
        {
            // These may be null. The callbacks below check for that and skip the matching save and
            // restore.
            var interactable = dragItem.GetComponent<CMInteractable>();
            var sortingGroup = dragItem.GetComponent<SortingGroup>();

            var data = dragItem.GetComponent<CMData>();
            if (!data.HasData(IMAGE_START_POS_KEY))
            {
                PLog.Warning($"object {dragItem} has no return position set");
                return null;
            }
            
            // Defaults to true for objects that never went through AddDragItem and so have no
            // audio key.
            var useAudio = data.GetData<bool>(USE_AUDIO_KEY, true);
            
            // Placeholders only. OnStart overwrites them with the live interactable state and
            // layer when the tween begins, and OnComplete writes those saved values back.
            var intractability = true;
            var layer = GamePieceConstants.DefaultLayer;
            // Interaction is blocked and the item is drawn on the front layer only for the length
            // of the move. The caller gets the tween and can chain onto it.
            return AnimationHelper.DoDefaultMove(dragItem.gameObject, data.GetData<Vector3>(IMAGE_START_POS_KEY), useAudio)
                .OnStart(() =>
                {
                    if (interactable != null)
                    {
                        intractability = interactable.Interactable;
                        interactable.Interactable = false;
                    }
                    if (sortingGroup != null)
                    {
                        layer = sortingGroup.sortingLayerName;
                        sortingGroup.sortingLayerName = GamePieceConstants.FrontLayer;
                    }
                })
                .OnComplete(() =>
                {
                    if (interactable != null)
                    {
                        interactable.Interactable = intractability;
                    }
                    if (sortingGroup != null)
                    {
                        sortingGroup.sortingLayerName = layer;
                    }
                });
        }

        /// <summary>
        /// Stores both scales and adds ToDragScale to the begin-drag event, so each drag grows the
        /// item over 0.3 s. Shrinking back only happens through ReturnToStartScale, which
        /// CatchOffscreen calls.
        /// </summary>
        public static void RegisterDragScale(GameObject dragItem, Vector3 startScale, Vector3 targetScale)
        {
            var data = dragItem.GetComponent<CMData>(true);
            data.SetData(IMAGE_START_SCALE, startScale);
            data.SetData(IMAGE_TARGET_SCALE, targetScale);

            var draggable = dragItem.GetComponent<CMDraggable>();
            if (draggable != null)
            {
                draggable.OnBeginDrag.AddListener(ToDragScale);
            }
        }

        public static void ToDragScale(GameObject dragItem)
        {
            var data = dragItem.GetComponent<CMData>();
            if (!data.HasData(IMAGE_TARGET_SCALE))
            {
                return;
            }
            // Returns at once if no target scale is stored. DOScale starts a 0.3 s tween without
            // waiting for it.
            dragItem.transform.DOScale(data.GetData<Vector3>(IMAGE_TARGET_SCALE), 0.3f);
        }

        public static Tween ReturnToStartScale(GameObject dragItem)
        {
            var data = dragItem.GetComponent<CMData>();
            if (!data.HasData(IMAGE_START_SCALE))
            {
                return null;
            }

            // The trip back takes 0.6 s, twice as long as the 0.3 s grow in ToDragScale.
            return dragItem.transform.DOScale(data.GetData<Vector3>(IMAGE_START_SCALE), 0.6f);
        }

        #endregion

        //sort a list of sortinggroups to face their priority (two priorities: z-partition and order)
        public static void SortPieceToFront(List<SortingGroup> sortingGroupsList, SortingGroup currentPiece = null)
        {
            // OrderBy is stable, so pieces with equal sortingOrder keep their list order. The
            // sorted list is a new list, and the caller's list is not reordered.
            var tempList = sortingGroupsList.OrderBy(sg => sg.sortingOrder).ToList();
            
            // In case the currentPiece is null, skip this step
            if (currentPiece != null)
            {
                // currentPiece must be in the list. Otherwise IndexOf gives -1 and RemoveAt throws
                // ArgumentOutOfRangeException.
                var potentialPieceIndex = tempList.IndexOf(currentPiece);
            
                // Remove the potential piece at that potential index
                tempList.RemoveAt(potentialPieceIndex);
                // Insert the removed element at the end of the list
                tempList.Insert(tempList.Count, currentPiece);
            }

            for (var i = 0; i < tempList.Count; i++)
            {
                var piece = tempList[i];
                // Example: orders 5, 2, 9 with the piece at 2 as currentPiece sort to [2,5,9],
                // then move to [5,9,2]. They then get orders 21, 22, 23 and z values 0.03, 0.02
                // and 0.01, so the chosen piece ends up last in both order and depth.
                piece.sortingOrder = GamePieceConstants.VisualOrder + 1 + i;
                piece.sortingLayerName = GamePieceConstants.DefaultLayer; // order in layer might not work if layer is not set

                var p = piece.transform.position;
                // The last piece gets the smallest z, 0.01, and the first gets 0.01 times the
                // count, so depth follows the same priority as sortingOrder.
                p.z = 0.01f * (tempList.Count - i);
                piece.transform.position = p;
            }
        }
    }
}
