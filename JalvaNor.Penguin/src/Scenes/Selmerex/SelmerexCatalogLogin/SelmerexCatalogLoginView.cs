using System.Collections;
using JalvaNor.Penguin.Scenes.General.Alert;
using JalvaNor.Penguin.Scenes.General.Catalog;
using JalvaNor.Penguin.Scenes.General.LandingComponents;
using JalvaNor.Penguin.Services;
using JalvaNor.Penguin.Source.Controllers;
using JalvaNor.Penguin.UI.Views;
using UnityEngine;

namespace JalvaNor.Penguin.Scenes.Selmerex.SelmerexCatalogLogin
{
	/// <summary>
	/// The library sign-in opened from the catalogue or a book's back flip by a user without a
	/// library account. It holds the landing's library login; once that completes, the catalogue is
	/// marked for a rebuild and the view closes, so the view underneath shows the new credits. An
	/// error, continuing offline or back just closes it.
	/// </summary>
	public class SelmerexCatalogLoginView : SimpleView
	{
		[SerializeField]
		private RectTransform loginContainer;

		[SerializeField]
		private LandingSelmerexLogin prefabSelmerexLogin;

		protected override IEnumerator Load()
		{
			ShowLogin();
			yield break;
		}

		private void ShowLogin()
		{
			// The login page cannot load offline: the alert offers closing or trying again.
			if (ConnectionController.HasInternet() == false)
			{
				AlertView.ShowServiceError(ServiceError.SERVICE_UNREACHABLE, Close, ShowLogin);
				return;
			}

			var selmerexLogin = Instantiate(prefabSelmerexLogin, loginContainer, false);
			selmerexLogin.OnLoginComplete += OnLoginComplete;
			selmerexLogin.OnSelmerexError += Close;
			selmerexLogin.OnContinueOffline += Close;
			selmerexLogin.gameObject.SetActive(true);
		}

		private void OnLoginComplete()
		{
			// The library subscriptions change the shelves, so the catalogue rebuilds on its next
			// reactivation and then shows the library status.
			CatalogView.reloadCatalog = true;
			Close();
		}
	}
}
