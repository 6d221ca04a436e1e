using System.Linq;
using JalvaNor.Penguin.Managers;
using JalvaNor.Penguin.Scenes.General.BackFlip;
using JalvaNor.Penguin.Scenes.General.Catalog;
using JalvaNor.Penguin.Scenes.General.Landing;
using JalvaNor.Penguin.Scenes.General.LandingComponents;
using JalvaNor.Penguin.Scenes.General.Popup;
using JalvaNor.Penguin.Scenes.General.Scan;
using JalvaNor.Penguin.Scenes.Selmerex.SelmerexCatalogLogin;
using JalvaNor.Penguin.UI.Controls;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Program.Tests.App
{
    /// <summary>The product page's jobs, from the start, by the views' own controls.</summary>
    public class ProductPageJobTests : AppViewFixture
    {
        private static string Message(PopupView popup)
        {
            return Text(popup, "titleLabel") + " | " + Text(popup, "descriptionLabel");
        }

        [Fact]
        public void AsTheDefaultUserTheProductPageBuysInTheShopAndBorrowOpensTheLibraryLogin()
        {
            StartApp();
            Opened<LandingView>();
            Click(Field<PenguinButton>(Shown<LandingMain>(), "btnSkipLogin"));
            // Once the catalogue has loaded, as a user sees it (a tap before that is undone by its show completing).
            CatalogItemControl item = Opened<CatalogView>(c => c.IsInitialized).GetComponentsInChildren<CatalogItemControl>().First();
            Click(Field<Button>(item, "coverButton"));

            BackFlipView page = Opened<BackFlipView>();
            Assert.Equal(Shown(item).Title, Text(page, "lblTitle"));
            // This platform has no in-app purchases: the book is bought on its page in the web shop.
            Click(page, "btnBuyAnchor");
            Assert.EndsWith("/" + Shown(item).ProductKey, Assert.Single(Application.OpenedUrls));

            Click(page, "btnBorrowAnchor");
            Opened<SelmerexCatalogLoginView>();
            RunUntil(() => Find<PenguinWebView>() != null && Field<string>(Find<PenguinWebView>(), "lastUrl") == ServiceManager.GetSelmerexLoginUrl());
        }

        [Fact]
        public void AScannedCodeUnknownSaysSoAndAKnownOneOpensItsBookWhoseBorrowIsRefused()
        {
            StartApp();
            Opened<LandingView>();
            Click(Field<PenguinButton>(Shown<LandingMain>(), "btnScan"));
            Opened<ScanView>(v => v.IsInitialized);
            var camera = Find<easyar.CameraDeviceFrameSource>();

            Assert.True(camera.HandInFrame(RenderQr("https://qr.storybook.example/NOPE-0000", Screen.width, Screen.height), Screen.width, Screen.height));
            PopupView unknown = Popup();
            Assert.Equal("Er ging iets mis | Deze QR-code kennen we niet.", Message(unknown));

            // The book's code comes into view while the popup is up; it is read once the popup is closed.
            Assert.True(camera.HandInFrame(RenderQr("https://qr.storybook.example/PINGO-IJS-0001", Screen.width, Screen.height), Screen.width, Screen.height));
            Click(unknown, "buttonAnchorLeft");
            BackFlipView page = Opened<BackFlipView>(v => v.IsInitialized);
            Assert.Equal("Pingo op het ijs", Text(page, "lblTitle"));

            // A library's code, the default user: a free borrow is offered; the server refuses its activation.
            Click(page, "btnBorrowScanAnchor");
            PopupView offer = Popup();
            Assert.Equal("Boek lenen | Wil je dit boek lenen? Je kan nog 2 keer gratis lenen.", Message(offer));
            Click(offer, "buttonAnchorThird"); // "Lenen en downloaden"
            Assert.Equal("Er ging iets mis | Deze QR-code kennen we niet.\n\n(code E24308)", Message(Popup(offer)));
        }
    }
}
