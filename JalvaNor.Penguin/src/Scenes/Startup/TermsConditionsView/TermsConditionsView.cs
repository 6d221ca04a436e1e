/*
 * Shows legal terms downloaded from the application info's LegalUrl. Normally they are shown for
 * acceptance; when the view data carries a "view-only" flag they are only shown for reading, with
 * a close button. Load wires the close button in view-only mode, runs the base load and then
 * ShowLegal, which fetches and parses the document and either displays it or offers a retry popup.
 * Accepting requires the toggle, stores the accepted legal version and advances the app
 * initialisation chain.
 */
using JalvaNor.Penguin.App;
using JalvaNor.Penguin.Managers;
using JalvaNor.Penguin.Scenes.General.Popup;
using JalvaNor.Penguin.Source.Controllers;
using JalvaNor.Penguin.Source.Managers;
using JalvaNor.Penguin.Source.Util;
using JalvaNor.Penguin.UI.Controls.Anchors;
using JalvaNor.Penguin.UI.Views;
using JalvaNor.Penguin.Util;
using JalvaNor.Platypus.Localisation;
using System;
using System.Collections;
using System.Xml;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace JalvaNor.Penguin.Scenes.Startup.TermsConditionsView
    {
    public class TermsConditionsView : SimpleView
    {
        [SerializeField]
        private Toggle toggleAccept;
        [SerializeField]
        private UIPenguinTextButtonAnchor anchorBtnAccept;
        [SerializeField]
        private UIPenguinTextButtonAnchor anchorBtnClose;
        [SerializeField]
        private DocDisplay docDisplay;
        [SerializeField]
        private ScrollRect scrollRect;

        private bool viewOnly;

        protected override void Awake()
        {
            base.Awake();

            // The accept button starts disabled and follows the toggle, so Accept can run only
            // after the toggle is switched on.
            var btnAccept = anchorBtnAccept.GetPrefabObject();

            btnAccept.IsEnabled = false;
            btnAccept.SetOnClick(Accept);

            toggleAccept.isOn = false;
            toggleAccept.onValueChanged.AddListener((on) =>
            {
                btnAccept.IsEnabled = on;
            });

            // viewOnly is still false here, so this hides the toggle and the accept and close
            // buttons until Load sets the mode.
            SetViewVisibility(false);
        }

        /// <summary>
        /// Overridden empty, so the back action leaves this view open.
        /// </summary>
        public override void OnBackPressed()
        {
            // do nothing
        }

        protected override IEnumerator Load()
        {
            // Missing view data or a missing flag both mean acceptance mode.
            viewOnly = ViewData?.GetMeta<bool>("view-only", false) ?? false;

            if (viewOnly)
            {
                // View-only mode shows its close button before the document loads.
                anchorBtnClose.GetPrefabObject().SetOnClick(Close);
                SetViewVisibility(true);
            }

            yield return base.Load();

            yield return ShowLegal();
        }

        private IEnumerator ShowLegal()
        {
            ViewController.Instance.ShowLoadingView();

            var legalRequest = UnityWebRequest.Get(AppController.Instance.ApplicationInfo.LegalUrl);

            yield return legalRequest.SendWebRequest();

            // External entity resolution is turned off before the downloaded text is parsed.
            XmlDocument xml = new XmlDocument();
            xml.XmlResolver = null;
            bool xmlLoaded = false;
            
            if (legalRequest.error == null)
            {
                try
                {
                    xml.LoadXml(legalRequest.downloadHandler.text);
                    xmlLoaded = true;
                }
                catch (XmlException e)
                {
                    PLog.Exception(e);
                }
            }
            else
            {
                PLog.Error(legalRequest.error);
            }

            // In acceptance mode a failure hides the controls and shows a retry popup; with no
            // connection the popup also offers to close, which quits the application. Retry starts
            // a new ShowLegal coroutine. In view-only mode a failed load carries on below and
            // passes the empty XmlDocument to ShowDoc.
            if (!xmlLoaded && !viewOnly)
            {
                SetViewVisibility(false);
                ViewController.Instance.HideLoadingView();

                if (ConnectionController.HasInternet())
                {
                    PopupView.Show(
                        LanguageManager.Instance.GetLocalisedString("legal.error.title"),
                        LanguageManager.Instance.GetLocalisedString("legal.error.try.again"),
                        LanguageManager.Instance.GetLocalisedString("popup.retry"), () =>
                        {
                            StartCoroutine(ShowLegal());
                        }
                    );
                }
                else
                {
                    PopupView.Show(
                        LanguageManager.Instance.GetLocalisedString("legal.error.title"),
                        LanguageManager.Instance.GetLocalisedString("legal.error.no.internet"),
                        LanguageManager.Instance.GetLocalisedString("popup.retry"), () =>
                        {
                            StartCoroutine(ShowLegal());
                        },
                        LanguageManager.Instance.GetLocalisedString("popup.close"), () =>
                        {
                            Application.Quit();
                        }
                    );
                }
                yield break;
            }

            SetViewVisibility(true);
            PLog.Info("Displaying terms and conditions");
            docDisplay.ShowDoc(xml);

            ViewController.Instance.HideLoadingView();
        }

        private void Accept()
        {
            // The version is stored only when the application info provides one; the chain
            // continues either way.
            if (AppController.Instance.ApplicationInfo.LegalVersion != null)
            {
                AppDataManager.Instance.AcceptedLegalVersion = AppController.Instance.ApplicationInfo.LegalVersion;
                AppDataManager.Instance.Save();
            }

            // Interaction is turned off before continuing, so a second click cannot run Accept
            // again while the view hides.
            SetInteractable(false);
            VisualHide();

            AppInitChain.Continue();
        }

        /// <summary>
        /// In view-only mode the toggle and accept button stay hidden and only the close button
        /// follows visible. Otherwise the toggle and accept button follow it and the close button
        /// stays hidden.
        /// </summary>
        private void SetViewVisibility(bool visible)
        {
            if (viewOnly)
            {
                toggleAccept.interactable = false;
                toggleAccept.gameObject.SetActive(false);
                anchorBtnAccept.gameObject.SetActive(false);
                anchorBtnClose.gameObject.SetActive(visible);
            }
            else
            {
                toggleAccept.interactable = visible;
                toggleAccept.gameObject.SetActive(visible);
                anchorBtnAccept.gameObject.SetActive(visible);
                anchorBtnClose.gameObject.SetActive(false);
            }
        }
    }
}
