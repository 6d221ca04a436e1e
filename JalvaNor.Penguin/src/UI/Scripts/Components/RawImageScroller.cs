/*
 * Tiles a RawImage's texture at its own pixel size times `size` and scrolls the UV offset every
 * frame. The fit is redone on enable, on start and whenever the rect's dimensions change.
 */
using UnityEngine;
using UnityEngine.UI;

namespace JalvaNor.Penguin.UI.Scripts.Components 
{
    public class RawImageScroller : MonoBehaviour
    {
        [SerializeField]
        private float size = 1f;

        [SerializeField]
        private Vector2 speed = Vector2.left;
        
        [SerializeField]
        private RawImage image;

        private void OnEnable()
        {   
            FitRawImage(image, size);
        }

        private void OnRectTransformDimensionsChange() {
            FitRawImage(image, size);
        }

        private void Start()
        {   
            FitRawImage(image, size);
        }

        private void Update() 
        {
            var uvRect = image.uvRect;

            // Dividing by size keeps the on-screen speed fixed: one UV unit covers textureWidth ×
            // size pixels, so the image moves speed.x × textureWidth pixels per second at any
            // size.
            uvRect.x += (speed.x / size) * Time.deltaTime;
            uvRect.y += (speed.y / size) * Time.deltaTime;

            image.uvRect = uvRect;
        }

        private static void FitRawImage(RawImage rawImage, float scaleMultiplier) 
        {
            if (rawImage == null) {
                return;
            }

            if (rawImage.texture == null) {
                return;
            }

            RectTransform canvasRectTransform = (RectTransform) rawImage.transform;
            Texture texture = rawImage.texture;

            float textureWidth = texture.width;
            float textureHeight = texture.height;

            Rect uvRect = rawImage.uvRect;
            Rect rect = canvasRectTransform.rect;

            // A rect 1024 wide with a 256-pixel texture and size 2 gives width 4 / 2 = 2, so the
            // texture repeats twice, each copy 512 pixels wide.
            uvRect.width = (rect.width / textureWidth) / scaleMultiplier;
            uvRect.height = (rect.height / textureHeight) / scaleMultiplier;

            rawImage.uvRect = uvRect;
        }
    }

}
