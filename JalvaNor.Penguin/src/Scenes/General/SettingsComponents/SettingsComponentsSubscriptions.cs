/*
 * Settings panel that lists up to two subscription rows, picture first and then avi, and rebuilds
 * them whenever a subscription is activated. For each type it shows the currently valid activation
 * if there is one. Otherwise it shows an "available" row, but only when licenses exist that could
 * still be activated. The manage button opens a confirmation popup, and its OK action opens an
 * external account page in the browser.
 */
using JalvaNor.Penguin.App;
using JalvaNor.Penguin.Managers;
using JalvaNor.Penguin.Model.Wapiti;
using JalvaNor.Penguin.Scenes.General.Popup;
using JalvaNor.Penguin.Source.Controllers;
using JalvaNor.Penguin.Source.Managers;
using JalvaNor.Penguin.UI.Animation;
using JalvaNor.Penguin.UI.Controls;
using JalvaNor.Penguin.UI.Controls.Anchors;
using JalvaNor.Penguin.UI.Views;
using JalvaNor.Penguin.Util;
using JalvaNor.Platypus.Localisation;
using JalvaNor.Platypus.Util;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using VoxelBusters.EssentialKit;

namespace JalvaNor.Penguin.Scenes.General.SettingsComponents
{
	public class SettingsComponentsSubscriptions : SettingsComponentsBase
	{
		
		// -------------------------------------------
		// Editor Vars
		// -------------------------------------------

		[SerializeField] private UIPenguinTextButtonAnchor anchorBtnManage;
		[SerializeField] private RectTransform elementContainer;
		[SerializeField] private SettingsSubscriptionsElement prefabElement;

		// -------------------------------------------
		// Monobehaviors
		// -------------------------------------------

		protected override void Awake()
		{
			base.Awake();
			
			// Subscribed in Awake and removed in OnDestroy; the pair must stay matched, or a
			// destroyed panel would still receive Refresh calls through the static event.
			EventController.OnSubscriptionActivated += OnSubscriptionActivated;

			// Cancel passes a null action, so only OK does anything beyond closing the popup.
			anchorBtnManage.GetPrefabObject().SetOnClick(() =>
			{
				PopupView.Show(
					LanguageManager.Instance.GetLocalisedString("settings.subscriptions.popup.manage.title"),
					LanguageManager.Instance.GetLocalisedString("settings.subscriptions.popup.manage.message"),
					LanguageManager.Instance.GetLocalisedString("popup.cancel"),
					null,
					LanguageManager.Instance.GetLocalisedString("popup.ok"),
					() => Application.OpenURL("https://account.example"));
			});
			
			Refresh();
		}


		// -------------------------------------------
		// Private Util
		// -------------------------------------------

		private void Refresh()
		{
			// Old rows are cleared first so that repeated refreshes replace the list instead of
			// appending duplicates.
			elementContainer.DestroyAllChildren();

			// Picture Subscription
			var pictureSubscription =
				ActivationsManager.Instance.GetValidSubscriptionActivation(WapitiProduct.WapitiProductSubscriptionType.Picture);
			// A valid activation wins over activatable licenses. With no activation and zero
			// activatable licenses, no picture row is created at all.
			if (pictureSubscription != null)
			{
				var element = Instantiate(prefabElement, elementContainer, false);
				element.SetData(pictureSubscription);
				element.gameObject.SetActive(true);
			}
			else
			{
				// Example: no active picture subscription but one activatable license gives a
				// single row offering activation via SetPictureAvailable.
				if (LicensesManager.Instance.GetActivatableSubscriptionLicenses(
						WapitiProduct.WapitiProductSubscriptionType.Picture).Count > 0)
				{
					var element = Instantiate(prefabElement, elementContainer, false);
					element.SetPictureAvailable();
					element.gameObject.SetActive(true);
				}
			}

			// Avi Subscription
			var aviSubscription =
				ActivationsManager.Instance.GetValidSubscriptionActivation(WapitiProduct.WapitiProductSubscriptionType.Avi);
			// Same decision as for picture, applied to avi; its row is always placed after the
			// picture row.
			if (aviSubscription != null)
			{
				var element = Instantiate(prefabElement, elementContainer, false);
				element.SetData(aviSubscription);
				element.gameObject.SetActive(true);
			}
			else
			{
				if (LicensesManager.Instance.GetActivatableSubscriptionLicenses(
						WapitiProduct.WapitiProductSubscriptionType.Avi).Count > 0)
				{
					var element = Instantiate(prefabElement, elementContainer, false);
					element.SetAviAvailable();
					element.gameObject.SetActive(true);
				}
			}
		}
		

		// -------------------------------------------
		// Events
		// -------------------------------------------
		
		private void OnSubscriptionActivated()
		{
			Refresh();
		}

		private void OnDestroy()
		{
			// Matches the subscription made in Awake.
			EventController.OnSubscriptionActivated -= OnSubscriptionActivated;
		}
	}
}
