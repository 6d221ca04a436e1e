/*
 * Keeps a PaintCraft screen camera's viewport matched to a UI rect. Whenever the RectTransform
 * changes, its corners are converted to screen pixels and written as offsets from each screen
 * edge, and then the camera size is recomputed. Enabling or disabling this component turns the
 * controller's camera on or off with it.
 */
using PaintCraft.Controllers;
using UnityEngine;
using UnityEngine.UI;

namespace JalvaNor.Penguin.Scenes.Corners.DrawCorner
{
    [RequireComponent(typeof(RectTransform))]
    public class RectToCanvasPosition : MonoBehaviour
    {
        [SerializeField]
        private ScreenCameraController screenCameraController;

        private RectTransform rt;
        private CanvasScaler  cs;

        private void Awake()
        {
            rt                = GetComponent<RectTransform>();
            // Forcing hasChanged to true makes the first LateUpdate set the viewport even if the
            // rect never moves.
            rt.hasChanged     = true;
            cs                = GetComponentInParent<CanvasScaler>();
        }

        private void LateUpdate()
        {
            if (rt.hasChanged)
            {
                // Cleared before recomputing, so later layout changes set the flag again and
                // trigger another update.
                rt.hasChanged = false;
                GetScreenRect(rt, out var bottomLeft, out var topRight);
                screenCameraController.cameraSize.viewPortOffset.left   = (int)bottomLeft.x;
                screenCameraController.cameraSize.viewPortOffset.bottom = (int)bottomLeft.y;
                // Right and top are distances from the far screen edges. On a 1920x1080 screen
                // with the rect running from (100, 50) to (1820, 1000), the offsets are left 100,
                // bottom 50, right 100 and top 80.
                screenCameraController.cameraSize.viewPortOffset.right  = Screen.width - (int)topRight.x;
                screenCameraController.cameraSize.viewPortOffset.top    = Screen.height - (int)topRight.y;
                screenCameraController.cameraSize.ResetSize();
            }
        }

        /// <summary>
        /// GetWorldCorners returns the corners in the order bottom-left, top-left, top-right,
        /// bottom-right, so indices 0 and 2 are opposite corners. Overlay canvases need a null
        /// camera for WorldToScreenPoint; the other render modes use the canvas camera.
        /// </summary>
        private void GetScreenRect(RectTransform rectTransform, out Vector2 bottomLeft, out Vector2 topRight)
        {
            var worldCorners = new Vector3[4];
            rectTransform.GetWorldCorners(worldCorners);

            var canvas = rectTransform.GetComponentInParent<Canvas>();

            var camera = canvas.renderMode == RenderMode.ScreenSpaceOverlay
                         ? null
                         : canvas.worldCamera;

            bottomLeft = RectTransformUtility.WorldToScreenPoint(camera, worldCorners[0]);
            topRight   = RectTransformUtility.WorldToScreenPoint(camera, worldCorners[2]);
        }

        public ScreenCameraController ScreenCameraController
        {
            get => screenCameraController;
            set => screenCameraController = value;
        }

        private void OnEnable()
        {
            SetCameraActive(true);
        }

        private void OnDisable()
        {
            SetCameraActive(false);
        }

        public void SetCameraActive(bool active)
        {
            if (screenCameraController == null || screenCameraController.Camera == null)
            {
                print("cannot disable camera ");
                return;
            }

            screenCameraController.Camera.enabled = active;
        }
    }
}
