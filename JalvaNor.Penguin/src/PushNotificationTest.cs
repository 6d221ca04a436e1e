/*
 * Test screen for Firebase push messages. On iOS it shows a request form. AllowPushNotifications
 * subscribes to token and message events and hides the form, and the handlers then log every token
 * and message that arrives. The token is written to an input field and also kept in a static
 * field, so RegistrationToken can read it from anywhere and it survives the scene reload done by
 * Refresh.
 */
using JalvaNor.Penguin.UI.Log;
using JalvaNor.Penguin.Util;
using Firebase.Messaging;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

    public class PushNotificationTest : MonoBehaviour {
        [SerializeField]
        private Transform requestForm;

        [SerializeField]
        private TMP_InputField deviceTokenField;

        private static string registrationToken;

        public bool RequestFormActive { get; set; }

        private void Start() {
            PenguinLogger.Init();
            // The form starts hidden on every platform and is shown only when running on iOS.
            RequestFormActive = false;

            if ( Application.platform == RuntimePlatform.IPhonePlayer ) {
                RequestFormActive = true;
            }
        }

        /// <summary>
        /// Update copies RequestFormActive onto the form every frame, so setting the property is
        /// enough to show or hide it.
        /// </summary>
        private void Update() {
            requestForm.gameObject.SetActive(RequestFormActive);
        }


        public static string RegistrationToken {
            get { return registrationToken; }
        }

        /// <summary>
        /// Reloading the active scene recreates this component and reruns Start, but the static
        /// token keeps its value.
        /// </summary>
        public void Refresh() {
            SceneManager.LoadScene( SceneManager.GetActiveScene().name );
        }

        public void AllowPushNotifications() {
            // Each call adds another subscription, so calling this twice makes every token and
            // message be handled twice.
            FirebaseMessaging.TokenReceived += OnTokenReceived;
            FirebaseMessaging.MessageReceived += OnMessageReceived;
            RequestFormActive = false;
        }

        private void OnTokenReceived(object sender, TokenReceivedEventArgs token) {
            Debug.Log(token.Token);
            PLog.Info( $"Received Registration token: {token.Token}" );
            deviceTokenField.text = token.Token;
            // Stored statically so the token outlives this object and any scene reload.
            registrationToken = token.Token;
        }

        private void OnMessageReceived(object sender, MessageReceivedEventArgs e) {
            // Dumps every message field into one multi-line log entry. Null fields print as empty
            // text in the concatenated parts.
            PLog.Info( "Received a new message\n" +
                       $"Time to live: {e.Message.TimeToLive}\n" +
                       $"Link: {e.Message.Link}\n" +
                       "From: " + e.Message.From + "\n" +
                       "To: " + e.Message.To + "\n" +
                       "Collapse key: " +
                       e.Message.CollapseKey + "\n" +
                       $"Raw data: {e.Message.RawData}\n" +
                       "Message ID: " + e.Message.MessageId + "\n" +
                       "Message type: " +
                       e.Message.MessageType + "\n" +
                       "Priority: " + e.Message.Priority + "\n" +
                       "Error: " + e.Message.Error + "\n" +
                       "Error description: " +
                       e.Message.ErrorDescription + "\n" +
                       $"Notification opened: {e.Message.NotificationOpened}" );
        }
    }
