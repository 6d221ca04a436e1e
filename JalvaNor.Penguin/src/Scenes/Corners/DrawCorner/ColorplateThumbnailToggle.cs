/*
 * A toggle in a list of colorplates. It puts the plate's thumbnail into the overlay image and,
 * when a saved icon exists for the page, puts that icon into the thumbnail image. The frame color
 * and interactability follow the toggle state. Init stores the plate and loads the images, and
 * Reload can be called again later to pick up a newly saved icon.
 */
using System.Diagnostics;
using JalvaNor.Penguin.Scenes.Corners.DrawCorner.Scripts;
using JalvaNor.Penguin.Source.Managers;
using JalvaNor.Penguin.Util;
using JalvaNor.Platypus.Util;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

namespace JalvaNor.Penguin.Scenes.Corners.DrawCorner
{
    [RequireComponent(typeof(Toggle))]
    public class ColorplateThumbnailToggle : MonoBehaviour
    {
        [SerializeField]
        private RawImage thumbnail;
        [SerializeField]
        private RawImage overlay;

        [SerializeField]
        private Image frame;
        [SerializeField]
        private ColorReference frameActiveColor;
        [SerializeField]
        private ColorReference frameInactiveColor;

        private Toggle toggle;
        public Colorplate Colorplate { get; private set; }

        private void Awake()
        {
            toggle = GetComponent<Toggle>();
            if (toggle != null)
            {
                toggle.onValueChanged.AddListener(OnToggleChanged);

                // Applying the current state once at startup gives the frame the right color even
                // when the toggle starts on and no change event fires.
                OnToggleChanged(toggle.isOn);
            }
        }

        private void OnDestroy()
        {
            // Both displayed textures are destroyed along with this object, so nothing else may
            // rely on them after it is gone.
            Destroy(overlay.texture);
            Destroy(thumbnail.texture);
        }

        private void OnToggleChanged(bool isOn)
        {
            frame.color = isOn ? frameActiveColor.Value : frameInactiveColor.Value;

            if (toggle != null)
            {
                // The selected plate cannot be clicked again and becomes clickable once it turns
                // off.
                toggle.interactable = !isOn;
            }
        }

        public void Init(Colorplate colorplate)
        {
            Colorplate = colorplate;
            Reload();
        }

        public void Reload()
        {
            if (Colorplate != null)
            {
                this.overlay.texture = Colorplate.Thumbnail;
                // Each image needs an AspectRatioFitter; copying the ratio from its texture keeps
                // the image from stretching.
                overlay.GetComponent<AspectRatioFitter>().aspectRatio = Colorplate.Thumbnail.AspectRatio();
                var savePath = Colorplate.PageConfig.IconSavePath;
                // The icon is loaded only when the file exists and the page config has a non-empty
                // asset name; otherwise the thumbnail image keeps its previous texture. Reading
                // IconSavePath also creates the icons folder if it is missing.
                if (savePath.Exists && !string.IsNullOrEmpty(Colorplate.PageConfig.name))
                {
                    {
                        var tex = savePath.GetTexture();

                        thumbnail.texture                                = tex;
                        thumbnail.GetComponent<AspectRatioFitter>().aspectRatio = tex.AspectRatio();
                    }
                    return;
                }
            }
            else
            {
                // With no colorplate, both images are cleared.
                this.overlay.texture = null;
                thumbnail.texture              = null;
            }
        }
    }
}
