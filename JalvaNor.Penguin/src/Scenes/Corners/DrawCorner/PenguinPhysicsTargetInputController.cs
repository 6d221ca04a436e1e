/*
 * Turns Unity pointer events into PaintCraft strokes. A drag that starts on an object whose
 * raycaster carries a LineConfig, inside the canvas input rect, begins a line; later drag events
 * continue it, and a click without a drag draws a single dot. Each pointer id is tracked
 * separately so several fingers can draw at once. All GraphicRaycasters found at startup are
 * turned off while any stroke is active and back on when the last one ends. A child mesh collider
 * takes the canvas back layer mesh on every page change, giving physics raycasts a surface to hit.
 */
using System.Collections.Generic;
using System.Linq;
using PaintCraft.Canvas.Configs;
using PaintCraft.Controllers;
using PaintCraft.Tools;
using PaintCraft.Utils;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace JalvaNor.Penguin.Scenes.Corners.DrawCorner
{
    [RequireComponent(typeof(CanvasController))]
    public class PenguinPhysicsTargetInputController : InputController, IPointerClickHandler, IBeginDragHandler, IEndDragHandler, IDragHandler
    {
        /// <summary>
        /// Applied to all three axes of the collider, so a value of 1.3 makes the hit surface 1.3
        /// times the back layer mesh, measured from this object's origin.
        /// </summary>
        [SerializeField]
        private float uniformColliderScale = 1.3f;
        /// <summary>
        /// Filled only once in Awake, so raycasters created later are not turned off during
        /// strokes.
        /// </summary>
        private List<GraphicRaycaster> deactivateRaycasterOnDrawing;
        private Camera                  enterCamera;
        private readonly HashSet<int>   activeDragIds = new();
        private MeshCollider            meshCollider;
        private GameObject              meshContainer;

        /// <summary>
        /// Holds the raycaster, the entered object and the last hit position recorded for each
        /// pointer id when its stroke began. OnDrag compares against these to detect the pointer
        /// leaving the surface it started on.
        /// </summary>
        private readonly Dictionary<int, BaseRaycaster> raycasterById = new();
        private readonly Dictionary<int, GameObject> enterColliderById = new();
        private readonly Dictionary<int, Vector3> lastKnownPositionById = new();

        private void Awake()
        {
            deactivateRaycasterOnDrawing = FindObjectsOfType<GraphicRaycaster>().ToList();
        }

        private void OnEnable()
        {
            // Subscribing before the null check means a page assigned later still sets up the
            // collider.
            canvas.OnPageChange += OnPageChanged;

            if (canvas.PageConfig == null)
            {
                return;
            }

            OnPageChanged(canvas.PageConfig);
        }

        private void OnDisable()
        {
            canvas.OnPageChange -= OnPageChanged;
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            // Events that another handler has already used, or that hit nothing, are ignored.
            if (eventData.used || eventData.pointerCurrentRaycast.module == null)
            {
                return;
            }

            var lineConfig = eventData.pointerCurrentRaycast.module.GetComponent<LineConfig>();
            var worldPosition = eventData.pointerCurrentRaycast.worldPosition;

            if (!canvas.IsWithinInputRect(worldPosition) || lineConfig == null)
            {
                return;
            }

            var raycastCamera = eventData.pointerCurrentRaycast.module.eventCamera;
            // Registering the pointer lets OnDrag and OnEndDrag accept its later events.
            activeDragIds.Add(eventData.pointerId);

            BeginLine(lineConfig, eventData.pointerId, worldPosition, raycastCamera);
            // While selectedObject is set, OnPointerClick ignores this pointer, so a stroke does
            // not also leave a dot.
            eventData.selectedObject = gameObject;
            eventData.Use();

            deactivateRaycasterOnDrawing.ForEach(raycaster =>
                                                     {
                                                         if (raycaster != null && !raycaster.IsDestroyed())
                                                         {
                                                             raycaster.enabled = false;
                                                         }
                                                     });

            enterColliderById[eventData.pointerId] = eventData.pointerEnter;
            raycasterById[eventData.pointerId] = eventData.pointerCurrentRaycast.module;
            lastKnownPositionById[eventData.pointerId] = eventData.pointerCurrentRaycast.worldPosition;
            eventData.position += Vector2.one * 40000;
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            // Ignores end events for pointers that never started a stroke here, such as drags that
            // OnBeginDrag rejected.
            if (!activeDragIds.Contains(eventData.pointerId))
            {
                return;
            }

            EndLine(eventData.pointerId, eventData.pointerCurrentRaycast.worldPosition);
            eventData.selectedObject = null;
            eventData.Use();

            activeDragIds.Remove(eventData.pointerId);

            // Raycasters stay off while another pointer is still drawing. With two fingers down,
            // the first release leaves the count at 1 and returns; the second brings it to 0 and
            // turns the raycasters back on.
            if (activeDragIds.Count != 0)
            {
                return;
            }

            deactivateRaycasterOnDrawing.ForEach(raycaster =>
                                                 {
                                                     if (raycaster != null && !raycaster.IsDestroyed())
                                                     {
                                                         raycaster.enabled = true;
                                                     }
                                                 });
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            // A pointer that dragged has already drawn a stroke, not a dot.
            if (eventData.dragging)
            {
                return;
            }

            var lineConfig = eventData.pointerCurrentRaycast.module.GetComponent<LineConfig>();

            if (eventData.used || eventData.selectedObject != null)
            {
                return;
            }

            var worldPosition = eventData.pointerCurrentRaycast.worldPosition;

            if (!canvas.IsWithinInputRect(worldPosition))
            {
                return;
            }

            var raycastCamera = eventData.pointerCurrentRaycast.module.eventCamera;

            MakeSingleDot(lineConfig, eventData.pointerId, worldPosition, raycastCamera);
            eventData.Use();
        }

        public void OnDrag(PointerEventData eventData)
        {
            // Setting position ensures onMove is called before the stroke endpoint is calculated.
            // Offset 40000 pixels chosen to trigger a new draw event if the pointer moves at all.

            if (!activeDragIds.Contains(eventData.pointerId))
            {
                return;
            }

            // The stroke ends when the pointer hits nothing, hits a different object than at its
            // start, or is reported by a different raycaster.
            if (eventData.pointerEnter == null ||
                eventData.pointerEnter != enterColliderById[eventData.pointerId] ||
                raycasterById[eventData.pointerId] != eventData.pointerCurrentRaycast.module)
            {
                var raycast = eventData.pointerCurrentRaycast;
                // The current hit lies off the original surface, so the end point is replaced by
                // the last position seen on that surface.
                raycast.worldPosition = lastKnownPositionById[eventData.pointerId];
                eventData.pointerCurrentRaycast = raycast;

                // OnEndDrag removes the pointer id, so later drag events in this gesture return
                // early and moving back onto the canvas does not resume the line.
                OnEndDrag(eventData);
                eventData.dragging = false;
            }
            else
            {
                var raycastCamera = eventData.pointerCurrentRaycast.module.eventCamera;

                ContinueLine(eventData.pointerId, eventData.pointerCurrentRaycast.worldPosition, raycastCamera);
                eventData.Use();

                eventData.IsPointerMoving();

                // Saved after each accepted segment so that a later exit can end the stroke at the
                // last point on the surface.
                lastKnownPositionById[eventData.pointerId] = eventData.pointerCurrentRaycast.worldPosition;
                eventData.position += Vector2.one * 40000;
            }
        }

        private void OnPageChanged(IPageConfig obj)
        {
            if (meshCollider == null)
            {
                // The collider is created once as a child object; later page changes only swap its
                // mesh.
                meshCollider = GOUtil.CreateGameObject<MeshCollider>("collider", gameObject, 10);
                meshContainer = meshCollider.gameObject;
                meshCollider.transform.localScale = new Vector3(
                    uniformColliderScale,
                    uniformColliderScale,
                    uniformColliderScale);
            }

            meshCollider.sharedMesh = canvas.backLayerController.Mesh;
        }

        /// <summary>
        /// Returns false for every position, so this controller never blocks drawing anywhere on
        /// the canvas.
        /// </summary>
        public override bool DontAllowInteraction(Vector2 worldPosition)
        {
            return false;
        }
    }
}
