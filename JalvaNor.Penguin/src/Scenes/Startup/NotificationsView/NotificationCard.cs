/*
 * A notification card whose title, text, optional header image, optional info link and up to three
 * buttons are filled in by callers. Awake resets it to the default image with all buttons hidden.
 * Each optional element that is turned on is also recorded in showOnActivate. SetActive can then
 * show or hide exactly those items when the card is activated.
 */
using JalvaNor.Penguin.UI.Animation;
using JalvaNor.Penguin.UI.Controls.Anchors;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace JalvaNor.Penguin.Scenes.Startup.NotificationsView
{
    public class NotificationCard : MonoBehaviour, ICardActivation
    {
        [SerializeField]
        private Image imgHeader;
        [SerializeField]
        private RectTransform imgDefault;
        [SerializeField]
        private TextMeshProUGUI lblTitle;
        [SerializeField]
        private TextMeshProUGUI lblText;
        [SerializeField]
        private TextMeshProUGUI lblInfoLink;
        [SerializeField]
        private UIPenguinTextButtonAnchor anchorBtnFull;
        [SerializeField]
        private UIPenguinTextButtonAnchor anchorBtnLeft;
        [SerializeField]
        private UIPenguinTextButtonAnchor anchorBtnRight;
        [SerializeField]
        private GameObject shadow;

        private string infoLinkUrl;

        /// <summary>
        /// Holds the UI items that SetActive toggles; only the info-link container and buttons set
        /// up through the Setup methods are ever added.
        /// </summary>
        private List<UiItemBase> showOnActivate = new List<UiItemBase>();

        private void Awake()
        {
            imgHeader.gameObject.SetActive(false);
            imgDefault.gameObject.SetActive(true);

            // Each button anchor may be unassigned, so it is hidden only when present.
            if (anchorBtnFull != null)
            {
                anchorBtnFull.gameObject.SetActive(false);
            }

            if (anchorBtnLeft != null)
            {
                anchorBtnLeft.gameObject.SetActive(false);
            }

            if (anchorBtnRight != null)
            {
                anchorBtnRight.gameObject.SetActive(false);
            }
        }

        public string Title
        {
            get
            {
                return lblTitle.text;
            }
            set
            {
                lblTitle.text = value;
            }
        }

        public string Text
        {
            get
            {
                return lblText.text;
            }
            set
            {
                lblText.text = value;
            }
        }

        public string InfoLinkUrl
        {
            get
            {
                return infoLinkUrl;
            }
            set
            {
                infoLinkUrl = value;

                // Any non-null value, even an empty string, shows the link container.
                var isVisible = infoLinkUrl != null;

                var container = lblInfoLink.transform.parent.gameObject;

                var uiItemBase = container.GetComponent<UiItemBase>();

                container.SetActive(isVisible);
                // Removing before adding keeps the container in the list at most once however
                // often the URL is set, and drops it when the URL is set to null.
                showOnActivate.Remove(uiItemBase);
                if (isVisible)
                {
                    showOnActivate.Add(uiItemBase);
                }
            }
        }

        public Sprite HeaderImage
        {
            get
            {
                return imgHeader.sprite;
            }
            set
            {
                imgHeader.sprite = value;

                // The fitter ratio is width over height of the sprite's texture, e.g. 1024 by 512
                // gives 2.0.
                if (imgHeader.sprite != null)
                {
                    AspectRatioFitter aspectRatioFitter = imgHeader.GetComponent<AspectRatioFitter>();
                    if (aspectRatioFitter != null)
                    {
                        Sprite spr = imgHeader.sprite;
                        aspectRatioFitter.aspectRatio = (((float)spr.texture.width) / ((float)spr.texture.height));
                    }
                }

                // The header and default images are never shown together: a null sprite brings the
                // default back.
                imgHeader.gameObject.SetActive(imgHeader.sprite != null);
                imgDefault.gameObject.SetActive(imgHeader.sprite == null);
            }
        }

        /// <summary>
        /// Replaces any earlier click listener, but each call adds the item to showOnActivate
        /// again, so repeated setup makes SetActive toggle it more than once.
        /// </summary>
        public void SetupFullButton(string text, UnityAction action)
        {
            anchorBtnFull.GetPrefabObject().Text = text;
            anchorBtnFull.GetPrefabObject().Button.onClick.RemoveAllListeners();
            anchorBtnFull.GetPrefabObject().Button.onClick.AddListener(action);

            anchorBtnFull.gameObject.SetActive(true);
            showOnActivate.Add(anchorBtnFull.UiItem);
        }

        public void SetupLeftButton(string text, UnityAction action)
        {
            anchorBtnLeft.GetPrefabObject().Text = text;
            anchorBtnLeft.GetPrefabObject().Button.onClick.RemoveAllListeners();
            anchorBtnLeft.GetPrefabObject().Button.onClick.AddListener(action);

            anchorBtnLeft.gameObject.SetActive(true);
            showOnActivate.Add(anchorBtnLeft.UiItem);
        }

        public void SetupRightButton(string text, UnityAction action)
        {
            anchorBtnRight.GetPrefabObject().Text = text;
            anchorBtnRight.GetPrefabObject().Button.onClick.RemoveAllListeners();
            anchorBtnRight.GetPrefabObject().Button.onClick.AddListener(action);

            anchorBtnRight.gameObject.SetActive(true);
            showOnActivate.Add(anchorBtnRight.UiItem);
        }

        public void OpenInfoLink()
        {
            Application.OpenURL(infoLinkUrl);
        }

        public void SetShadow(bool on)
        {
            // The shadow object is optional; without one this does nothing.
            if (shadow != null)
            {
                shadow.SetActive(on);
            }
        }

        /// <summary>
        /// Only the recorded optional items change visibility; the title, text and images stay as
        /// they are.
        /// </summary>
        public void SetActive(bool active)
        {
            foreach (var item in showOnActivate)
            {
                item.SetVisibility(active);
            }
        }
    }
}
