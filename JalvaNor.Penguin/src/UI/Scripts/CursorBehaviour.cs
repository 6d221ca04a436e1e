/*
 * Keeps one persistent cursor object that switches the OS cursor between the system default and a
 * configured arrow texture. A copy that wakes while another instance exists destroys its own
 * GameObject, so Instance refers to the first one that woke.
 */
using UnityEngine;
using JalvaNor.Penguin.Source.Controllers;

namespace JalvaNor.Penguin.UI.Scripts
{
    public class CursorBehaviour : MonoBehaviour, CursorController.ICursorBehaviour
    {
        [SerializeField] private CursorTextureData arrowData;

        private static CursorBehaviour instance;

        private void Awake()
        {
            if (instance != null && instance != this)
            {
                Destroy(this.gameObject);
            }
            else
            {
                instance = this;
                instance.name = "CursorTextureData";
                // DontDestroyOnLoad is given the component, and Unity keeps its whole GameObject
                // across scene loads.
                DontDestroyOnLoad(instance);
            }
        }

        public static CursorBehaviour Instance => instance;

        private void SetCursorTexture(CursorTextureData data)
        {
            // Null data restores the platform cursor with a zero hotspot. Otherwise the hotspot
            // offsets the click point within the texture.
            if (data == null) Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
            else Cursor.SetCursor(data.Texture, data.HotSpot, CursorMode.Auto);
        }

        public void SetCursorSystemDefault()
        {
            SetCursorTexture(null);
        }

        public void SetCursorArrow()
        {
            SetCursorTexture(arrowData);
        }
    }
}
