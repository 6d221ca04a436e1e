/*
 * Drives the settings screens of the running app through their own controls, after logging in as
 * the demo user: status, messages, support, the setting toggles, accounts, parental lock, content
 * and the QR tool. OpenSettings goes from the catalog's menu button to the main panel, and
 * OpenCategory taps one category button there and returns the panel it shows. Private fields and
 * label texts are read with the fixture's Field and Text helpers. Expected texts come either from
 * the language manager or from the server's data for the demo user. The content test sets the
 * static FileBrowser.TestAnswer to answer the file dialogs and resets it in a finally block,
 * because that state outlives the test.
 */
using System.IO;
using System.Linq;
using Crosstales.FB;
using JalvaNor.Penguin.Managers;
using JalvaNor.Penguin.Scenes.General.BackFlip;
using JalvaNor.Penguin.Scenes.General.Catalog;
using JalvaNor.Penguin.Scenes.General.Loading;
using JalvaNor.Penguin.Scenes.General.Parental;
using JalvaNor.Penguin.Scenes.General.Popup;
using JalvaNor.Penguin.Scenes.General.Scan;
using JalvaNor.Penguin.Scenes.General.Settings;
using JalvaNor.Penguin.Scenes.General.SettingsComponents;
using JalvaNor.Penguin.Scenes.Startup.NotificationsView;
using JalvaNor.Penguin.Source.Managers;
using JalvaNor.Penguin.Source.Model;
using JalvaNor.Penguin.UI.Animation;
using JalvaNor.Penguin.UI.Controls;
using JalvaNor.Penguin.UI.Controls.Anchors;
using JalvaNor.Platypus.Localisation;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Program.Tests.App
{
    /// <summary>The settings' jobs, from the start, logged in as the demo user, by the views' own controls.</summary>
    public class SettingsJobTests : AppViewFixture
    {
        /// <summary>
        /// Expected labels are looked up through the language manager, so the assertions follow the
        /// active locale instead of fixed strings.
        /// </summary>
        private static string Localised(string key) => LanguageManager.Instance.GetLocalisedString(key);

        /// <summary>The catalog's menu button; the settings' main panel.</summary>
        private static SettingsComponentsMain OpenSettings()
        {
            CatalogView catalog = Opened<CatalogView>();
            // The menu is tapped only after the loading view is gone, when the catalog's shelves
            // have loaded.
            RunUntil(() => Find<LoadingView>() == null); // the catalog's shelves are loaded
            // The menubar is a prefab instance under an anchor field, so GetPrefabObject is used
            // to get the control itself.
            PenguinMenubar menubar = Field<UIPenguinMenubarAnchor>(catalog, "menubarAnchor").GetPrefabObject<PenguinMenubar>();
            Click(Field<PenguinButton>(menubar, "btnMenu"));
            Opened<SettingsView>();
            return Find<SettingsComponentsMain>();
        }

        /// <summary>A tap on the main panel's button of the category; the panel it shows.</summary>
        private static T OpenCategory<T>(SettingsComponentsMain main, SettingsCategory category) where T : SettingsComponentsBase
        {
            // Find returns null when the category's panel is not shown, for example while the
            // parental lock blocks it; the parental lock test relies on that.
            Click(main.GetButtonByCategory(category).GetComponent<Button>());
            return Find<T>();
        }

        [Fact]
        public void TheStatusShowsTheServerOnlineAndRefreshesByItsButton()
        {
            StartApp();
            LogInAsDemo();
            OpenSettings();
            SettingsComponentsStatus status = Find<SettingsComponentsStatus>();
            string online = Localised("settings.status.services.status.wapiti_online");
            // The services check runs asynchronously, so the test waits until the label reads
            // online instead of asserting it right away.
            RunUntil(() => Text(status, "lblServicesStatus") == online);
            Assert.Equal(Localised("settings.status.title"), Text(status, "headerTitle"));
            Assert.Equal(Localised("settings.status.internet.status.connected"), Text(status, "lblInternetStatus"));

            Click(Field<PenguinButton>(status, "btnRefresh"));
            // Right after the refresh tap, the label switches to the please-wait text before the
            // new check answers.
            Assert.Equal(Localised("settings.status.please_wait"), Text(status, "lblServicesStatus"));
            RunUntil(() => Text(status, "lblServicesStatus") == online);
        }

        [Fact]
        public void AMessageOpensAndIsMarkedReadHereAndOnTheServer()
        {
            StartApp();
            LogInAsDemo();
            SettingsComponentsMessages messages = OpenCategory<SettingsComponentsMessages>(OpenSettings(), SettingsCategory.Messages);
            SettingsMessageButtonView[] listed = null;
            // The list is fetched again on each poll until the demo user's two messages are shown;
            // all of them must start unread.
            RunUntil(() => (listed = messages.GetComponentsInChildren<SettingsMessageButtonView>()).Length == 2);
            Assert.All(listed, message => Assert.True(Field<UiItem>(message, "unread").Visible));

            Click(listed[0].GetComponent<Button>());
            SettingsMessageDetailedView detail = Field<SettingsMessageDetailedView>(messages, "detailedView");
            Assert.True(detail.GetComponent<UiItem>().Visible);
            Assert.Equal("Welkom, Demo!", Text(detail, "lblTitle"));
            Assert.Equal("Je account is klaar. Veel leesplezier!", Text(detail, "lblText"));
            // The welcome message has no link, so its more-info button stays hidden.
            Assert.False(Field<Button>(detail, "moreInfo").isActiveAndEnabled); // the welcome links nowhere
            RunUntil(() => !Field<UiItem>(listed[0], "unread").Visible);
            // Opening one of the two unread messages leaves one unread.
            Assert.Equal(1, NotificationManager.Instance.UnreadNotificationCount);

            // Back to the list, refreshed from the server: the opened message is read there too.
            Click(Field<PenguinButton>(messages, "btnBack"));
            Assert.False(detail.GetComponent<UiItem>().Visible);
            Click(Field<PenguinButton>(messages, "btnRefresh"));
            // Destroyed Unity objects compare equal to null, so waiting for the old first row to
            // become null ensures that the two rows read next are the refreshed ones and not the
            // old rows.
            RunUntil(() => listed[0] == null && (listed = messages.GetComponentsInChildren<SettingsMessageButtonView>()).Length == 2);
            // After the refresh, the server's list has the opened first message read and the
            // second still unread.
            Assert.Equal(new[] { false, true }, listed.Select(message => Field<UiItem>(message, "unread").Visible));
            Assert.Equal(1, NotificationManager.Instance.UnreadNotificationCount);

            // The new book's message links to the book's page in the shop: "more info" opens it.
            Click(listed[1].GetComponent<Button>());
            Click(Field<Button>(detail, "moreInfo"));
            // Application.OpenedUrls records each URL the app opened, and exactly one is expected.
            Assert.Equal(new[] { "https://shop.example/nl_be/pingo-leest-nl-be" }, Application.OpenedUrls);
        }

        [Fact]
        public void SupportRefusesAnEmptyMessageAndSendsAValidOne()
        {
            StartApp();
            LogInAsDemo();
            SettingsComponentsSupport support = OpenCategory<SettingsComponentsSupport>(OpenSettings(), SettingsCategory.Support);
            Button send = Field<UIPenguinTextButtonAnchor>(support, "btnSendAnchor").GetPrefabObject().Button;
            TMP_InputField message = Field<TMP_InputField>(support, "inputMessage");
            Assert.Equal(DemoEmail, Field<TMP_InputField>(support, "inputEmail").text);
            // With the message field empty, the send button cannot be used.
            Assert.False(send.IsInteractable());

            message.text = "Het boek opent niet.";
            Click(send);

            PopupView popup = Popup();
            Assert.Equal(Localised("settings.support.popup.description"), Text(popup, "descriptionLabel"));
            Click(popup, "buttonAnchorLeft");
            // Closing the confirmation popup clears the message field.
            Assert.Equal("", message.text);
        }

        [Fact]
        public void TheSettingsTogglesAreSavedAndBackAfterANewStart()
        {
            StartApp();
            LogInAsDemo();
            PenguinToggle[] toggles = SettingToggles(OpenCategory<SettingsComponentsSettings>(OpenSettings(), SettingsCategory.Settings));
            bool[] before = toggles.Select(t => t.isOn).ToArray();
            foreach (PenguinToggle toggle in toggles) Toggle(toggle);
            // Each toggle must now show the opposite of its value before the taps.
            Assert.Equal(before.Select(on => !on), toggles.Select(t => t.isOn));

            // A new start shows the demo user's unread messages first; past their last card, the catalog.
            Assert.IsType<NotificationsView>(StartApp());
            RunUntil(() => Find<LastCard>() != null);
            EngineHost.RunFrames(2);
            Click(Find<LastCard>(), "anchorBtnPrimary");
            toggles = SettingToggles(OpenCategory<SettingsComponentsSettings>(OpenSettings(), SettingsCategory.Settings));
            // The panel built after the new start shows the flipped values, which shows they were
            // saved.
            Assert.Equal(before.Select(on => !on), toggles.Select(t => t.isOn));
        }

        /// <summary>The toggles of the settings panel's shown blocks, but the parental lock's, which only shows the lock.</summary>
        private static PenguinToggle[] SettingToggles(SettingsComponentsSettings settings)
        {
            SettingsBlockView parentalLock = Field<SettingsBlockView>(settings, "parentalLockBlock");
            // GetComponentsInChildren returns the blocks in hierarchy order, so the toggles can be
            // compared index by index across the two starts.
            return settings.GetComponentsInChildren<SettingsBlockView>().Where(block => block != parentalLock)
                .Select(block => block.ToggleAnchor.GetPrefabObject<PenguinToggle>()).ToArray();
        }

        [Fact]
        public void AccountsShowTheLoggedInNameAndEmail()
        {
            StartApp();
            LogInAsDemo();
            SettingsComponentsAccounts accounts = OpenCategory<SettingsComponentsAccounts>(OpenSettings(), SettingsCategory.Accounts);

            Assert.Equal("Demo Pinguïn", Text(accounts, "evrovoName"));
            Assert.Equal(DemoEmail, Text(accounts, "evrovoEmail"));
            // The demo user has no linked library account, so that section is hidden.
            Assert.False(Field<RectTransform>(accounts, "selmerexLinkedAccount").gameObject.activeSelf);
        }

        private static void EnterCode(string code, string button)
        {
            // The code is typed straight into the input field, and then the named button (set or
            // unlock) is tapped.
            ParentalLockView parental = Opened<ParentalLockView>();
            Field<TMP_InputField>(parental, "codeInput").text = code;
            Click(parental, button);
        }

        [Fact]
        public void TheParentalLockSetsACodeAndLetsALockedCategoryThroughOnTheRightCodeOnly()
        {
            StartApp();
            LogInAsDemo();
            SettingsComponentsMain main = OpenSettings();
            Click(Field<Button>(OpenCategory<SettingsComponentsSettings>(main, SettingsCategory.Settings), "parentalLockButton"));
            EnterCode("1357", "btnSetAnchor");
            Opened<SettingsView>();
            // Setting the code returns to the settings view with the lock on.
            Assert.True(ParentalLock.IsLocked);

            // The Status category is opened first so that the next tap on Settings has to pass the
            // lock again.
            OpenCategory<SettingsComponentsStatus>(main, SettingsCategory.Status);
            Click(main.GetButtonByCategory(SettingsCategory.Settings).GetComponent<Button>());
            // A wrong code keeps the lock view open, clears the code and its digits, and shows no
            // settings panel.
            EnterCode("2468", "btnUnlockAnchor");
            ParentalLockView parental = Opened<ParentalLockView>();
            Assert.Equal("", Field<TMP_InputField>(parental, "codeInput").text);
            Assert.Equal("", Text(parental, "fourthDigit"));
            Assert.Null(Find<SettingsComponentsSettings>());

            EnterCode("1357", "btnUnlockAnchor");
            Opened<SettingsView>();
            Assert.NotNull(Find<SettingsComponentsSettings>());
            // The right code only lets this visit through; the lock itself stays set.
            Assert.True(ParentalLock.IsLocked);
        }

        [Fact]
        public void TheContentPanelsListTheBooksOnTheDeviceAndInTheCloudAndExportDeleteAndImportADownloadedOne()
        {
            StartApp();
            CatalogView catalog = LogInAsDemo();
            // A book with the try's own activation (the content server refuses every licence), downloaded from its page.
            CatalogItemControl tile = null;
            // Shown(c) can be null for a tile that is not bound to an item yet, hence the
            // null-conditional; only a visible tile of this product counts.
            RunUntil(() => (tile = catalog.GetComponentsInChildren<CatalogItemControl>().FirstOrDefault(c => Shown(c)?.ProductKey == "pingo-ijs-nl-be" && c.UiItem.Visible)) != null);
            WapitiCatalogItem book = Shown(tile);
            SetTheTrysActivation(book);
            Click(Field<Button>(tile, "coverButton"));
            Click(Opened<BackFlipView>(), "btnDownloadAnchor");
            // The book's Bundle is set once the download has been unpacked.
            RunUntil(() => book.Bundle != null, 30);
            // The bundle's folder is kept for the checks after it is deleted, and the zip path is
            // where the export is expected in the answered folder.
            string bundle = book.Bundle.Location, zip = Path.Combine(DataFolder, "pingo-ijs-nl-be.zip");
            Click(Field<Button>(Opened<BackFlipView>(), "btnClose"));

            // The Content category shows the device panel first: the book with its size on the disk.
            SettingsComponentsContent content = OpenCategory<SettingsComponentsContent>(OpenSettings(), SettingsCategory.Content);
            DeviceContentManagement device = content.GetComponentInChildren<DeviceContentManagement>();
            SettingsContentItemView row = Assert.Single(Listed(device));
            // The size is formatted from the bundle folder's size on disk, and this text is reused
            // to check that the import brings back the same book.
            string onDisk = "Pingo op het ijs | Demo | " + FileSize.Format(StorageManager.GetDirectorySize(bundle));
            Assert.Equal(onDisk, Shown(row));
            try
            {
                // Selected, it is exported into the folder that the file dialog answers, then deleted from the device.
                if (!row.Toggle.isOn) Toggle(row.Toggle);
                FileBrowser.TestAnswer = new[] { DataFolder };
                Click(Field<Button>(device, "exportSelectionButton"));
                // The export is done once the zip exists and its popup has closed.
                RunUntil(() => File.Exists(zip) && Find<PopupView>() == null);
                Click(Field<Button>(device, "deleteSelectionButton"));
                // The right button of the popup confirms the delete.
                Click(Popup(), "buttonAnchorRight");
                RunUntil(() => Listed(device).Length == 0);
                Assert.False(Directory.Exists(bundle));

                // The cloud tab lists it now, activated and not on the device, with the size of its download.
                Toggle(content.transform.Find("cloudTab").GetComponent<Toggle>());
                // The cloud row's size comes from the product's file_size meta value, not from a
                // folder on disk.
                Assert.Equal("Pingo op het ijs | Demo | " + FileSize.Format(long.Parse(book.Product.GetMetaProperty("file_size"))),
                    Shown(Assert.Single(Listed(content.GetComponentInChildren<CloudContentManagement>()))));

                // Back on the device tab, a cancelled import dialog changes nothing, and the exported zip brings the book back.
                Toggle(Field<Toggle>(content, "defaultPanel"));
                // A null answer makes the file dialog act as cancelled.
                FileBrowser.TestAnswer = null;
                Click(Field<Button>(device, "importButton"));
                Assert.Null(Find<PopupView>());
                Assert.Empty(Listed(device));
                FileBrowser.TestAnswer = new[] { zip };
                Click(Field<Button>(device, "importButton"));
                // The import is done once one row is listed again and its popup has closed.
                RunUntil(() => Listed(device).Length == 1 && Find<PopupView>() == null);
                Assert.Equal(onDisk, Shown(Listed(device)[0]));
            }
            finally
            {
                // The dialog answer is reset even when an assertion fails, so no other test gets
                // it.
                FileBrowser.TestAnswer = null;
            }
        }

        private static SettingsContentItemView[] Listed(ContentManagement panel) => panel.GetComponentsInChildren<SettingsContentItemView>();

        private static string Shown(SettingsContentItemView row) => Text(row, "titleLabel") + " | " + Text(row, "descLabel") + " | " + Text(row, "sizeLabel");

        [Fact]
        public void TheQrToolReadsTheQrCodeInTheCameraFrame()
        {
            StartApp();
            LogInAsDemo();
            Click(OpenCategory<SettingsComponentsQRTool>(OpenSettings(), SettingsCategory.QrTool), "btnStartAnchor");
            QRToolView qrTool = Opened<QRToolView>();
            // The camera source is found inside the tool controller's AR session.
            easyar.CameraDeviceFrameSource camera = Field<easyar.ARSession>(Field<QRToolController>(qrTool, "controller"), "arSession")
                .GetComponentInChildren<easyar.CameraDeviceFrameSource>();
            Assert.Equal(Localised("qrtool.status.scanning"), Text(qrTool, "txtStatus"));

            // A QR image of the screen's size is rendered and handed to the camera as one frame;
            // HandInFrame reports whether the frame was taken.
            Color32[] frame = RenderQr("https://qr.storybook.example/AB12", Screen.width, Screen.height);
            Assert.True(camera.HandInFrame(frame, Screen.width, Screen.height));
            // A code that was read shows the small check icon.
            RunUntil(() => Field<RectTransform>(qrTool, "iconQrCheckSmall").gameObject.activeSelf);

            Click(Field<Button>(qrTool, "btnBack"));
            Opened<SettingsView>();
        }
    }
}
