/*
 * Message list entry for a single Notification that shows its title, a localized "received" date,
 * an unread marker and an optional thumbnail. SetData binds the notification and subscribes to its
 * change event, so the unread marker updates when the message is read. RefreshData fills the row
 * and starts an asynchronous image load hosted on the app controller's CoroutineSlave. A click
 * forwards the view itself through OnClickMessage.
 */
using System;
using System.Collections;
using JalvaNor.Penguin.Assets;
using JalvaNor.Penguin.Model.Wapiti;
using JalvaNor.Penguin.UI.Animation;
using JalvaNor.Penguin.Util;
using JalvaNor.Platypus.Localisation;
using JalvaNor.Platypus.Util;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace JalvaNor.Penguin.Scenes.General.SettingsComponents
{
	public class SettingsMessageButtonView : MonoBehaviour
	{
		// -------------------------------------------
		// Const
		// -------------------------------------------

		private const string LABEL_MESSAGE_RECEIVED = "settings.messages.subtitle.received";
		/// <summary>
		/// Localization key whose localized value is used as the DateTime format string.
		/// </summary>
		private const string DATE_FORMAT = "date.short";
		
		// -------------------------------------------
		// Editor Vars
		// -------------------------------------------

		[SerializeField] private TextMeshProUGUI lblTitle;
		[SerializeField] private TextMeshProUGUI lblDate;

		[SerializeField] private UiItem thumbnail;
		[SerializeField] private UiItem thumbnailDefault;
		[SerializeField] private UiItem thumbnailPlaceholder;

		/// <summary>
		/// Visible while the notification has no read time.
		/// </summary>
		[SerializeField] private UiItem unread;
		
		
        // -------------------------------------------
        // Vars
        // -------------------------------------------
        
        private Coroutine loadThumbnailCoroutine;
        
        
        /// <summary>
        /// Set by SetData; RefreshData and GetData rely on it being non-null.
        /// </summary>
        private Notification message;


		// -------------------------------------------
        // Callbacks
        // -------------------------------------------

        public Action<SettingsMessageButtonView> OnClickMessage;
        
        
        // -------------------------------------------
        // Monobehavior
        // -------------------------------------------

        private void OnEnable()
        {
	        // The listener is added in OnEnable and removed in OnDisable.
	        GetComponent<Button>().onClick.AddListener(Click);
        }


        private void OnDisable()
        {
	        GetComponent<Button>().onClick.RemoveListener(Click);
        }


        public void SetData(Notification message)
        {
	        // When the view is rebound, it unsubscribes from the previous notification so that
	        // changes to the old message no longer affect this row.
	        if (this.message != null)
	        {
		        this.message.OnNotificationChanged -= OnNotificationChanged;
	        }
	        
	        this.message = message;
	        
	        // The new message must be non-null, or this line throws.
	        this.message.OnNotificationChanged += OnNotificationChanged;
        }


        private void OnNotificationChanged(Notification obj)
        {
	        // The event argument is not used; the stored message is read instead. A Read value
	        // equal to default(DateTime) counts as unread.
	        unread.SetVisibility(message.Read == default(DateTime));
        }


        public Notification GetData()
        {
	        return message;
        }


        public void RefreshData()
        {
	        // Title
	        lblTitle.text = message.Title;
	        
	        // Date
	        var dateString = message.PublicationDate.ToString(LanguageManager.Instance.GetLocalisedString(DATE_FORMAT));
	        // The publication date is formatted with the localized date pattern, and the resulting
	        // text is inserted into the localized "received" label.
	        lblDate.text = LanguageManager.Instance.GetLocalisedString(LABEL_MESSAGE_RECEIVED).Format(dateString);
	        
	        // Read
	        unread.SetVisibility(message.Read == default(DateTime));
	        
	        // Thumbnail
	        if (string.IsNullOrEmpty(message.ImageUrl))
	        {
		        // With no image URL, no load is started and only the default image stays visible.
		        thumbnailDefault.SetInstantVisibility(true);
		        thumbnail.SetInstantVisibility(false);
		        thumbnailPlaceholder.SetInstantVisibility(false);
		        return;
	        }
	            
	        // The placeholder fades in while the real image and the default image are hidden
	        // instantly.
	        thumbnailPlaceholder.SetVisibility(true);
	        thumbnail.SetInstantVisibility(false);
	        thumbnailDefault.SetInstantVisibility(false);

	        // Any earlier load is stopped so that a previous message's image cannot land on a row
	        // that has been rebound.
	        if (loadThumbnailCoroutine != null)
	        {
		        App.AppController.Instance.CoroutineSlave.StopCoroutine(loadThumbnailCoroutine);
	        }
	        loadThumbnailCoroutine = App.AppController.Instance.CoroutineSlave.StartCoroutine(LoadMessageThumbnail());
        }


        private IEnumerator LoadMessageThumbnail()
        {
	        // The image URL is read again when the coroutine runs, so it reflects the message
	        // bound at that time.
	        var assetLoader = AssetManager.LoadImageFromWeb(message.ImageUrl);
	        yield return assetLoader.LoadAsset();

	        // On a load error, the method logs with the notification key and leaves the
	        // placeholder showing.
	        if (assetLoader.Result.Exception != null)
	        {
		        PLog.Exception("[SettingsNotificationCard] Couldn't load thumbnail image for notification '" + message.Key + "'", assetLoader.Result.Exception);
		        yield break;
	        }

	        var sprite = assetLoader.Result.Result as Sprite; 
				
	        // display
	        thumbnail.GetComponent<Image>().sprite = sprite;
	        // The fitter takes the sprite's aspect ratio so that the thumbnail keeps its
	        // proportions.
	        thumbnail.GetComponent<AspectRatioFitter>().aspectRatio = sprite.AspectRatio();
	        thumbnailPlaceholder.SetInstantVisibility(false);
	        thumbnail.SetVisibility(true);

	        // Cleared only after a successful display, which marks that no load is in progress.
	        loadThumbnailCoroutine = null;
		}


		// -------------------------------------------
		// Button Callbacks
		// -------------------------------------------

        private void Click()
        {
	        OnClickMessage?.Invoke(this);
        }
	}
}
