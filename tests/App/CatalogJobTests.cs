using System.Linq;
using JalvaNor.Penguin.Scenes.General.Catalog;
using JalvaNor.Penguin.Scenes.General.Catalog.Scripts;
using JalvaNor.Penguin.Scenes.General.Search;
using JalvaNor.Penguin.Scenes.Startup.NotificationsView;
using JalvaNor.Penguin.UI.Animation;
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
            // Text typed and cleared by the search's clear button leaves no filter.
            string[] Books() => catalog.GetComponentsInChildren<CatalogItemControl>().Select(book => Shown(book).Title).ToArray();
            string Search(string text, out string[] shown)
            {
                Click(Field<Graphic>(catalog, "searchBar").GetComponent<Button>());
                SearchView search = Opened<SearchView>();
                TMP_InputField input = Field<TMP_InputField>(search, "inputField");
                Button clear = Field<UiItemBase>(search, "btnCancelSearch").GetComponent<Button>();
                Assert.False(clear.isActiveAndEnabled);
                input.text = "pingo";
                RunUntil(() => clear.isActiveAndEnabled);
                Click(clear);
                Assert.Equal("", input.text);
                RunUntil(() => !clear.isActiveAndEnabled);
                input.text = text;
                string counted = Text(search, "counterLabel");
                Click(search, "resultsButton");
                catalog = Opened<CatalogView>();
                Assert.Equal(text, Field<PenguinInputField>(catalog, "inputSearch").Text);
                EngineHost.RunFrames(2);
                shown = Books();
                return counted;
            }

            Assert.Equal(LanguageManager.Instance.GetLocalisedString("catalog.search.results.1"), Search("ijs", out string[] matches));
            Assert.Equal(new[] { "Pingo op het ijs" }, matches);
            // The cancel shown during a search ends it: every book again, and an empty search bar.
            Click(Field<GameObject>(catalog, "searchCancel").GetComponent<Button>());
            EngineHost.RunFrames(2);
            Assert.Equal(2, Books().Length);
            Assert.True(string.IsNullOrEmpty(Field<PenguinInputField>(catalog, "inputSearch").Text));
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

            // The new book's card, the carousel's next, shows its link, the book's page in the shop, and a tap opens it.
            NotificationCard card = messages.GetComponentsInChildren<NotificationCard>(true).Single(c => c.Title.StartsWith("Nieuw"));
            Button link = Field<TMP_Text>(card, "lblInfoLink").transform.parent.GetComponent<Button>();
            Assert.False(link.isActiveAndEnabled);
            NotificationCarousel carousel = Field<NotificationCarousel>(messages, "carousel");
            Button next = Field<UiItemBase>(carousel, "arrowNext").GetComponent<Button>();
            RunUntil(() => next.isActiveAndEnabled && !Field<bool>(carousel, "animating")); // a turn asked while it turns is dropped
            Click(next);
            RunUntil(() => link.isActiveAndEnabled);
            Click(link);
            Assert.Equal(new[] { "https://shop.example/nl_be/pingo-leest-nl-be" }, Application.OpenedUrls);
        }
    }
}
