/*
 * Sizes a sprite to the background area and repeats that sizing whenever the renderer's sprite is
 * swapped. Awake caches the current sprite and lays it out once, and Update compares the cached
 * reference each frame and lays it out again on a change.
 */
using UnityEngine;
using JalvaNor.Penguin.Scenes.Games.Helpers;

namespace JalvaNor.Penguin.UI.Controls
{
    [RequireComponent(typeof(SpriteRenderer))]
    public class FullScreenSprite : MonoBehaviour
    {
        private SpriteRenderer spriteRenderer;
        private Sprite sprite;

        void Awake()
        {
            spriteRenderer = GetComponent<SpriteRenderer>();
            sprite = spriteRenderer.sprite;
            UpdateLayout();
        }

        void Update()
        {
            // The check compares references, so only a different sprite asset triggers a new
            // layout, not edits to the sprite's own fields.
            if (sprite != spriteRenderer.sprite)
            {
                sprite = spriteRenderer.sprite;
                UpdateLayout();
            }
        }

        private void UpdateLayout()
        {
            switch (spriteRenderer.drawMode)
            {
                // Sliced and tiled sprites are resized through their draw size, so the transform's
                // scale is left alone.
                case SpriteDrawMode.Sliced:
                case SpriteDrawMode.Tiled:
                    spriteRenderer.size = LayoutHelper.GetBackgroundSize();
                    break;
                default:
                {
                    // With no sprite there is nothing to measure, so the previous scale stays.
                    if (spriteRenderer.sprite != null)
                    {
                        float scaleFactor = LayoutHelper.GetImageFitSizeEnvelope(spriteRenderer, LayoutHelper.GetBackgroundSize());
                        // One factor on every axis keeps the sprite's aspect ratio.
                        transform.localScale = Vector3.one * scaleFactor;
                    }
                } break;
            }
        }
    }
}
