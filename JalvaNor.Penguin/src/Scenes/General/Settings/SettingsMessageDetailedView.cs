using System;
using System.Collections;
using JalvaNor.Penguin.App;
using JalvaNor.Penguin.Assets;
using JalvaNor.Penguin.Model.Wapiti;
using JalvaNor.Penguin.Source.Managers;
using JalvaNor.Penguin.UI.Animation;
using JalvaNor.Penguin.Util;
using JalvaNor.Platypus.Util;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace JalvaNor.Penguin.Scenes.General.Settings
{
    /// <summary>
    ///     A component that is used to show a settings message in detail.
    /// </summary>
    public class SettingsMessageDetailedView : MonoBehaviour
    {
        #region Properties

        [SerializeField] private TextMeshProUGUI lblTitle;
        [SerializeField] private TextMeshProUGUI lblText;
        [SerializeField] private Button moreInfo;

        [SerializeField] private UiItem headerImage;
        [SerializeField] private UiItem headerDefault;
        [SerializeField] private UiItem headerPlaceholder;

        [SerializeField] private ScrollRect scrollView;
        [SerializeField] private LayoutElement layoutElement;

        [Header("Aspect ratios")]
        [SerializeField] private float landscapeAspectRatio = 1f;
        [SerializeField] private float portraitAspectRatio = 1f;

        private Coroutine loadHeaderCoroutine;
        private Notification message;

        #endregion
        #region Mono callbacks

        /// <summary>
        /// The listener is added on enable and removed on disable, so repeated enabling never
        /// registers it twice.
        /// </summary>
        private void OnEnable()
        {
            moreInfo.onClick.AddListener(MoreInfo);
        }

        private void OnDisable()
        {
            moreInfo.onClick.RemoveListener(MoreInfo);
        }

        private void Update()
        {
            // Only the two portrait orientations use the portrait ratio. Face up, face down and
            // unknown orientations fall through to the landscape ratio.
            if (Input.deviceOrientation == DeviceOrientation.Portrait ||
                Input.deviceOrientation == DeviceOrientation.PortraitUpsideDown)
            {
                // The height comes from the scroll view's width divided by the ratio. With a width
                // of 1080 and a ratio of 1.5, the preferred height is 720.
                layoutElement.preferredHeight = scrollView.GetComponent<RectTransform>().sizeDelta.x / portraitAspectRatio;
            }
            else
            {
                layoutElement.preferredHeight = scrollView.GetComponent<RectTransform>().sizeDelta.x / landscapeAspectRatio;
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        ///     Sets the data object for this view.
        /// </summary>
        /// <param name="message">The message to create a view for.</param>
        public void SetData(Notification message)
        {
            this.message = message;
        }

        /// <summary>
        ///     Returns the settings message that is associated with this view.
        /// </summary>
        public Notification GetData()
        {
            return message;
        }

        /// <summary>
        ///     Refreshes the content of this view with the current message data.
        /// </summary>
        public void RefreshData()
        {
            // SetData must run first, because a null message throws here.
            lblTitle.text = message.Title;
            lblText.text = message.Message;

            // Show learn more button
            moreInfo.gameObject.SetActive(!string.IsNullOrEmpty(message.LinkUrl));

            // Check for an image
            if (string.IsNullOrEmpty(message.ImageUrl))
            {
                // With no image URL the default header is shown at once, and no load is started.
                headerDefault.SetInstantVisibility(true);
                headerImage.SetInstantVisibility(false);
                headerPlaceholder.SetInstantVisibility(false);
            }
            else
            {
                // Only the placeholder fades in. The other headers are hidden instantly until the
                // download finishes.
                headerPlaceholder.SetVisibility(true);
                headerImage.SetInstantVisibility(false);
                headerDefault.SetInstantVisibility(false);

                // Any earlier load is stopped first, so a late result for a previous message
                // cannot overwrite this header.
                if (loadHeaderCoroutine != null)
                {
                    AppController.Instance.CoroutineSlave.StopCoroutine(loadHeaderCoroutine);
                }

                // The coroutine runs on the app-wide runner, so it keeps running even while this
                // view is inactive.
                loadHeaderCoroutine = AppController.Instance.CoroutineSlave.StartCoroutine(LoadMessageHeader());
            }
        }

        #endregion
        #region Private and protected methods

        /// <summary>
        ///     Attempts to load the header image for this message.
        /// </summary>
        private IEnumerator LoadMessageHeader()
        {
            var assetLoader = AssetManager.LoadImageFromWeb(message.ImageUrl);
            yield return assetLoader.LoadAsset();

            // Check for any problems that may have occurred during loading
            if (assetLoader.Result.Exception != null)
            {
                // On failure the placeholder stays visible and the handle is not cleared.
                PLog.Exception("[SettingsMessage] Couldn't load header image for notification '" + message.Key + "'",
                    assetLoader.Result.Exception);
                yield break;
            }

            // Load the texture and attempt to create a sprite
            var sprite = assetLoader.Result.Result as Sprite;

            headerImage.GetComponent<Image>().sprite = sprite;
            // The fitter takes the sprite's ratio, so the header keeps the image proportions.
            headerImage.GetComponent<AspectRatioFitter>().aspectRatio = sprite.AspectRatio();

            headerPlaceholder.SetInstantVisibility(false);
            headerImage.SetVisibility(true);
            // Cleared so that the next refresh does not stop a coroutine that has already
            // finished.
            loadHeaderCoroutine = null;
        }

        /// <summary>
        ///     Updates the parent message state based on its read state.
        /// </summary>
        /// <param name="read">Whether or not this message has been read or not.</param>
        public void MarkAsRead(bool read)
        {
            NotificationManager.Instance.MarkNotificationAsRead(message.Key, read, null);
        }

        /// <summary>
        /// Opens the link from the "Learn more" button.
        /// </summary>
        private void MoreInfo()
        {
            Application.OpenURL(message.LinkUrl);
        }

        #endregion
    }
}
