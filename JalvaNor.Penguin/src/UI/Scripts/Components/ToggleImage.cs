/*
 * Swaps an image's sprite between two sprites to match a sibling Toggle's state, once in Awake and
 * on each change after.
 */
using UnityEngine;
using UnityEngine.UI;

namespace JalvaNor.Penguin.UI.Scripts.Components
{
    [RequireComponent(typeof(Toggle))]
    public class ToggleImage : MonoBehaviour
    {
        [SerializeField]
        private Image image;
        [SerializeField]
        private Sprite activeSprite;
        [SerializeField]
        private Sprite inactiveSprite;

        void Awake()
        {
            Toggle toggle = GetComponent<Toggle>();
            if (toggle == null)
            {
                enabled = false;
            }
            else
            {
                // The listener covers later changes, and the direct call matches the image to the
                // starting state.
                toggle.onValueChanged.AddListener(SetActive);
                SetActive(toggle.isOn);
            }
        }

        void SetActive(bool active)
        {
            // A null sprite for either state is assigned as it is.
            image.sprite = active ? activeSprite : inactiveSprite;
        }
    }
}
