using System.Linq;
using JalvaNor.Penguin.Scenes.General.Catalog;
using JalvaNor.Penguin.Scenes.General.Catalog.Scripts;
using JalvaNor.Penguin.Scenes.General.Search;
using JalvaNor.Penguin.Scenes.Startup.NotificationsView;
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
        public void TheCatalogShowsItsBooksWithTheirCoversItsThemesOpenTheirOwnBooksAndASearchShowsOnlyItsMatchesOrSaysThereAreNone()
        {
            StartApp();
            LogInAsDemo();
            CatalogView catalog = Opened<CatalogView>(c => c.IsInitialized);

            CatalogItemControl[] books = catalog.GetComponentsInChildren<CatalogItemControl>();
            Assert.Equal(2, books.Length);
            Assert.All(books, book => Assert.NotNull(Field<Image>(book, "coverImage").sprite));

            // The theme row: a tile per served theme in its colour; a tap shows that theme's books and its name, a second tap closes them.
            ZizoGroup themes = catalog.GetComponentInChildren<ZizoGroup>();
            CatalogItemGroup shelf = Field<CatalogItemGroup>(themes, "subGroup");
            string Tap(BaseCatalogControl<string> tile)
            {
                RunUntil(() => !themes.Animating);
                Click(Field<PenguinButton>(tile, "button"));
                RunUntil(() => !themes.Animating && !shelf.IsLoading);
                return string.Join(" ", shelf.GetComponentsInChildren<CatalogItemControl>().Select(book => Shown(book).Title));
            }
            RunUntil(() => !themes.IsLoading);
            Assert.Equal(new[] { new Color32(0x8A, 0xBD, 0x1E, 255), new Color32(0xF9, 0xB3, 0x00, 255) }, themes.Controls.Select(tile => (Color32)Field<Graphic>(tile, "background").color));
            Assert.Equal("Pingo op het ijs", Tap(themes.Controls[0]));
            Assert.Equal("Natuur", Text(themes, "zizoLabel"));
            Assert.Equal("Pingo leest zelf", Tap(themes.Controls[1]));
            Assert.Equal("Vrije tijd", Text(themes, "zizoLabel"));
            Assert.Equal("", Tap(themes.Controls[1]));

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
                shown = catalog.GetComponentsInChildren<CatalogItemControl>().Select(book => Shown(book).Title).ToArray();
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
