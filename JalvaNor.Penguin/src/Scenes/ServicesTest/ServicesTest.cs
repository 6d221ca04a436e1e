/*
 * Debug screen that calls backend services and downloads an asset bundle, writing everything into
 * one on-screen text log. Each public service method shows the loader and clears the log. It then
 * starts a coroutine that creates the call through ServiceManager and waits on CallService. The
 * coroutine passes the ServiceResult to OnServiceResult, which logs the outcome, pretty-prints any
 * XML result and hides the loader again.
 */
using JalvaNor.Penguin.Assets;
using JalvaNor.Penguin.Managers;
using JalvaNor.Penguin.Services;
using JalvaNor.Penguin.Source.Util;
using JalvaNor.Penguin.Util;
using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Xml;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace JalvaNor.Penguin.Scenes.ServicesTest
{
    public class ServicesTest : MonoBehaviour
    {
        [SerializeField]
        private GameObject loader;
        [SerializeField]
        private TextMeshProUGUI txtLog;

        [Header("Find user")]
        [SerializeField]
        private InputField txtUsername;
        [SerializeField]
        private InputField txtPassword;

        [Header("List products")]
        [SerializeField]
        private InputField txtTokenCode;


        private void Start()
        {
            // The loader is shown only while a service call is running; OnServiceResult hides it
            // again.
            loader.SetActive(false);
            ClearLog();
        }
        /// <summary>
        /// Times 70 rounds at a fixed streaming-assets path: each round loads the bundle, reads
        /// metadata.xml from it and unloads it with its loaded objects. The total wall-clock
        /// seconds are then logged.
        /// </summary>
        private IEnumerator Testje()
        {
            Log("Start test");

            var _path = Path.Combine(Application.streamingAssetsPath, "mlv_standaloneosx_uncompressed/metadata");

            var startTime = DateTime.Now.TimeOfDay;

            for (int i = 0; i < 70; i++)
            {
                // This local loader hides the loader field for the rest of the loop body.
                var loader = AssetManager.LoadAssetBundle(_path);

                yield return loader.LoadAsset();

                var bundle = loader.Result.Result as AssetBundle;
                var assetRequest = bundle.LoadAssetAsync<TextAsset>("metadata.xml");

                yield return assetRequest;

                // Unloading each round lets the next round load the same bundle again; true also
                // releases the loaded TextAsset.
                bundle.Unload(true);
            }

            var duration = DateTime.Now.TimeOfDay - startTime;
            Log(string.Format("End test, duration: {0} seconds", duration.TotalSeconds));
            yield break;
        }

        public void GetApplicationInfo()
        {
            loader.SetActive(true);
            ClearLog();

            Log("Calling service 'application_info'...");

            StartCoroutine(internalApplicationInfo());
        }

        private IEnumerator internalApplicationInfo()
        {
            var serviceCall = ServiceManager.CreateApplicationInfo(0);

            yield return serviceCall.CallService();

            OnServiceResult(serviceCall.ServiceResult);
        }

        public void FindUser()
        {
            loader.SetActive(true);
            ClearLog();

            Log("Calling service 'find_user'...");

            StartCoroutine(internalFindUser());
        }

        private IEnumerator internalFindUser()
        {
            var serviceCall = ServiceManager.CreateFindUser(txtUsername.text, txtPassword.text);

            yield return serviceCall.CallService();

            OnServiceResult(serviceCall.ServiceResult);
        }

        public void ListProducts()
        {
            loader.SetActive(true);
            ClearLog();

            Log("Calling service 'list_products'...");

            StartCoroutine(internalListProducts());
        }

        private IEnumerator internalListProducts()
        {
            // In case a token code was provided:
            string tokenType = null;
            string tokenCode = txtTokenCode.text;
            // Blank or whitespace-only input sends neither token type nor code. Otherwise the code
            // is sent untrimmed with type "serial", so " AB12 " goes out with its spaces.
            if (tokenCode == null || tokenCode.Trim().Length == 0)
            {
                tokenCode = null;
            }
            else
            {
                tokenType = "serial";
            }

            var serviceCall = ServiceManager.CreateListProducts(null, "top", "2", null, null, tokenType, tokenCode);

            yield return serviceCall.CallService();

            OnServiceResult(serviceCall.ServiceResult);
        }

        private void OnServiceResult(ServiceResult result)
        {
            // A set ServiceException marks failure whatever Result holds; the inner exception,
            // when present, is logged together with the response code.
            if (result.ServiceException != null)
            {
                Log("Service '" + result.ServiceName + "' failed: " + result.ServiceException.Message);

                if (result.ServiceException.InnerException != null)
                {
                    Log($"Cause: {result.ServiceException.InnerException.Message} (ResponseCode: {result.ResponseCode})");
                }
            }
            else
            {
                Log("Service '" + result.ServiceName + "' complete!");

                // Only a non-empty Result is formatted, since LoadXml throws on an empty string.
                if (!String.IsNullOrEmpty(result.Result))
                {
                    Log("Result:");
                    LogXML(result.Result);
                }
                else
                {
                    Log("No result returned.");
                }
            }

            // Both branches reach this line, so each service call ends with the loader hidden,
            // unless FormatXml throws first on malformed XML.
            loader.SetActive(false);
        }

        /// <summary>
        /// Unlike the service methods, this neither shows the loader nor clears the log, so
        /// progress lines are added after earlier output.
        /// </summary>
        public void DownloadBundle()
        {
            StartCoroutine(internalDownloadBundle());
        }

        private IEnumerator internalDownloadBundle()
        {
            string downloadLocation = Path.Combine(StorageManager.Instance.BundlesDirectory, "test.zip");

            Downloader downloader = new Downloader("https://downloads.example/penguin_test_bundles/test-bundle-compressed.zip", downloadLocation, OnDownloadProgress);

            yield return downloader.DownloadFile();

            if (downloader.IsSuccess)
            {
                Log("download successful.");

                try
                {
                    Log("Unzipping file...");
                    var crc = new int[1];
                    // Extracts to the archive path with ".zip" removed, e.g. Bundles/test.zip to
                    // Bundles/test. The one-element crc array is passed in and not read
                    // afterwards.
                    lzip.decompress_File(downloadLocation, downloadLocation.Replace(".zip", ""), crc);
                    Log("Unzip successful!");
                }
                catch (Exception ex)
                {
                    Log("Decompression failed: " + ex.Message);
                }
            }
            else 
            {
                Log(downloader.Exception.Message);
            }            
        }

        private void OnDownloadProgress(float progress)
        {
            Log("Progress: " + progress.ToString());
        }

        #region log

        private void ClearLog()
        {
            txtLog.text = "";
        }

        /// <summary>
        /// Appends one entry, putting a newline first only when the log already has text, so there
        /// is no leading blank line. Messages over 10000 characters keep their first 10000 behind a
        /// "(TRUNCATED) " prefix, e.g. a 12000-character message adds 10012 characters.
        /// </summary>
        private void Log(string message)
        {
            if (txtLog.text.Length > 0)
            {
                txtLog.text += Environment.NewLine;
            }

            if (message.Length > 10000)
            {
                message = "(TRUNCATED) " + message.Substring(0, 10000);
            }

            txtLog.text += message;
        }

        private void LogException(Exception e)
        {
            Log("[EXCEPTION] " + e.Message);
        }

        private void LogXML(String xml)
        {
            Log(FormatXml(xml));
        }

        /// <summary>
        /// Pretty-prints XML by parsing it into an XmlDocument with external resolution disabled
        /// and writing it to a memory stream with four-space indentation. The stream is then
        /// rewound and read back as a string. Malformed input makes LoadXml throw XmlException to
        /// the caller.
        /// </summary>
        private string FormatXml(string xml)
        {
            var xmlStream = new MemoryStream();
            var xmlTextWriter = new XmlTextWriter(xmlStream, System.Text.Encoding.Unicode);
            var document = new XmlDocument();
            document.XmlResolver = null;
            document.LoadXml(xml);
            xmlTextWriter.Formatting = Formatting.Indented;
            xmlTextWriter.Indentation = 4;
            document.WriteContentTo(xmlTextWriter);
            xmlTextWriter.Flush();
            xmlStream.Flush();
            // Without rewinding, ReadToEnd would start at the end of the written data and return
            // an empty string.
            xmlStream.Position = 0;
            var sReader = new StreamReader(xmlStream);
            var formattedXml = sReader.ReadToEnd();
            xmlStream.Close();
            xmlTextWriter.Close();
            return formattedXml;
        }

        #endregion
    }
}
