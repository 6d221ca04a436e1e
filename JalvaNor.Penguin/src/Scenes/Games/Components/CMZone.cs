/*
 * Rectangular area that sizes its own sprite to its width and height and, when auto layout is on,
 * hands its CMGroup's items to a CMLayout for placement. While enabled it listens to the group's
 * add, remove and sort events and refreshes on each; property setters and editor validation
 * refresh too. A refresh resizes the sprite and, with AutoLayout, lays out again, after which
 * OnObjectsLayouted fires.
 */
using JalvaNor.Penguin.Scenes.Games.Components.Layouts;
using System.Diagnostics.CodeAnalysis;
using UnityEngine;
using UnityEngine.Events;

namespace JalvaNor.Penguin.Scenes.Games.Components
{
    public class CMZone : CMComponent
    {
        [Header("Variables")]
        [SerializeField]
        private bool autoLayout = false;

        [Header("Layout")]
        [SerializeField, SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "Exposing public property.")]
        private CMLayout layoutBehaviour = null;

        [SerializeField, SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "Exposing public property.")]
        private Vector2 size;

        [Header("Events")]
        public UnityEvent OnObjectsLayouted = new UnityEvent();

        public bool AutoLayout { get => autoLayout; set { autoLayout = value; RefreshUI(); } }
        public float Width { get => size.x; set { size.x = value; RefreshUI(); } }
        public float Height { get => size.y; set { size.y = value; RefreshUI(); } }
        /// <summary>
        /// Unlike Width and Height, this setter does not refresh, so the sprite and layout follow
        /// only at the next refresh.
        /// </summary>
        public Vector2 Size { get => size; set { size = value; } }
        public CMLayout LayoutBehaviour { get => layoutBehaviour; set { layoutBehaviour = value; RefreshUI(); } }

        protected override void RequireComponentCheck()
        {
            if (GetComponent<CMGroup>() == null)
                throw new MissingComponentException($"{gameObject.name} is missing {typeof(CMGroup).FullName}");
        }

        private void OnValidate()
        {
            // Editor validation refreshes only while the object is active in the hierarchy.
            if (gameObject.activeInHierarchy)
                RefreshUI();
        }

        private void RefreshUI()
        {
            // The sprite renderer is optional; its size tracks the zone, which Unity applies in
            // sliced or tiled draw mode.
            if (GetComponent<SpriteRenderer>() != null)
                GetComponent<SpriteRenderer>().size = new Vector2(Width, Height);

            if (AutoLayout)
                Layout();
        }

        protected override void OnEnable()
        {
            base.OnEnable();

            // Group changes trigger RefreshUI, so with AutoLayout on, adding, removing or sorting
            // items lays them out again; OnDisable removes these same listeners.
            GetComponent<CMGroup>().OnObjectAdded.AddListener(GroupObjectAdded);
            GetComponent<CMGroup>().OnObjectsSorted.AddListener(GroupObjectsSorted);
            GetComponent<CMGroup>().OnObjectRemoved.AddListener(GroupObjectRemoved);
            RefreshUI();
        }

        protected override void OnDisable()
        {
            base.OnDisable();

            GetComponent<CMGroup>().OnObjectAdded.RemoveListener(GroupObjectAdded);
            GetComponent<CMGroup>().OnObjectsSorted.RemoveListener(GroupObjectsSorted);
            GetComponent<CMGroup>().OnObjectRemoved.RemoveListener(GroupObjectRemoved);
            RefreshUI();
        }

        [SuppressMessage("Style", "IDE0051:Remove unused private members", Justification = "Callback for Unity")]
        private void OnDrawGizmos()
        {
            // Draws the zone outline centred on its position: a size of (4, 2) gives corners at x
            // ±2 and y ±1.
            var hRight = Vector3.right * size.x * 0.5f;
            var hUp = Vector3.up * size.y * 0.5f;
            Gizmos.DrawLine(transform.position + hRight + hUp, transform.position + hRight - hUp);
            Gizmos.DrawLine(transform.position + hRight - hUp, transform.position - hRight - hUp);
            Gizmos.DrawLine(transform.position - hRight - hUp, transform.position - hRight + hUp);
            Gizmos.DrawLine(transform.position - hRight + hUp, transform.position + hRight + hUp);
        }

        private void GroupObjectAdded(GameObject arg0)
        {
            RefreshUI();
        }

        private void GroupObjectsSorted()
        {
            RefreshUI();
        }

        private void GroupObjectRemoved(GameObject arg0)
        {
            RefreshUI();
        }

        public void Layout()
        {
            // Without a layout behaviour nothing moves and OnObjectsLayouted is not raised.
            if (LayoutBehaviour == null)
                return;

            LayoutBehaviour.Layout(this, GetComponent<CMGroup>().Items);
            OnObjectsLayouted.Invoke();
        }
    }
}
