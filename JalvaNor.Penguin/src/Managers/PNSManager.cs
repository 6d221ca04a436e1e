/*
 * Forwards Firebase Cloud Messaging token and message events to the public Action fields of one
 * lazily created shared instance. Init subscribes at once on iOS, on Android only after Firebase's
 * dependency check reports Available, and on other platforms reports an error through OnError. The
 * latest token is kept in the static Token property.
 */
using JalvaNor.Penguin.Util;
using Firebase;
using Firebase.Messaging;
using System;
using UnityEngine;

namespace JalvaNor.Penguin.Managers
{
	public class PNSManager
	{
		private const string TAG = "PNSManager";
        
		public Action<string> OnTokenReceived;
		public Action<FirebaseMessage> OnMessageReceived;
		public Action<string> OnError;

		public static string Token { get; private set; }
		
		public void Init()
		{
			PLog.Info(TAG, "Init");

			if (IsInitialized)
			{
				PLog.Info(TAG, "Already initialized, aborting.");
				return;
			}

			if (Application.platform == RuntimePlatform.IPhonePlayer)
			{
				Register();
			}
			else if (Application.platform == RuntimePlatform.Android)
			{
				PLog.Debug(TAG, "Checking android dependencies...");

				// The continuation runs when the check ends, possibly on another thread, so
				// Register or OnError may run off Unity's main thread.
				FirebaseApp.CheckAndFixDependenciesAsync().ContinueWith(task =>
				 {
					 PLog.Debug(TAG, "Finished checking android dependencies.");

					 DependencyStatus dependencyStatus = task.Result;

					 if (dependencyStatus == DependencyStatus.Available)
					 {
						 Register();
					 }
					 else
					 {
						 PLog.Error(TAG, $"Could not resolve all Firebase dependencies: {dependencyStatus}");
						 OnError?.Invoke($"Could not resolve all Firebase dependencies: {dependencyStatus}");
					 }
				 });
			}
			else
			{
				PLog.Warning(TAG, $"Platform '{Application.platform}' doesn't support PNS.");
				OnError?.Invoke($"Platform '{Application.platform}' doesn't support PNS.");
			}

			// Set as soon as setup starts, whatever the platform and before the Android check
			// finishes, so any later Init call returns early.
			IsInitialized = true;
		}

		/// <summary>
		/// Always returns false; Init does not consult it.
		/// </summary>
		public static bool PushNotificationsSupported { get { return false; } }

		private void Register()
		{
			try
			{
				PLog.Info(TAG, "Registering for firebase events...");

				FirebaseMessaging.TokenReceived += FirebaseMessagingOnTokenReceived;
				FirebaseMessaging.MessageReceived += FirebaseMessagingOnMessageReceived;

				PLog.Info(TAG, "Registering for firebase events successful.");
			}
			catch (Exception e)
			{
				PLog.Exception(TAG, "Failed to register for firebase", e);
			}
		}

		private void Unregister()
		{
			// Removes the two handlers that Register adds; Init never calls this.
			FirebaseMessaging.TokenReceived -= FirebaseMessagingOnTokenReceived;
			FirebaseMessaging.MessageReceived -= FirebaseMessagingOnMessageReceived;
		}

		private void FirebaseMessagingOnTokenReceived(object sender, TokenReceivedEventArgs token)
		{
			PLog.Info(TAG, "Received token from firebase.\n" + token.Token);

			// Stored statically so it can be read without the Instance; each new token replaces
			// the previous one.
			Token = token.Token;
			OnTokenReceived?.Invoke(token.Token);
		}

		private void FirebaseMessagingOnMessageReceived(object sender, MessageReceivedEventArgs e)
		{
			PLog.Info(TAG, "Received message from firebase.");
			OnMessageReceived?.Invoke(e.Message);
		}

		public bool IsInitialized { get; private set; }

		private static PNSManager singleton;

		private PNSManager()
		{
		}

		public static PNSManager Instance
		{
			get
			{
				if (singleton == null)
				{
					singleton = new PNSManager();
				}

				return singleton;
			}

		}

	}

}
