/*
 * Logs in as a subscriber and goes through the subscription activation popup that the catalog
 * opens for it. The activate button stays disabled until the subscription's radio button is
 * chosen. The server refuses the activation, and the popup shows the error with its code. The same
 * bottom button then closes the popup back to the catalog.
 */
using JalvaNor.Penguin.Scenes.General.Catalog;
using JalvaNor.Penguin.Scenes.General.Popup;
using JalvaNor.Penguin.UI.Controls;
using JalvaNor.Penguin.UI.Controls.Anchors;
using UnityEngine;
using Xunit;

namespace Program.Tests.App
{
    /// <summary>The subscription popup's jobs, from the start, by the views' own controls.</summary>
    public class SubscriptionJobTests : AppViewFixture
    {
        [Fact]
        public void ASubscriberIsOfferedItsSubscriptionWhoseActivationIsRefusedWithItsCode()
        {
            StartApp();
            LogIn("abonnee@example.com", "penguin123");

            // The catalog offers the subscription bought in the shop; nothing is chosen yet.
            SubscriptionActivationPopupView popup = Opened<SubscriptionActivationPopupView>();
            PenguinTextButton activate = Field<UIPenguinTextButtonAnchor>(popup, "btnAnchorBottom").GetPrefabObject();
            Assert.False(activate.IsEnabled);
            SubscriptionRadioButton choice = Field<RectTransform>(popup, "pictureContainer").GetComponentInChildren<SubscriptionRadioButton>();
            Assert.Equal("Prentenboeken, 1 jaar", choice.Text);

            Toggle(Field<UIPenguinRadioButtonAnchor>(choice, "radioButtonAnchor").GetPrefabObject());
            Click(popup, "btnAnchorBottom");
            // The result is in when its panel shows and the button is enabled again.
            RunUntil(() => Field<RectTransform>(popup, "resultRect").gameObject.activeSelf && activate.IsEnabled);
            Assert.Equal("Activeren mislukt | Het abonnement op prentenboeken kon niet worden geactiveerd (code E68249).",
                Text(popup, "lblResultTitle") + " | " + Text(popup, "lblResultText"));

            // The bottom button now closes the result and returns to the catalog.
            Click(popup, "btnAnchorBottom");
            Opened<CatalogView>();
        }
    }
}
