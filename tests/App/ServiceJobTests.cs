/*
 * Tests the app's service calls: the startup app-info and login steps, logging in and out, product
 * download and unpacking, and licence activation. Each test drives the app's own steps, managers
 * and controllers against the content server that ContentServerFixture runs, then asserts on the
 * state the app's singletons are left in. Callback-based calls are turned into one returned value
 * by Wait: the test hands the call a done delegate and gets back whatever it passes. Tests that
 * need a real user log in with the demo credentials first.
 */
using System;
using System.IO;
using JalvaNor.Penguin.App;
using JalvaNor.Penguin.Managers;
using JalvaNor.Penguin.Model.Bundle;
using JalvaNor.Penguin.Services;
using JalvaNor.Penguin.Source.App.InitSteps;
using JalvaNor.Penguin.Source.Controllers;
using JalvaNor.Penguin.Source.Download;
using JalvaNor.Penguin.Source.Managers;
using Xunit;

namespace Program.Tests.App
{
    /// <summary>The app's service jobs, each through the app's own classes, against the content-server stand-in.</summary>
    public class ServiceJobTests : ContentServerFixture
    {
        [Fact]
        public void AppInfoAtStartSettlesOnTheServerAndKeepsItsTime()
        {
            // RunStep gives back the step's ServiceException, so a null result means the step
            // finished without an error.
            ServiceException error = RunStep(new AppInfoStep());

            Assert.Null(error);
            // The host carries the fixture server's own port, which shows that the app took its
            // host from the server's answer.
            Assert.Equal("127.0.0.1:" + Server.Port, ServiceManager.Host);
            Assert.Equal("http", ServiceManager.Protocol);
            Assert.False(AppController.Instance.OfflineModus);
            Assert.Equal(Server.BaseUrl + "files/libraries.txt", AppController.Instance.ApplicationInfo.LibraryListUrl);
            // The stored server time must lie within one minute either side of the current UTC
            // time; it is converted to UTC first so the local time zone does not shift it.
            Assert.InRange((DateTime.UtcNow - AppDataManager.Instance.LastServerTime.ToUniversalTime()).TotalMinutes, -1, 1);
        }

        [Fact]
        public void LogInStoresTheUserAndLogOutForgetsIt()
        {
            // LogIn returns null on success, like RunStep.
            Assert.Null(LogIn(DemoEmail, DemoPassword));

            Assert.False(UserManager.Instance.CurrentUser.IsDefaultUser);
            Assert.True(UserManager.Instance.CurrentUser.Authenticated);
            Assert.Equal("nl_be", UserManager.Instance.CurrentUser.Locale.ToString());
            // A successful login persists the user's data, and Logout must remove it again, which
            // the second LoadUserData check confirms.
            Assert.NotNull(StorageManager.Instance.LoadUserData());

            UserManager.Instance.Logout();

            Assert.True(UserManager.Instance.CurrentUser.IsDefaultUser);
            Assert.Null(StorageManager.Instance.LoadUserData());
        }

        [Fact]
        public void AStoredUserIsLoggedInAgainAtTheNextStartWithItsToken()
        {
            Assert.Null(LogIn(DemoEmail, DemoPassword));
            // The key is kept so that the user restored after the restart can be compared with the
            // one that logged in.
            string key = UserManager.Instance.CurrentUser.Key;

            // No credentials are passed after the restart: LoginStep has to log in again from the
            // stored user and its token alone.
            RestartApp();
            ServiceException error = RunStep(new LoginStep());

            Assert.Null(error);
            Assert.Equal(key, UserManager.Instance.CurrentUser.Key);
        }

        [Fact]
        public void ADownloadedProductsBundlesAreUnpackedAndLoadAsABook()
        {
            Assert.Null(LogIn(DemoEmail, DemoPassword));
            // The download uses the localised product key "pingo-ijs-nl-be", while the unpacked
            // bundle is looked up later as "pingo-ijs-nl".
            var download = new ProductDownload(UserManager.Instance.CurrentUser.Key, "pingo-ijs-nl-be", null);

            ServiceException error = Wait<ServiceException>(done =>
            {
                // The handler is attached before DownloadFileAsync starts, and it passes the
                // event's error, which is null on success, straight to Wait.
                download.Complete += (sender, e) => done(e);
                download.DownloadFileAsync();
            });

            Assert.Null(error);
            Assert.True(File.Exists(Path.Combine(download.BundlePath, "metadata")));
            // The new bundle can be found only after ReloadLocalBundles has scanned the local
            // bundles again.
            Wait<bool>(done => CatalogManager.Instance.ReloadLocalBundles(() => done(true)));
            Bundle book = CatalogManager.Instance.GetBundle("pingo-ijs-nl");
            Assert.Equal("Pingo op het ijs", book.Meta.Title);
        }

        [Fact]
        public void DownloadingAnUnknownProductReportsTheServersRefusal()
        {
            // No login happens first, so the current user's key is the default user's.
            var download = new ProductDownload(UserManager.Instance.CurrentUser.Key, "no-such-product", null);

            ServiceException error = Wait<ServiceException>(done =>
            {
                download.Complete += (sender, e) => done(e);
                download.DownloadFileAsync();
            });

            Assert.Equal(ServiceError.UNEXPECTED_ERROR, error.Error);
            // A refused download leaves no bundle folder behind.
            Assert.False(Directory.Exists(download.BundlePath));
        }

        [Fact]
        public void ActivatingALicenceIsRefusedAndTheRefusalReachesTheCaller()
        {
            Assert.Null(LogIn(DemoEmail, DemoPassword));

            ServiceException error = Wait<ServiceException>(done =>
                WapitiController.ActivateLicense("licence-1", UserManager.Instance.CurrentUser.Key, "serial", "ABC-123", e => done(e)));

            Assert.Equal(ServiceError.TOKEN_CONSTRAINT_VIOLATED, error.Error);
            // The refused activation is not stored locally.
            Assert.Empty(ActivationsManager.Instance.GetAllActivations());
        }
    }
}
