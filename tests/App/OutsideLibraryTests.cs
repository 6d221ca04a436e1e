/*
 * Checks app features that rely on outside libraries by calling the app's own classes and
 * asserting on what they produce. The features are the parental lock with Otp.NET time-based
 * master codes, the QR reader fed a rendered frame through an easyar camera source, and the
 * purchase manager with a declined payment and an unknown product. The rest are unpacking a
 * downloaded product zip into its bundle folder and saving a theatre voice recording as WAV.
 * Engine-driven tests run frames with RunUntil and finish by checking that EngineHost collected no
 * exceptions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using JalvaNor.Penguin.Managers;
using JalvaNor.Penguin.Scenes.Corners.TheatreCorner;
using JalvaNor.Penguin.Scenes.General.Scan;
using JalvaNor.Penguin.Services;
using JalvaNor.Penguin.Source.Download;
using JalvaNor.Penguin.Source.Managers;
using OtpNet;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

namespace Program.Tests.App
{
    /// <summary>The app's jobs that rest on its outside libraries: Otp.NET, ZXing, the store, lzip and WavUtility.</summary>
    public class OutsideLibraryTests : AppTestBase
    {
        [Fact]
        public void TheParentalLockOpensForItsCodeOrARecentMasterCodeButNotAWrongOne()
        {
            // Master codes have 4 digits, use SHA-1 and a step of 7 × 24 × 3600 = 604800 seconds,
            // one week. So current, previous and older are the codes of this week's window and of
            // the windows one and two weeks back.
            var master = new Totp(Base32Encoding.ToBytes("PLACEHOLDERSECRETKEY===="), 7 * 24 * 3600, OtpHashMode.Sha1, 4);
            string current = master.ComputeTotp(), previous = master.ComputeTotp(DateTime.UtcNow.AddDays(-7)), older = master.ComputeTotp(DateTime.UtcNow.AddDays(-14));
            // The codes the lock is expected to accept: the code it is locked with, plus the
            // current and previous master codes.
            var valid = new[] { "4711", current, previous };
            // Takes the first of "0000" to "0009" that is not a valid code. With at most three
            // valid codes, one always remains, and it is wrong even if a master code happens to be
            // a small number.
            string wrong = Enumerable.Range(0, 10).Select(i => i.ToString("D4")).First(c => !valid.Contains(c));

            // An empty code is refused. Once locked with 4711, a further Lock call with another
            // code returns false.
            Assert.False(ParentalLock.Lock(""));
            Assert.True(ParentalLock.Lock("4711"));
            Assert.False(ParentalLock.Lock("1234"));
            // After Restart the lock must still be closed, so its state survives a restart.
            Restart();

            Assert.True(ParentalLock.IsLocked);
            Assert.True(ParentalLock.AccessGranted(current));
            Assert.True(ParentalLock.AccessGranted(previous));
            // The two-week-old code is expected to pass exactly when it equals one of the valid
            // codes, since 4-digit codes can repeat.
            Assert.Equal(valid.Contains(older), ParentalLock.AccessGranted(older));
            // The AccessGranted calls above left the lock closed. A wrong code keeps it closed,
            // and only the code it was locked with opens it.
            Assert.False(ParentalLock.Unlock(wrong));
            Assert.True(ParentalLock.IsLocked);
            Assert.True(ParentalLock.Unlock("4711"));
            Assert.False(ParentalLock.IsLocked);
        }

        [Fact]
        public void TheQrReaderDecodesACodeInTheCameraImage()
        {
            var session = new GameObject("ARSession").AddComponent<easyar.ARSession>();
            var camera = new GameObject("Camera", typeof(easyar.CameraDeviceFrameSource), typeof(easyar.CameraImageRenderer));
            camera.transform.SetParent(session.transform);
            var readerObject = new GameObject("QrReader");
            // The object is inactive while the reader is added and its arSession field is wired.
            // Unity holds back Awake until activation, so the reader's start-up code sees the
            // session.
            readerObject.SetActive(false);
            readerObject.transform.SetParent(session.transform);
            var reader = readerObject.AddComponent<QrReader>();
            Wire(reader, ("arSession", session));
            readerObject.SetActive(true);
            string found = null;
            reader.OnQrCodeFound += code => found = code;

            reader.StartScan();
            // A QR image of "book:42" at screen size is handed to the camera source, which must
            // accept it.
            Assert.True(camera.GetComponent<easyar.CameraDeviceFrameSource>().HandInFrame(RenderQr("book:42", Screen.width, Screen.height), Screen.width, Screen.height));
            // Decoding happens over later frames, so the test waits for the OnQrCodeFound event.
            RunUntil(() => found != null);

            Assert.Equal("book:42", found);
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void AnUnpaidPurchaseIsReportedAsFailedAndNothingIsActivated()
        {
            var failures = new List<(Product product, PurchaseFailureReason reason)>();
            bool completed = false, processed = false, initFailed = false;
            IAPManager.Instance.OnInitializationFailed += r => initFailed = true;
            IAPManager.Instance.OnPurchaseProductFailed += (p, r) => failures.Add((p, r));
            IAPManager.Instance.OnPurchaseProductComplete += p => completed = true;
            IAPManager.Instance.OnPurchaseProcessed += (p, e) => processed = true;
            IAPManager.Instance.Init(new[] { new IAPProduct { ID = "book-1", StoreSpecificProductID = "be.book.1", ProductType = ProductType.NonConsumable } });
            Assert.True(IAPManager.Instance.IsInitialized);

            IAPManager.Instance.BuyProduct("book-1");
            // The second purchase names an id missing from the product list passed to Init.
            IAPManager.Instance.BuyProduct("book-unknown");
            // The app's 5-second initialisation timeout runs out in frames too (xunit also waits for it).
            var clock = System.Diagnostics.Stopwatch.StartNew();
            // Runs frames until 5.5 s have passed, half a second beyond the 5-second timeout.
            EngineHost.RunUntil(() => clock.Elapsed.TotalSeconds > 5.5, 10);

            // The known product fails with PaymentDeclined and carries no receipt.
            Assert.Equal("book-1", failures[0].product.definition.id);
            Assert.Equal(PurchaseFailureReason.PaymentDeclined, failures[0].reason);
            Assert.False(failures[0].product.hasReceipt);
            // The unknown id is reported with a null product and ProductUnavailable.
            Assert.Equal((null, PurchaseFailureReason.ProductUnavailable), failures[1]);
            // No completion or processing event fires, and the timeout passes without an
            // initialisation failure, so the manager stays initialised.
            Assert.False(completed);
            Assert.False(processed);
            Assert.False(initFailed);
            Assert.True(IAPManager.Instance.IsInitialized);
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void ADownloadedProductZipIsUnpackedIntoItsBundleFolderAndABrokenOneIsAnError()
        {
            var download = new ProductDownload("user", "product-1", "licence");
            // The zip is written to the temp directory under the product id, where the unpack step
            // reads it.
            string zipPath = Path.Combine(StorageManager.Instance.GetTempDirectory(), "product-1");
            using (var zip = ZipFile.Open(zipPath, ZipArchiveMode.Create))
            {
                using (var writer = new StreamWriter(zip.CreateEntry("meta.xml").Open())) writer.Write("<bundle/>");
                using (var writer = new StreamWriter(zip.CreateEntry("pages/page1.txt").Open())) writer.Write("once upon a time");
            }

            // A null result means Complete reported no error.
            Assert.Null(Unpack(download));
            string bundle = StorageManager.Instance.GetBundleDirectory("product-1");
            Assert.Equal("<bundle/>", File.ReadAllText(Path.Combine(bundle, "meta.xml")));
            Assert.Equal("once upon a time", File.ReadAllText(Path.Combine(bundle, "pages", "page1.txt")));
            // The zip is deleted once unpacked.
            Assert.False(File.Exists(zipPath));

            // A non-zip file in the same place makes Complete report UNEXPECTED_ERROR, and that
            // file is deleted too.
            File.WriteAllText(zipPath, "<error>not a zip</error>");
            Assert.Equal(ServiceError.UNEXPECTED_ERROR, Unpack(download).Error);
            Assert.False(File.Exists(zipPath));
        }

        [Fact]
        public void ATheatreRecordingsVoiceIsSavedAsWavAndReadBack()
        {
            // With the save setting on, a recording is kept as a permanent save.
            SettingsManager.Instance.SetBooleanSetting("settings_settings_theatre_save", true);
            // 800 mono samples at 8000 Hz make 0.1 s of sound, a sine with amplitude 0.5.
            var voice = AudioClip.Create("voice", 800, 1, 8000, false);
            var samples = Enumerable.Range(0, 800).Select(i => (float)Math.Sin(i * 0.05) * 0.5f).ToArray();
            voice.SetData(samples, 0);

            TheatreSaveFile saved = TheatreSaveFiles.SaveFile("{\"props\":[]}", null, voice);

            TheatreSaveFile listed = Assert.Single(TheatreSaveFiles.GetTheatreSaveFiles());
            Assert.Equal(saved.SaveId, listed.SaveId);
            Assert.False(listed.Temp);
            // The audio file sits in TheatreDirectory under the path stored in the save.
            AudioClip read = WavUtility.ToAudioClip(Path.Combine(TheatreSaveFiles.TheatreDirectory, listed.AudioPath));
            Assert.Equal((800, 1, 8000), (read.samples, read.channels, read.frequency));
            var back = new float[800];
            read.GetData(back, 0);
            // Every sample read back from the WAV differs from the one written by less than 1e-4.
            Assert.True(samples.Zip(back, (a, b) => Math.Abs(a - b)).Max() < 1e-4f);

            SettingsManager.Instance.SetBooleanSetting("settings_settings_theatre_save", false);
            // With the setting off, the save is marked temp and its audio goes to
            // TheatreTempDirectory. The saved list still holds only the earlier entry.
            TheatreSaveFile temp = TheatreSaveFiles.SaveFile("{}", null, voice);
            Assert.True(temp.Temp);
            Assert.Single(TheatreSaveFiles.GetTheatreSaveFiles());
            Assert.Equal(800, WavUtility.ToAudioClip(Path.Combine(TheatreSaveFiles.TheatreTempDirectory, temp.AudioPath)).samples);
        }

        /// <summary>Runs the download's unpack step, as after the file has arrived; returns what Complete reported.</summary>
        private static ServiceException Unpack(ProductDownload download)
        {
            // Attaches to Complete, calls the private OnDownloadComplete by reflection as if the
            // file had just arrived, then detaches so later calls see no stale handler. done
            // proves that Complete was raised before the invoke returned.
            ServiceException reported = null;
            bool done = false;
            DownloadComplete onComplete = (d, e) => { reported = e; done = true; };
            download.Complete += onComplete;
            typeof(ProductDownload).GetMethod("OnDownloadComplete", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(download, null);
            download.Complete -= onComplete;
            Assert.True(done);
            return reported;
        }
    }
}
