/*
 * Shows an optional background image behind the UI, hidden until a sprite is supplied, and keeps
 * its aspect fitter matched to that sprite.
 */
using JalvaNor.Penguin.Source.Managers;
using JalvaNor.Platypus.Util;
using UnityEngine;
using UnityEngine.UI;

namespace JalvaNor.Penguin.UI.Controls
{
    public class PenguinCloudBackground : MonoBehaviour
    {
        [SerializeField]
        private Image backgroundImage;
        [SerializeField]
        private AspectRatioFitter backgroundImageFitter;

        void Awake()
        {
            backgroundImage.gameObject.SetActive(false);
        }

        public void SetBackgroundImage(Sprite bg)
        {
            backgroundImage.gameObject.SetActive(true);
            backgroundImage.sprite = bg;
            // Updating the fitter's ratio keeps the new sprite from stretching.
            backgroundImageFitter.aspectRatio = bg.AspectRatio();
        }
        
        public void ClearBackground()
        {
            if (backgroundImage != null && backgroundImage.sprite != null && backgroundImage.sprite.texture != null)
            {
                // Destroys the texture behind the sprite, not the sprite or the image, and leaves
                // the image object active.
                Destroy(backgroundImage.sprite.texture);
            }
        }
    }
}
