/*
 * Runs a landing screen that switches between a main panel, account login, register and
 * forgot-password panels, and a web-view login. Each time a screen is shown, a fresh prefab
 * instance is created and the visible screen is kept in currentView. Load picks the first screen
 * from view metadata. Each Show method wires the new panel's events to other Show methods or to
 * opening the catalog or scan views, and OnBack walks that graph in reverse. Panels normally pass
 * through ShowView, which destroys the previous component once it has hidden. The web-view login
 * is parented under webviewAnchor instead. A change in offline mode resets to the main panel.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using JalvaNor.Penguin.UI.Views;
using JalvaNor.Penguin.UI.Animation;
using JalvaNor.Penguin.Scenes.General.Landing;
using JalvaNor.Penguin.Scenes.General.LandingComponents;
using TMPro;
using JalvaNor.Penguin.Services;
using JalvaNor.Penguin.Managers;
using JalvaNor.Penguin.Source.Controllers;
using JalvaNor.Penguin.Scenes.General.Catalog;
using JalvaNor.Penguin.Scenes.General.Scan;
using JalvaNor.Penguin.App;
using JalvaNor.Penguin.Source.Managers;
using JalvaNor.Penguin.Scenes.General.Alert;
using JalvaNor.Penguin.Util;

namespace JalvaNor.Penguin.Scenes.General.Landing
{
	/// <summary>
	/// LandingView
	/// </summary>
	public class LandingView : SimpleView
	{
		/// <summary>
		/// Metadata key read by Load. Only the value in the next constant opens the web-view login;
		/// any other value or a missing key opens the main panel.
		/// </summary>
		public const string VIEWDATA_KEY_START_SCREEN = "start_screen";
		public const string VIEWDATA_START_SCREEN_SELMEREX_LOGIN = "selmerex_login";

		#region UI Elements

		[Header("Skeleton")]
		[SerializeField]
		private UiAnimationSkeleton skeleton1 = null;
		[SerializeField]
		private UiAnimationSkeleton skeleton2 = null;

		[Header("Prefabs")]
		[SerializeField]
		private GameObject prefabLandingMain = null;
		[SerializeField]
		private GameObject prefabLandingEvrovoLogin = null;
		[SerializeField]
		private GameObject prefabLandingEvrovoRegister = null;
		[SerializeField]
		private GameObject prefabLandingEvrovoForgotPassword = null;
		[SerializeField]
		private GameObject prefabLandingSelmerexLogin = null;

		[Header("Animations")]
		[SerializeField]
		private UiAnimation animationInOutLeft = null;
		[SerializeField]
		private UiAnimation animationInOutRight = null;
		[SerializeField]
		private UiAnimation animationButtonScaleInOut = null;
		
		[Header("Controls")]
		[SerializeField]
		private Button btnBack = null;
		[SerializeField]
		private Button btnQuit = null;

		[SerializeField]
		private UiItemBase logo = null;

		[SerializeField]
		private UiItemBase characters = null;
		[SerializeField]
		private bool alwaysShowCharacters = false;

		[SerializeField]
		private RectTransform webviewAnchor = null;

		#endregion
		
		#region UI
		
		/// <summary>
		/// Start as skeleton1 and skeleton2; the four-argument ShowView swaps them after each
		/// animated transition.
		/// </summary>
		private UiAnimationSkeleton front = null;
		private UiAnimationSkeleton back = null;

		#endregion

		#region Current component

		/// <summary>
		/// OnBack branches on the type of currentView. ShowView hides and destroys currentComponent
		/// on its next call. ShowSelmerexLogin sets only currentView, so currentComponent keeps the
		/// panel shown before it.
		/// </summary>
		private LandingComponentBase currentView = null;
		private LandingComponentBase currentComponent = null;

		#endregion
		
		#region View

		protected override void Awake()
		{
			base.Awake();
			
			// Static event subscription, undone in OnDestroy so the event does not keep calling a
			// destroyed view.
			EventController.OnOfflineModeChanged += EventController_OnOfflineModeChanged;
			
			front = skeleton1;
			back = skeleton2;
			
			// Stays hidden until ShowSelmerexLogin activates it; ShowView deactivates it again.
			webviewAnchor.gameObject.SetActive(false);

			btnBack.onClick.AddListener(OnBack);
			btnQuit.onClick.AddListener(Application.Quit);

			// Logo and characters start hidden and are revealed by ShowLandingMain.
			logo.SetInstantVisibility(false);
			characters.SetInstantVisibility(false);
		}

		void OnDestroy()
		{
			EventController.OnOfflineModeChanged -= EventController_OnOfflineModeChanged;
		}

		private void EventController_OnOfflineModeChanged()
		{
			// Shows the main panel instantly, without a logo delay.
			ShowLandingMain(true, false);
		}
		
		protected override void HideComplete()
		{
			base.HideComplete();
			AudioManager.Instance.StopBackgroundAudio(0.5f);
		}
		
		protected override IEnumerator Load()
		{
			// Stays null when there is no ViewData or the key is absent, which leads to the main
			// panel.
			string startScreen = null;
			if (ViewData != null)
			{
				startScreen = ViewData.GetMeta<string>(VIEWDATA_KEY_START_SCREEN, null);
			}
			
			if (startScreen == VIEWDATA_START_SCREEN_SELMEREX_LOGIN)
			{
				ShowSelmerexLogin(true);
			}
			else
			{
				// forward is true, so the logo animates in immediately instead of after the
				// one-second delay used when going back.
				ShowLandingMain(false, true);
			}

			yield return null;
		}

		private void OnBack()
		{
			// Screen mapping: account login goes to main; register and forgot-password go to
			// account login; the web-view login clears its anchor and then shows main instantly.
			// Any other type, including main itself, does nothing.
			var viewType = currentView.GetType();
			if (viewType == typeof(LandingEvrovoLogin))
			{
				ShowLandingMain(false, false);
			}
			else if (viewType == typeof(LandingEvrovoRegister))
			{
				ShowEvrovoLogin(false);
			}
			else if (viewType == typeof(LandingEvrovoForgotPassword))
			{
				ShowEvrovoLogin(false);
			}
			else if (viewType == typeof(LandingSelmerexLogin))
			{
				// DestroyImmediate lowers childCount within the loop; a deferred Destroy would
				// leave the count unchanged and the loop would never end.
				while (webviewAnchor.transform.childCount > 0)
				{
					Object.DestroyImmediate(webviewAnchor.GetChild(0).gameObject);
				}

				ShowLandingMain(true, false);
			}
		}
		
		#endregion
		
		#region Util
		
		/// <summary>
		/// The delay is in seconds via WaitForSeconds, so it follows scaled time.
		/// </summary>
		private void SetVisibilityDelayed(UiItemBase uiItem, bool visible, float delay)
		{
			StartCoroutine(SetVisibilityDelayedRoutine(uiItem, visible, delay));
		}

		private IEnumerator SetVisibilityDelayedRoutine(UiItemBase uiItem, bool visible, float delay)
		{
			yield return new WaitForSeconds(delay);
			
			uiItem.SetVisibility(visible);
		}
		
		#endregion

		#region Temp workaround Button

		public void TempSkipToCatalog()
		{
			GoToCatalog();
		}
		
		#endregion

		#region Actions

		private void SkipLogin()
		{
			ViewController.Instance.ShowLoadingView();
			// The catalog opens even if loading failed; the exception is only logged.
			CatalogManager.Instance.LoadCatalog((serviceException) =>
			{
				if (serviceException != null)
				{
					PLog.Exception("[LandingView] SkipLogin - Load catalog failed.", serviceException);
				}
				GoToCatalog();
			});
		}
		
		private void GoToCatalog()
		{
			ViewController.Instance.ShowLoadingView();
			ViewController.Instance.OpenView<CatalogView>(null);
		}

		private void GoToScanView()
		{
			ViewController.Instance.OpenView<ScanView>(null);
		}
		
		private void ContinueOffline()
		{
			// The offline flag is set before the catalog view opens.
			AppController.Instance.OfflineModus = true;
			GoToCatalog();
		}
		
		#endregion
		
		#region Show screens

		private void ShowLandingMain(bool instant, bool forward)
		{
			// A new instance is created on every call; handlers subscribed here belong to that
			// instance and go away when ShowView destroys it.
			var landingMain = Instantiate(prefabLandingMain).GetComponent<LandingMain>();
			landingMain.OnShowComplete += () =>
			{
				characters.SetVisibility(true);
			};
			landingMain.OnMyEvrovoClicked += () =>
			{
				ShowEvrovoLogin(true);
			};
			landingMain.OnSelmerexClicked += () =>
			{
				ShowSelmerexLogin(true);
			};
			landingMain.OnSkipLoginClicked += SkipLogin;
			landingMain.OnScanClicked += GoToScanView;
			
			ShowView(landingMain, instant, forward);
			ShowBackButton(false, instant);

			// Three cases. Instant sets the logo at once and animates the characters. Forward
			// animates the logo now. Otherwise the logo appears after 1 second. In the non-instant
			// cases, characters appear when the panel raises OnShowComplete.
			if (instant == true)
			{
				logo.SetInstantVisibility(true);
				characters.SetVisibility(true);
			}
			else if (forward == true)
			{
				logo.SetVisibility(true);
			}
			else
			{
				SetVisibilityDelayed(logo, true, 1f);
			}
			
			currentView = landingMain;
		}

		/// <summary>
		/// Skips two frames before waiting for the item's animation, then runs the action if it is
		/// not null.
		/// </summary>
		private static IEnumerator WaitForAnimation(UiItemBase anim, System.Action action)
		{
			Debug.Log("<color=yellow>start wait</color>");
			yield return null;
			yield return null;
			yield return new UiItemBase.WaitForAnimationToComplete(anim);
			Debug.Log("<color=yellow>complete wait</color>");
			action?.Invoke();
		}

		private void ShowEvrovoLogin(bool forward)
		{
			var evrovoLogin = Instantiate(prefabLandingEvrovoLogin).GetComponent<LandingEvrovoLogin>();
			evrovoLogin.OnRegisterClicked += () =>
			{
				ShowEvrovoRegister(true);
			};
			evrovoLogin.OnLoginComplete += GoToCatalog;
			evrovoLogin.OnForgotPasswordClicked += () =>
			{
				ShowEvrovoForgotPassword(true);
			};
			
			ShowView(evrovoLogin, false, forward);
			ShowBackButton(true, false);
			
			logo.SetVisibility(false);
			// Characters stay visible on this screen only when alwaysShowCharacters is set.
			characters.SetVisibility(alwaysShowCharacters);

			currentView = evrovoLogin;
		}

		private void ShowSelmerexLogin(bool forward)
		{
			// Without internet, no panel is created. The alert receives ContinueOffline and a
			// retry that re-enters this method with the same forward value.
			if (ConnectionController.HasInternet() == false)
			{
				AlertView.ShowServiceError(
					ServiceError.SERVICE_UNREACHABLE,
					ContinueOffline,
					() => ShowSelmerexLogin(forward)
				);
				return;
			}

			var selmerexLogin = Instantiate(prefabLandingSelmerexLogin).GetComponent<LandingSelmerexLogin>();
			selmerexLogin.OnLoginComplete += GoToCatalog;
			// Both errors and a request to continue offline go through OnBack, which clears the
			// web view and returns to the main panel.
			selmerexLogin.OnSelmerexError += OnBack;
			selmerexLogin.OnContinueOffline += OnBack;
			
			// Parented under webviewAnchor rather than a skeleton. The previous view is hidden
			// with a null callback, so it is not destroyed here.
			webviewAnchor.gameObject.SetActive(true);
			selmerexLogin.gameObject.SetActive(true);
			selmerexLogin.transform.SetParent(webviewAnchor, false);
			
			if (currentView != null)
			{
				currentView.Hide(null);
			}

			ShowBackButton(true, false);
			logo.SetVisibility(true);
			characters.SetVisibility(alwaysShowCharacters);
			
			currentView = selmerexLogin;
		}

		private void ShowEvrovoRegister(bool forward)
		{
			var evrovoRegister = Instantiate(prefabLandingEvrovoRegister).GetComponent<LandingEvrovoRegister>();
			evrovoRegister.OnLoginClicked += () =>
			{
				ShowEvrovoLogin(true);
			};
			evrovoRegister.OnLoginComplete += GoToCatalog;
			
			ShowView(evrovoRegister, false, forward);
			ShowBackButton(true, false);
			
			currentView = evrovoRegister;
		}

		private void ShowEvrovoForgotPassword(bool forward)
		{
			var evrovoForgotPassword = Instantiate(prefabLandingEvrovoForgotPassword).GetComponent<LandingEvrovoForgotPassword>();
			evrovoForgotPassword.OnRegisterClicked += () =>
			{
				ShowEvrovoRegister(true);
			};
			evrovoForgotPassword.OnLoginClicked += () =>
			{
				ShowEvrovoLogin(true);
			};
			
			ShowView(evrovoForgotPassword, false, forward);
			ShowBackButton(true, false);
			
			currentView = evrovoForgotPassword;
		}
		
		/// <summary>
		/// The component is parented under skeleton1's content and set up first, then moved 2048
		/// units down in world space. This keeps it out of sight until it is reset to local zero
		/// and shown.
		/// </summary>
		private void ShowView(LandingComponentBase newComponent, bool instant, bool forward)
		{
			var componentTransform = newComponent.transform;
			componentTransform.gameObject.SetActive(true);

			var sendPos = Vector3.down * 2048f;
		
			webviewAnchor.gameObject.SetActive(false);

			newComponent.transform.SetParent(skeleton1.Content, false);
			newComponent.SetupVisual();
			newComponent.transform.position = sendPos;

			// The new panel appears only after the old one finishes hiding and is destroyed. On
			// the first call there is nothing to hide, so showing waits one frame.
			if (currentComponent != null)
			{
				currentComponent.Hide((c) =>
				{
					Object.Destroy(c.gameObject);
					
					newComponent.transform.localPosition = Vector3.zero;
					newComponent.Show();
				});
			}
			else
			{
				StartCoroutine(CallLater(() =>
				{
					newComponent.transform.localPosition = Vector3.zero;
					newComponent.Show();
				}));
			}

			currentComponent = newComponent;
		}
		
		/// <summary>
		/// Defers the action by one frame.
		/// </summary>
		private IEnumerator CallLater(System.Action call)
		{
			yield return null;
			
			call?.Invoke();
		}
		
		/// <summary>
		/// The instant path parents the component under skeleton1, activates front and deactivates
		/// back. The animated path parents it under back. Forward plays animationInOutLeft on front
		/// and animationInOutRight on back; going back mirrors the pair.
		/// </summary>
		private void ShowView(bool brol, LandingComponentBase newComponent, bool instant, bool forward)
		{
			var componentTransform = newComponent.gameObject.transform;
			componentTransform.gameObject.SetActive(true);
		
			webviewAnchor.gameObject.SetActive(false);
			
			if (instant == true)
			{
				componentTransform.SetParent(skeleton1.Content, false);

				front.gameObject.SetActive(true);
				back.gameObject.SetActive(false);
				
				return;
			}
		
			componentTransform.SetParent(back.Content, false);

			if (forward == true)
			{
				front.PlayAnimation(animationInOutLeft, false);
				back.PlayAnimation(animationInOutRight, true);
			}
			else
			{
				front.PlayAnimation(animationInOutRight, false);
				back.PlayAnimation(animationInOutLeft, true);
			}

			// Clears the outgoing skeleton's content when its animation ends; the handler
			// unsubscribes itself.
			front.OnAnimationComplete += RemoveSkeletonContent;
			
			// The swap makes the skeleton now holding the new component the front for the next
			// transition.
			var s = front;
			front = back;
			back = s;
		}
		
		private void ShowBackButton(bool show, bool instant)
		{
			// A back button without a UiItemBase makes this call do nothing.
			var visibility = btnBack.GetComponent<UiItemBase>();
			if (visibility == null)
			{
				return;
			}

			if (instant == true)
			{
				visibility.SetInstantVisibility(show);
			}
			else
			{
				visibility.SetVisibility(show);
			}
		}

		/// <summary>
		/// One-shot handler: removes the content, then detaches itself so later animations on the
		/// same skeleton don't clear it again.
		/// </summary>
		private void RemoveSkeletonContent(UiAnimationSkeleton sender)
		{
			sender.RemoveContent();
			sender.OnAnimationComplete -= RemoveSkeletonContent;
		}

		#endregion
	}
}
