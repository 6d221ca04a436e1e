/*
 * Starts a deep-link session with tracking disabled and turns its single response into the
 * OnDeepLinkCallback event, carrying a QR identifier or null. Subscribe before calling Initialize,
 * because the event reaches only the handlers attached when the session responds.
 */
using System;
using System.Collections.Generic;
using JalvaNor.Penguin.Util;

namespace JalvaNor.Penguin.Source.Managers
{
	public class DeepLinkManager
	{
		private const string TAG = "DeepLinkManager";

		// Singleton pattern
		private static DeepLinkManager singleton;

		/// <summary>
		/// Receives the qrcode value on success, or null on an error or when there are no
		/// parameters.
		/// </summary>
		public event Action<string> OnDeepLinkCallback; // event when a url is detected

		public void Initialize()
		{
			try
			{
				PLog.Info(TAG, "Initializing", "Initialize");
				Branch.setTrackingDisabled(true);
				Branch.initSession(BranchCallback);
			}
			catch (Exception e)
			{
				PLog.Exception(TAG, "Branch.initSession threw exception", e, "Initialize");
			}
		}

		private void BranchCallback(Dictionary<string, object> parameters, string error)
		{
			PLog.Debug(TAG, "Branch responded", "BranchCallback");
			if (error != null)
			{
				PLog.Error(TAG, "BranchCallback error: " + error + ".", "BranchCallback");
				OnDeepLinkCallback?.Invoke(null);
			}
			else if (parameters != null && parameters.Count > 0)
			{
				PLog.Debug(TAG, "BranchCallback called, parameters:", "BranchCallback");
				LogParams(parameters);
				// Parameters without a qrcode key are logged but raise no event, so listeners hear
				// nothing in that case.
				if (parameters.ContainsKey("qrcode"))
				{
					// The cast throws if the stored value is not a string, and nothing in this
					// method catches it.
					string qrId = (string)parameters["qrcode"];
					PLog.Info(TAG, "QR received: '" + qrId + "'.", "BranchCallback");
					if(OnDeepLinkCallback == null) PLog.Warning(TAG, "OnDeepLinkCallback is null, nobody is listening!", "BranchCallback");
					OnDeepLinkCallback?.Invoke(qrId);
				}
			}
			else
			{
				PLog.Debug(TAG, "BranchCallback called, no parameters.", "BranchCallback");
				OnDeepLinkCallback?.Invoke(null);
			}
		}

		private static void LogParams(Dictionary<string, object> parameters)
		{
			// Builds one indented line per entry, so {qrcode: abc} logs a newline followed by "
			// 'qrcode' = 'abc'".
			string s = "";
			Dictionary<string, object>.KeyCollection.Enumerator keyEnumerator = parameters.Keys.GetEnumerator();
			while (keyEnumerator.MoveNext())
			{
				var key = keyEnumerator.Current;
				var value = parameters[key];
				s += Environment.NewLine + "    " + $"'{key}' = '{value}'";
			}
			PLog.Debug(s);
		}

		// Private constructor for singleton pattern
		private DeepLinkManager() { }

		// Getters
		public static DeepLinkManager Instance => singleton ?? (singleton = new DeepLinkManager());
	}
}
