using System.Linq;
using JalvaNor.Penguin.Scenes.General.Catalog;
using JalvaNor.Penguin.Scenes.General.Search;
using JalvaNor.Penguin.Scenes.Startup.NotificationsView;
using JalvaNor.Platypus.Localisation;
using TMPro;
using UnityEngine.UI;
using Xunit;

namespace Program.Tests.App
{
    /// <summary>The catalog's jobs, from the start, by the views' own controls.</summary>
    public class CatalogJobTests : AppViewFixture
    {
        [Fact]
        public void TheCatalogShowsItsBooksWithTheirCoversAndASearchCountsItsMatchesOrNone()
        {
            StartApp();
            LogInAsDemo();
            CatalogView catalog = Find<CatalogView>();

            CatalogItemControl[] books = catalog.GetComponentsInChildren<CatalogItemControl>();
            Assert.Equal(2, books.Length);
            Assert.All(books, book => Assert.NotNull(Field<Image>(book, "coverImage").sprite));

            string Search(string text)
            {
                catalog.StartSearch(); // what the search bar's tap calls
                SearchView search = Opened<SearchView>();
                Field<TMP_InputField>(search, "inputField").text = text;
                string counted = Text(search, "counterLabel");
                Click(search, "resultsButton");
                Opened<CatalogView>();
                return counted;
            }

            Assert.Equal(string.Format(LanguageManager.Instance.GetLocalisedString("catalog.search.results.+"), 2), Search("pinguïn"));
            Assert.Equal(LanguageManager.Instance.GetLocalisedString("catalog.search.results.0"), Search("olifant"));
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
