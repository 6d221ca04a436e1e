using System.Linq;
using JalvaNor.Penguin.Scenes.General.Catalog;
using JalvaNor.Penguin.Scenes.General.Search;
using JalvaNor.Penguin.Scenes.Startup.NotificationsView;
using JalvaNor.Penguin.Source.Model;
using JalvaNor.Penguin.UI.Controls;
using JalvaNor.Platypus.Localisation;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Program.Tests.App
{
    /// <summary>The catalog's jobs, from the start, by the views' own controls.</summary>
    public class CatalogJobTests : AppViewFixture
    {
        [Fact]
        public void TheCatalogShowsItsBooksWithTheirCoversAndASearchShowsOnlyItsMatchesOrSaysThereAreNone()
        {
            StartApp();
            LogInAsDemo();
            CatalogView catalog = Find<CatalogView>();

            CatalogItemControl[] books = catalog.GetComponentsInChildren<CatalogItemControl>();
            Assert.Equal(2, books.Length);
            Assert.All(books, book => Assert.NotNull(Field<Image>(book, "coverImage").sprite));

            // The books that the catalog's shelves show once the search's results are asked for; the search view's counter.
            string Search(string text, out string[] shown)
            {
                catalog.StartSearch(); // what the search bar's tap calls
                SearchView search = Opened<SearchView>();
                Field<TMP_InputField>(search, "inputField").text = text;
                string counted = Text(search, "counterLabel");
                Click(search, "resultsButton");
                catalog = Opened<CatalogView>();
                Assert.Equal(text, Field<PenguinInputField>(catalog, "inputSearch").Text);
                EngineHost.RunFrames(2);
                shown = catalog.GetComponentsInChildren<CatalogItemControl>().Select(book => ((WapitiCatalogItem)Field<ICatalogItem>(book, "currentCatalogItem")).Title).ToArray();
                return counted;
            }

            Assert.Equal(LanguageManager.Instance.GetLocalisedString("catalog.search.results.1"), Search("ijs", out string[] matches));
            Assert.Equal(new[] { "Pingo op het ijs" }, matches);
            Assert.Equal(LanguageManager.Instance.GetLocalisedString("catalog.search.results.0"), Search("olifant", out matches));
            Assert.Empty(matches);
        }

        [Fact]
        public void ALoggedInUsersNextStartShowsTheUnreadMessages()
        {
            StartApp();
            LogInAsDemo();

            StartApp();

            NotificationsView messages = Opened<NotificationsView>();
            RunUntil(() => messages.GetComponentsInChildren<NotificationCard>(true).Length > 0);
            Assert.Contains("Welkom, Demo!", messages.GetComponentsInChildren<NotificationCard>(true).Select(card => card.Title));
            Assert.Equal(2, messages.GetComponentsInChildren<NotificationCard>(true).Length);
        }
    }
}
