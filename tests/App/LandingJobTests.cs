/*
 * Drives the landing screens the way a user would, through their own buttons, toggles and text
 * fields. Each test starts the app through the fixture and walks one path: accepting the terms,
 * logging in, registering, resetting a password, logging in through the library web page, skipping
 * login, or going offline. The assertions check on-screen texts and the shared UserManager,
 * AppDataManager and AppController singletons. Server replies arrive later, so those steps wait
 * with RunUntil on a label or notification title before asserting.
 */
using System.Linq;
using System.Net;
using JalvaNor.Penguin.UI.Views;
using JalvaNor.Penguin.Managers;
using JalvaNor.Penguin.Scenes.General.Alert;
using JalvaNor.Penguin.Scenes.General.Catalog;
using JalvaNor.Penguin.Scenes.General.Catalog.Scripts;
using JalvaNor.Penguin.Scenes.General.Landing;
using JalvaNor.Penguin.Scenes.General.LandingComponents;
using JalvaNor.Penguin.Scenes.Selmerex.Status;
using JalvaNor.Penguin.Scenes.Startup.TermsConditionsView;
using JalvaNor.Penguin.Source.Managers;
using JalvaNor.Penguin.App;
using JalvaNor.Penguin.UI.Controls;
using JalvaNor.Penguin.UI.Controls.Anchors;
using JalvaNor.Platypus.Localisation;
using UnityEngine.UI;
using UnityEngine;
using Xunit;

namespace Program.Tests.App
{
    /// <summary>The landing screens' jobs, from the start, by their own controls.</summary>
    public class LandingJobTests : AppViewFixture
    {
        /// <summary>
        /// Returns the title text from a view's notificationContainer. Callers compare it with a
        /// LanguageManager lookup rather than a literal, so the check holds for whichever string
        /// table is loaded.
        /// </summary>
        private static string NotificationTitle(object component)
        {
            return Text(Field<NotificationContainer>(component, "notificationContainer"), "notificationTitle");
        }

        /// <summary>
        /// Presses the back button of the LandingView that is currently found. The register test
        /// uses it to leave the register screen between its two passes.
        /// </summary>
        private static void Back()
        {
            Click(Field<Button>(Find<LandingView>(), "btnBack"));
        }

        [Fact]
        public void TheTermsShowOnANewInstallationAndOnceAcceptedNotAgain()
        {
            // With acceptTerms false on a fresh start, the first view must be the terms screen, or
            // IsType fails.
            TermsConditionsView terms = Assert.IsType<TermsConditionsView>(StartApp(acceptTerms: false));
            Toggle toggle = TermsShown(terms);
            // The served terms' heading and paragraphs, each shown in its tag's style.
            TMPro.TextMeshProUGUI[] shown = Field<JalvaNor.Penguin.Source.Util.DocDisplay>(terms, "docDisplay").GetComponentsInChildren<TMPro.TextMeshProUGUI>();
            // The text objects are named after the served document's tags, so this one sequence
            // checks both the order and the count: a heading, then two paragraphs.
            Assert.Equal(new[] { "h1", "p", "p" }, shown.Select(text => text.name));
            Assert.Equal("Gebruiksvoorwaarden", shown[0].text);
            Assert.StartsWith("Deze voorwaarden gelden", shown[1].text);
            Button accept = Field<UIPenguinTextButtonAnchor>(terms, "anchorBtnAccept").GetPrefabObject().Button;
            // Accept stays disabled until the checkbox is ticked, which is why Toggle must come
            // before Click.
            Assert.False(accept.IsInteractable());

            Toggle(toggle);
            Click(accept);

            Opened<LandingView>();
            // Accepting stores the app's current legal version as the accepted one. The second
            // start below compares against this stored value.
            Assert.Equal(AppController.Instance.ApplicationInfo.LegalVersion, AppDataManager.Instance.AcceptedLegalVersion);
            // A second start still passes acceptTerms false, yet opens the landing view directly
            // because the stored version now matches.
            Assert.IsType<LandingView>(StartApp(acceptTerms: false));
        }

        [Fact]
        public void LogInRefusesAnInvalidEmailOnScreenShowsTheServersRefusalsWithTheirCodeThenOpensTheCatalog()
        {
            StartApp();
            LandingEvrovoLogin login = OpenLogin();

            // A malformed address is refused on the device. The label holds the localised
            // invalid-email text right after the call, with no RunUntil needed.
            LogIn(login, "not-an-email", "x");
            Assert.Equal(LanguageManager.Instance.GetLocalisedString("landing.evrovo.login.error.invalid_email"), Text(login, "errorNotificationLabel"));

            // The refusal's text from the app's string table, with its code.
            LogIn(login, DemoEmail, "wrong-password");
            // Server refusals arrive later, so the test waits for the code to appear before
            // comparing the full label. The expected label is the message, a blank line, then
            // "(code …)".
            RunUntil(() => Text(login, "errorNotificationLabel").Contains("E53370"));
            Assert.Equal("Het e-mailadres of het wachtwoord klopt niet.\n\n(code E53370)", Text(login, "errorNotificationLabel"));
            // An unknown address gets a different refusal with its own code.
            LogIn(login, "nobody@example.com", DemoPassword);
            RunUntil(() => Text(login, "errorNotificationLabel").Contains("E12308"));
            Assert.Equal("We kennen geen account met dit e-mailadres.\n\n(code E12308)", Text(login, "errorNotificationLabel"));
            // After both refusals the session is still the default user.
            Assert.True(UserManager.Instance.CurrentUser.IsDefaultUser);

            // Correct demo credentials open the catalog and replace the default user with the
            // account named Demo.
            LogIn(login, DemoEmail, DemoPassword);
            Opened<CatalogView>();
            Assert.Equal("Demo", UserManager.Instance.CurrentUser.DisplayName);
        }

        [Fact]
        public void AnUnverifiedAccountsLoginShowsItIsNotVerifiedAndResendSendsTheMail()
        {
            StartApp();
            LandingEvrovoLogin login = OpenLogin();

            LogIn(login, "unverified@example.com", DemoPassword);
            // For an unverified account the refusal shows as a notification title, not in the
            // error label. The resend button is pressed from that state.
            RunUntil(() => NotificationTitle(login) == LanguageManager.Instance.GetLocalisedString("landing.evrovo.login.error.not_validated.title"));
            Click(login, "anchorBtnResendValidation");

            // After resending, the title changes to validation-sent, and the user is still the
            // default user because no login took place.
            RunUntil(() => NotificationTitle(login) == LanguageManager.Instance.GetLocalisedString("landing.evrovo.login.label.validation_sent.title"));
            Assert.True(UserManager.Instance.CurrentUser.IsDefaultUser);
        }

        [Fact]
        public void RegisterListsTheCountriesRegistersInTheChosenOneRefusesTheSameEmailAgainAndLogsIn()
        {
            StartApp();
            LandingEvrovoRegister register = null;
            // Local function run twice with identical data. It reuses or opens the login screen,
            // moves to registration and fills every field, so the second pass reaches the server
            // with an email that is already registered.
            void Register()
            {
                Click(OpenLoginOrCurrent(), "anchorBtnRegister");
                register = Shown<LandingEvrovoRegister>();
                PenguinDropdownField country = Field<UIPenguinDropdownFieldAnchor>(register, "anchorTxtCountry").GetPrefabObject();
                // The country list has four options. Index 1 is picked below, and the final
                // assertion shows it gives the user the locale fr_be.
                Assert.Equal(4, country.GetOptions().Count);
                Type(register, "anchorTxtFirstname", "Pim");
                Type(register, "anchorTxtLastname", "Pinguïn");
                Type(register, "anchorTxtEmail", "pim@example.com");
                country.Value = 1;
                Type(register, "anchorTxtPassword", "ijsberg1");
                Type(register, "anchorTxtPasswordConfirm", "ijsberg1");
                Click(register, "anchorBtnRegister");
            }

            Register();
            RunUntil(() => NotificationTitle(register) == LanguageManager.Instance.GetLocalisedString("landing.evrovo.register.label.registered.title"));
            // Back leaves the register screen, so the second Register call starts from the login
            // screen again.
            Back();
            Register();
            // Submitting the same email a second time is refused with the account-already-exists
            // title.
            RunUntil(() => NotificationTitle(register) == LanguageManager.Instance.GetLocalisedString("landing.evrovo.register.error.account_already_exists.title"));

            // From that refusal, the login-existing button leads back to the login screen.
            Click(register, "anchorBtnLoginExisting");
            LandingEvrovoLogin login = Shown<LandingEvrovoLogin>();
            LogIn(login, "pim@example.com", "ijsberg1");
            Opened<CatalogView>();
            Assert.Equal("fr_be", UserManager.Instance.CurrentUser.Locale.ToString());
        }

        /// <summary>
        /// Returns a login screen that is already present, or opens one, so Register works whether
        /// or not the login screen is still around.
        /// </summary>
        private static LandingEvrovoLogin OpenLoginOrCurrent()
        {
            return Find<LandingEvrovoLogin>() ?? OpenLogin();
        }

        [Fact]
        public void ForgotPasswordRefusesAnUnknownEmailAndSendsTheMailForAKnownOne()
        {
            StartApp();
            Click(Field<Button>(OpenLogin(), "btnForgotPassword"));
            LandingEvrovoForgotPassword forgot = Shown<LandingEvrovoForgotPassword>();
            Type(forgot, "anchorTxtEmail", "nobody@example.com");
            Click(forgot, "anchorBtnSend");
            // An unknown address gets the error title.
            RunUntil(() => NotificationTitle(forgot) == LanguageManager.Instance.GetLocalisedString("landing.evrovo.forgotpassword.label.error.title"));

            // Return goes back to the login screen. The form is opened again and the email typed
            // into the new instance.
            Click(forgot, "anchorBtnReturn");
            Click(Field<Button>(Shown<LandingEvrovoLogin>(), "btnForgotPassword"));
            forgot = Shown<LandingEvrovoForgotPassword>();
            Type(forgot, "anchorTxtEmail", DemoEmail);
            Click(forgot, "anchorBtnSend");
            // A known address gets the ok title.
            RunUntil(() => NotificationTitle(forgot) == LanguageManager.Instance.GetLocalisedString("landing.evrovo.forgotpassword.label.ok.title"));
        }

        /// <summary>The library's login page in the web view: what the page answers to its form, the web view follows.</summary>
        private static void LibraryPageAnswers(string password)
        {
            // Sends the library's credentials as a GET query straight to its login URL, standing
            // in for the form the page shows.
            var request = (HttpWebRequest)WebRequest.Create(ServiceManager.GetSelmerexLoginUrl() + "?username=library-reader&password=" + password);
            // Redirects are left unfollowed so the Location header, the address the page sends the
            // browser to, can be handed to the web view. Following it here would consume that
            // address.
            request.AllowAutoRedirect = false;
            using (var response = (HttpWebResponse)request.GetResponse())
            {
                Find<PenguinWebView>().LoadUrl(response.Headers["Location"]);
            }
        }

        [Fact]
        public void TheLibraryLoginShowsTheLibrarysRefusalThenLogsInALibraryUserWhoseStatusShowsItsCredits()
        {
            StartApp();
            Opened<LandingView>();
            Click(Shown<LandingMain>(), "anchorBtnMijnBib");
            // The web view needs frames to initialise, so the test waits for it before loading any
            // page.
            RunUntil(() => Find<PenguinWebView>() != null && Find<PenguinWebView>().IsInitialized);

            LibraryPageAnswers("wrong-password");
            // The library's refusal appears in a popup, and its left button closes it.
            Click(Popup(), "buttonAnchorLeft");

            // The web view is opened anew for the second attempt, which uses the right password.
            Click(Shown<LandingMain>(), "anchorBtnMijnBib");
            RunUntil(() => Find<PenguinWebView>() != null && Find<PenguinWebView>().IsInitialized);
            LibraryPageAnswers(DemoPassword);
            Opened<CatalogView>();

            // The library's status opens on the catalog: its panel shows the library account, its credits per book type and its libraries.
            SelmerexStatusView status = Opened<SelmerexStatusView>();
            SelmerexStatusPanel panel = status.GetComponentInChildren<SelmerexStatusPanel>();
            // The labels in order are name, e-mail (shown as "(-)" for this account), total
            // credits, then the two per-type counts. The total 5 equals 3 plus 2.
            Assert.Equal(new[] { "Lezer", "(-)", "5", "3", "2" },
                new[] { "nameLabel", "emailLabel", "totalCountDefaultLabel", "pictureCountDefaultLabel", "aviCountDefaultLabel" }.Select(label => Text(panel, label)));
            // Two entries for the same library carry the counts 3 and 2, matching the two per-type
            // counts above.
            Assert.Equal(new[] { "Bibliotheek Pinguïnstad: 3", "Bibliotheek Pinguïnstad: 2" },
                panel.GetComponentsInChildren<LibraryListEntry>().Select(entry => Text(entry, "nameLabel") + ": " + Text(entry, "countLabel")));
            Click(status, "btnOk");

            // The catalog's library icon shows the credits left; a tap shows them per book type, and "more info" the status again.
            CatalogView catalog = Opened<CatalogView>();
            SelmerexStatusIcon icon = Field<SelmerexStatusIcon>(catalog, "selmerexStatusIcon");
            // The catalog icon shows the total credits, 5.
            Assert.Equal("5", Text(icon, "lblCredits"));
            // The balloon does not exist until the icon is tapped.
            Assert.Null(Find<SelmerexStatusBalloon>());
            Click(icon.GetComponent<PenguinButton>());
            SelmerexStatusBalloon balloon = Find<SelmerexStatusBalloon>();
            SelmerexStatusElement credits = balloon.GetComponentInChildren<SelmerexStatusElement>();
            Assert.Equal("Bibliotheek: nog 5 van 5 boeken te lenen", Text(credits, "bibMainLabel"));
            // Only the start of each per-type label is compared; the rest is not checked.
            Assert.StartsWith("Nog 3 van 3 prentenboeken te lenen, tot ", Text(credits, "pbLabel"));
            Assert.StartsWith("Nog 2 van 2 leesboeken te lenen, tot ", Text(credits, "aviLabel"));
            Click(Field<PenguinButton>(balloon, "btnMoreInfo"));
            // "More info" reopens the status view for the same account.
            Assert.Equal("Lezer", Text(Opened<SelmerexStatusView>().GetComponentInChildren<SelmerexStatusPanel>(), "nameLabel"));
        }

        [Fact]
        public void SkipLoginOpensTheCatalogForTheDefaultUser()
        {
            StartApp();
            Opened<LandingView>();
            Click(Field<PenguinButton>(Shown<LandingMain>(), "btnSkipLogin"));

            // Skipping login fills the catalog with at least one item while the user stays the
            // default user.
            Assert.NotEmpty(Opened<CatalogView>().GetComponentsInChildren<CatalogItemControl>());
            Assert.True(UserManager.Instance.CurrentUser.IsDefaultUser);
        }

        [Fact]
        public void WithTheServerUnreachableTheAlertRetriesOrContinuesOffline()
        {
            StartApp();
            // The server is stopped after the first start, so the next start cannot reach it.
            Server.Stop();

            // Within three seconds no view opens (StartApp returns null); an alert opens instead.
            Assert.Null(StartApp(seconds: 3));
            Opened<AlertView>();
            // The right button retries. With the server still down, the alert is back after a
            // second.
            Click(Find<AlertCard>(), "anchorBtnRight");
            Wait(1);
            Opened<AlertView>();
            // The left button continues without the server.
            Click(Find<AlertCard>(), "anchorBtnLeft");

            // Offline, the landing screen offers only what needs no server.
            Opened<LandingView>();
            LandingMain main = Shown<LandingMain>();
            // The account button is disabled, yet skip login still opens the catalog and leaves
            // OfflineModus set.
            Assert.False(Field<UIPenguinTextButtonAnchor>(main, "anchorBtnMyEvrovo").GetPrefabObject().IsEnabled);
            Click(Field<PenguinButton>(main, "btnSkipLogin"));
            Opened<CatalogView>();
            Assert.True(AppController.Instance.OfflineModus);
        }

        [Fact]
        public void ContinuingOfflineAtTheStartOpensTheLandingScreenOnce()
        {
            StartApp();
            Server.Stop();

            Assert.Null(StartApp(seconds: 3));
            Opened<AlertView>();
            Click(Find<AlertCard>(), "anchorBtnLeft");

            // One pass of the init chain opens the landing screen; a second one would stack it on itself.
            Opened<LandingView>();
            // After a second's wait the view history is still empty, so no second landing view was
            // pushed on top of the first.
            Wait(1);
            Assert.Empty(ViewController.Instance.ViewHistory);
        }
    }
}
