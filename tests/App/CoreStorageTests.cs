/*
 * Checks that a user's cached licence list and favourites survive an app restart. The demo user
 * logs in, the catalog is loaded, a licence list is stored for that user and two favourites are
 * added; after the restart, the user, the licensed product, its licence and both favourites must
 * come back.
 */
using System.Collections.Generic;
using System.Linq;
using JalvaNor.Penguin.App;
using JalvaNor.Penguin.Managers;
using JalvaNor.Penguin.Services;
using JalvaNor.Penguin.Source.Managers;
using JalvaNor.Penguin.Source.Model;
using Xunit;

namespace Program.Tests.App
{
    /// <summary>The rules the jobs rest on in the app's core classes: what is stored survives a new start.</summary>
    public class CoreStorageTests : ContentServerFixture
    {
        /// <summary>A list_licenses answer as the app caches it for the logged-in user.</summary>
        private const string UserLicenceList =
            "<list-licenses-result xmlns=\"urn:jalvanor:content-server\"><license-list><license id=\"l1\"><key>licence-1</key><revision>1</revision>" +
            "<product-ref-list><product-ref ref=\"p1\"/></product-ref-list></license></license-list><product-list><product id=\"p1\">" +
            "<key>pingo-leest-nl-be</key><update-key>pingo-leest-nl</update-key><version>1.1.0</version></product></product-list><token-list/></list-licenses-result>";

        [Fact]
        public void AStoredUserLicenceListAndFavouritesComeBackAfterARestart()
        {
            // The test expects a null result here, and from the catalog load below.
            Assert.Null(LogIn(DemoEmail, DemoPassword));
            // The key is kept to compare with the user who is current after the restart.
            string userKey = UserManager.Instance.CurrentUser.Key;
            Assert.Null(Wait<ServiceException>(done => CatalogManager.Instance.LoadCatalog(done)));
            CatalogManager.Instance.UpdateCatalogItems();
            // The stored answer holds one licence, l1, which refers to product p1, whose key is
            // pingo-leest-nl-be.
            StorageManager.Instance.SaveLicensesUser(UserLicenceList);
            AppController.Instance.Favorites.AddFavorite(CatalogManager.Instance.GetCatalogItem("pingo-ijs-nl"));
            // This game item has only its game type set, and it is added second.
            AppController.Instance.Favorites.AddFavorite(new GameCatalogItem { GameType = "memory" });

            RestartApp();
            // After the restart, the catalog's initialisation is run to its end and its items are
            // updated again, as they were before the restart.
            Run(CatalogManager.Instance.Initialize());
            CatalogManager.Instance.UpdateCatalogItems();

            // The favourites must come back in the order they were added: the catalog item first,
            // then the memory game.
            Assert.Equal(userKey, UserManager.Instance.CurrentUser.Key);
            Assert.Equal("pingo-leest-nl-be", LicensesManager.Instance.GetAllProducts().Single().Key);
            Assert.Equal("licence-1", LicensesManager.Instance.GetLicenseProductCombinations().Single().License.Key);
            List<ICatalogItem> favourites = AppController.Instance.Favorites.GetFavorites();
            Assert.Equal("pingo-ijs-nl", Assert.IsType<WapitiCatalogItem>(favourites[0]).UpdateKey);
            Assert.Equal("memory", Assert.IsType<GameCatalogItem>(favourites[1]).GameType);
        }
    }
}
