// Stand-in for the Firebase SDK (Firebase.Messaging, push messages): the events a listener subscribes to; no push service is reached, so no token or message arrives.
using System;

namespace Firebase.Messaging
{
	public sealed class TokenReceivedEventArgs : EventArgs
	{
		public TokenReceivedEventArgs(string token) { Token = token; }
		public string Token { get; private set; }
	}

	public sealed class MessageReceivedEventArgs : EventArgs
	{
		public MessageReceivedEventArgs(FirebaseMessage message) { Message = message; }
		public FirebaseMessage Message { get; private set; }
	}

	public sealed class FirebaseMessage
	{
		public TimeSpan TimeToLive { get; set; }
		public Uri Link { get; set; }
		public string From { get; set; }
		public string To { get; set; }
		public string CollapseKey { get; set; }
		public byte[] RawData { get; set; }
		public string MessageId { get; set; }
		public string MessageType { get; set; }
		public string Priority { get; set; }
		public string Error { get; set; }
		public string ErrorDescription { get; set; }
		public bool NotificationOpened { get; set; }
	}

	public static class FirebaseMessaging
	{
		public static event EventHandler<TokenReceivedEventArgs> TokenReceived;
		public static event EventHandler<MessageReceivedEventArgs> MessageReceived;
	}
}
