/*
 * Tracks one RFID reader and one tag seen by a tag reader, validating each through Wapiti
 * controller coroutines. Results are announced by raising OnCardReaderStatusChanged with a serial
 * and a status. When a reader or tag arrives, its serial is stored and validation starts; the
 * event for that arrival is raised only after the validation callback has stored its results.
 * Disconnects, removals, errors and unchanged statuses raise the event straight away. Losing the
 * reader clears the tag state too, and the ILogger methods do nothing.
 */
using System;
using System.Collections.Generic;
using JalvaNor.Penguin.Model.Wapiti;
using JalvaNor.Penguin.Services;
using JalvaNor.Penguin.Source.Controllers;
using JalvaNor.Penguin.Util;
using JalvaNor.Penguin.Utils;
using Brivedor.Sifaka;

namespace JalvaNor.Penguin.Managers
{
	public class CardReaderManager : ILogger
	{
		private static CardReaderManager singleton;

		private TagReaderManager readerMngr;

		private string readerSerial;

		private bool readerActivated;

		private bool readerValid;

		private ServiceException readerValidationException;

		private string tagSerial;

		private bool tagActivated;

		private bool tagValid;

		private ServiceException tagValidationException;

		private WapitiProduct tagProduct;

		private WapitiLicense tagLicense;

		private const bool IS_SMART_CARD_SUPPORTED = false;

		private const string TAG = "CardReaderManager";

		/// <summary>
		/// Created lazily on first access with no locking.
		/// </summary>
		public static CardReaderManager Singleton => singleton ?? (singleton = new CardReaderManager());

		public event CardReaderStatusDelegate OnCardReaderStatusChanged;

		private CardReaderManager()
		{
		}

		public void StartPolling()
		{
		}

		public void StopPolling()
		{
			// Stops only when a tag reader manager exists and is reading, so repeated calls, or a
			// call before any reader is set up, do nothing.
			if (readerMngr != null && readerMngr.IsReading)
			{
				readerMngr.StopReading();
			}
		}

		/// <summary>
		/// Connected and Detected return early, so listeners hear of an arrival only after
		/// validation has filled in the activation fields. The other handled statuses break and
		/// fall through to the event at the end.
		/// </summary>
		private void TagReaderManager_StatusChanged(object sender, TagReaderEventArgs args)
		{
			switch (args.Status)
			{
			case TagReaderStatus.Connected:
				PLog.Debug("CardReaderManager", "Reader " + args.Serial + " connected", "TagReaderManager_StatusChanged");
				readerSerial = args.Serial;
				ValidateReader();
				return;
			case TagReaderStatus.Disconnected:
				PLog.Debug("CardReaderManager", "Reader " + args.Serial + " disconnected", "TagReaderManager_StatusChanged");
				OnReaderDisconnected();
				break;
			case TagReaderStatus.Detected:
				PLog.Debug("CardReaderManager", "Tag " + args.Serial + " connected", "TagReaderManager_StatusChanged");
				tagSerial = args.Serial;
				ValidateTag();
				return;
			case TagReaderStatus.Timeout:
				PLog.Debug("CardReaderManager", "Tag " + args.Serial + " removed", "TagReaderManager_StatusChanged");
				OnTagRemoved();
				break;
			case TagReaderStatus.Error:
				PLog.Error("CardReaderManager", "Reader error", "TagReaderManager_StatusChanged");
				break;
			case TagReaderStatus.Unchanged:
				break;
			default:
				// Any status not listed here throws, so a new TagReaderStatus member must also be
				// added to this switch.
				throw new ArgumentOutOfRangeException();
			}
			this.OnCardReaderStatusChanged?.Invoke(args.Serial, args.Status);
		}

		private void ValidateReader()
		{
			// The validation result is stored only by the callback, so IsReaderActivated and
			// IsReaderValid keep their earlier values until it runs.
			UnityThread.ExecuteCoroutine(WapitiController.ActivateRfidReader(readerSerial, OnValidateReaderComplete));
		}

		private void OnValidateReaderComplete(string readerSerial, bool activated, bool validReader, ServiceException serviceException)
		{
			readerActivated = activated;
			readerValid = validReader;
			readerValidationException = serviceException;
			this.OnCardReaderStatusChanged?.Invoke(readerSerial, TagReaderStatus.Connected);
		}

		private void ValidateTag()
		{
			UnityThread.ExecuteCoroutine(WapitiController.ActivateRfidTag(tagSerial, OnValidateTagComplete));
		}

		/// <summary>
		/// The fields are set before analytics and the event, so listeners reading TagProduct or
		/// TagValid see this result.
		/// </summary>
		private void OnValidateTagComplete(string tagSerial, WapitiProduct product, WapitiLicense license, bool activated, bool validTag, ServiceException serviceException)
		{
			tagProduct = product;
			tagLicense = license;
			tagActivated = activated;
			tagValid = validTag;
			tagValidationException = serviceException;
			try
			{
				// A valid tag sends product details, each read with null-conditional access, so a
				// null product sends null values. An invalid tag with no service error is reported
				// as unknown, and a service error sends no analytics at all.
				if (validTag)
				{
					PenguinAnalytics.Custom("rfid_tag", new Dictionary<string, object>
					{
						{
							"title",
							product?.GetMetaProperty("title")
						},
						{
							"update_key",
							product?.UpdateKey
						},
						{
							"abstract_key",
							product?.AbstractKey
						},
						{
							"book_type",
							product?.BookType.ToString()
						},
						{
							"locale",
							product?.Locale.ToString()
						},
						{
							"product_key",
							product?.Key
						},
						{
							"version",
							product?.Version.ToString()
						},
						{ "tag_serial", tagSerial }
					});
				}
				else if (serviceException == null)
				{
					PenguinAnalytics.Custom("rfid_tag_unknown", new Dictionary<string, object> { { "tag_serial", tagSerial } });
				}
			}
			catch (Exception exception)
			{
				// Analytics failures are only logged, so the status event below still fires.
				PLog.Exception("CardReaderManager", "Failed to send analytics for tag.", exception, "OnValidateTagComplete");
			}
			this.OnCardReaderStatusChanged?.Invoke(tagSerial, TagReaderStatus.Detected);
		}

		private void OnReaderDisconnected()
		{
			readerSerial = null;
			readerActivated = false;
			readerValid = false;
			readerValidationException = null;
			// Clears the tag state as well, since a tag cannot stay detected without its reader.
			OnTagRemoved();
			StopPolling();
			// StopPolling runs first, so any reading is stopped before the tag reader manager
			// reference is dropped.
			readerMngr = null;
			StartPolling();
		}

		private void OnTagRemoved()
		{
			tagSerial = null;
			tagProduct = null;
			tagActivated = false;
			tagValid = false;
			tagValidationException = null;
		}

		public bool IsSmartCardSupported => false;

		/// <summary>
		/// The connection flags depend only on the stored serials, which the disconnect and removal
		/// handlers set back to null.
		/// </summary>
		public bool IsReaderConnected => readerSerial != null;

		public bool IsTagConnected => tagSerial != null;

		public string ReaderSerial => readerSerial;

		public bool IsReaderActivated => readerActivated;

		public bool IsReaderValid => readerValid;

		public ServiceException ReaderValidationException => readerValidationException;

		public string TagSerial => tagSerial;

		public bool TagActivated => tagActivated;

		public bool TagValid => tagValid;

		public ServiceException TagValidationException => tagValidationException;

		public WapitiProduct TagProduct => tagProduct;

		public WapitiLicense TagLicense => tagLicense;

		public void LogDebug(string message)
		{
		}

		public void LogInfo(string message)
		{
		}

		public void LogWarning(string message)
		{
		}

		public void LogError(string message)
		{
		}

		public void LogException(string message, Exception exception = null)
		{
		}
	}
}
