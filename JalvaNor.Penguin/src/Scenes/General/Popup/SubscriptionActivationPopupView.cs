/*
 * Shows a popup where the user picks at most one activatable license for each of two subscription
 * types, picture and avi, and activates them through the service. Load builds one radio button per
 * license into two toggle-grouped containers, and every selection change re-checks both groups to
 * enable or disable the bottom button. The bottom button starts InternalActivateSubscriptions,
 * which activates the selected licenses one after the other, refreshes activations and the
 * catalog, and then calls ShowActivationResult. When both licenses were tried but not both
 * succeeded, the picture result is shown first and the bottom button then steps on to the avi
 * result through CheckAviSubscriptionActivation.
 */
using System.Collections;
using System.Collections.Generic;
using JalvaNor.Penguin.Managers;
using JalvaNor.Penguin.Model.Wapiti;
using JalvaNor.Penguin.Services;
using JalvaNor.Penguin.Source.Controllers;
using JalvaNor.Penguin.Source.Managers;
using JalvaNor.Penguin.UI.Animation;
using JalvaNor.Penguin.UI.Controls.Anchors;
using JalvaNor.Penguin.UI.Controls.Styles;
using JalvaNor.Penguin.UI.Scripts.Components;
using JalvaNor.Penguin.UI.Views;
using JalvaNor.Penguin.Utils;
using JalvaNor.Penguin.Util;
using JalvaNor.Platypus.Localisation;
using JalvaNor.Platypus.Util;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace JalvaNor.Penguin.Scenes.General.Popup
{
    public class SubscriptionActivationPopupView : SimpleView
    {
        #region Constants

        // EMPTY

        #endregion

        #region Private variables

        #region Unity-Editor Assigned

        [Header("General")]
        [SerializeField]
        private RectTransform activationRect;
        /// <summary>
        /// Result panel; it replaces activationRect once ShowActivationResult runs.
        /// </summary>
        [SerializeField]
        private RectTransform resultRect;
        
        [Header("Activation controls")]
        [SerializeField]
        private TextMeshProUGUI lblActivationTitle;
        [SerializeField]
        private TextMeshProUGUI lblActivationText;
        
        /// <summary>
        /// Picture heading; it is shown or hidden together with pictureContainer.
        /// </summary>
        [SerializeField]
        private TextMeshProUGUI lblPictureTitle;
        [SerializeField]
        private RectTransform pictureContainer;
        [SerializeField]
        private TextMeshProUGUI lblAviTitle;
        [SerializeField]
        private RectTransform aviContainer;

        /// <summary>
        /// Instantiated once per activatable license, into the matching container.
        /// </summary>
        [Header("Activation other")]
        [SerializeField]
        private SubscriptionRadioButton SubscriptionRadioButtonPrefab;

        [SerializeField]
        private RadioButtonStyle pictureRadioButtonStyle;
        [SerializeField]
        private RadioButtonStyle aviRadioButtonStyle;

        /// <summary>
        /// Takes the place of the bottom button while the service calls run.
        /// </summary>
        [SerializeField]
        private InlineLoader loaderPrefab;

        /// <summary>
        /// ShowActivationResult and CheckAviSubscriptionActivation hide all four images and then
        /// turn on one of them.
        /// </summary>
        [Header("Result images")]
        [SerializeField]
        private RectTransform imagePicture;
        [SerializeField]
        private RectTransform imageAvi;
        [SerializeField]
        private RectTransform imagePictureAvi;
        [SerializeField]
        private RectTransform imageError;

        [Header("Result controls")]
        [SerializeField]
        private TextMeshProUGUI lblResultTitle;
        [SerializeField]
        private TextMeshProUGUI lblResultText;

        /// <summary>
        /// Top closes the popup during selection and is hidden during activation; bottom starts
        /// activation and later continues or closes.
        /// </summary>
        [Header("Buttons")]
        [SerializeField]
        private UIPenguinTextButtonAnchor btnAnchorTop;
        [SerializeField]
        private UIPenguinTextButtonAnchor btnAnchorBottom;
        
        #endregion

        /// <summary>
        /// Set in Load and read by OnSelectedChanged; each holds the buttons of one container.
        /// </summary>
        private ToggleGroup pictureToggleGroup;
        private ToggleGroup aviToggleGroup;

        #endregion

        #region Public delegates

        // EMPTY

        #endregion

        #region View methods
        
        // EMPTY

        #endregion

        #region Protected methods

        protected override IEnumerator Load()
        {
            // Each load starts on the selection panel with the result panel hidden.
            activationRect.gameObject.SetActive(true);
            resultRect.gameObject.SetActive(false);

            btnAnchorTop.gameObject.SetActive(true);
            btnAnchorTop.GetPrefabObject().SetOnClick(Close);
            
            btnAnchorBottom.gameObject.SetActive(true);
            btnAnchorBottom.GetPrefabObject().SetOnClick(ActivateSubscriptions);
            // Stays disabled until OnSelectedChanged sees a selected button.
            btnAnchorBottom.GetPrefabObject().IsEnabled = false;

            pictureToggleGroup = pictureContainer.GetComponent<ToggleGroup>(true);
            // With switch-off allowed, a group may have nothing selected, so the user can activate
            // only one of the two types.
            pictureToggleGroup.allowSwitchOff = true;
            
            aviToggleGroup = aviContainer.GetComponent<ToggleGroup>(true);
            aviToggleGroup.allowSwitchOff = true;

            WapitiActivation wapitiPictureActivationValid = ActivationsManager.Instance.GetValidSubscriptionActivation(WapitiProduct.WapitiProductSubscriptionType.Picture);
            List<WapitiLicense> wapitiPictureLicenseList = LicensesManager.Instance.GetActivatableSubscriptionLicenses(WapitiProduct.WapitiProductSubscriptionType.Picture);
            // The section appears only if there is no valid picture activation and at least one
            // license can be activated; for example, a valid activation with two licenses hides
            // it.
            if (wapitiPictureActivationValid == null && wapitiPictureLicenseList.Count > 0)
            {
                // Removes buttons left from an earlier load so licenses are not listed twice.
                pictureContainer.DestroyAllChildren();
                pictureContainer.gameObject.SetActive(true);
                lblPictureTitle.gameObject.SetActive(true);
                
                foreach (WapitiLicense pl in wapitiPictureLicenseList)
                {
                    SubscriptionRadioButton subscriptionRadioButton = Instantiate(SubscriptionRadioButtonPrefab, pictureContainer, false);

                    // The license is stored as the button value so InternalActivateSubscriptions
                    // can read it back from the selected button.
                    subscriptionRadioButton.Value = pl;
                    subscriptionRadioButton.Text = pl.GetSubscriptionDescription();
                    subscriptionRadioButton.Style = pictureRadioButtonStyle;
                    subscriptionRadioButton.Group = pictureToggleGroup;
                    
                    subscriptionRadioButton.onSelectedChanged.AddListener(OnSelectedChanged);
                }

                // Clears any selection so the user starts with no license chosen.
                pictureToggleGroup.SetAllTogglesOff(true);
            }
            else
            {
                pictureContainer.gameObject.SetActive(false);
                lblPictureTitle.gameObject.SetActive(false);
            }

            WapitiActivation wapitiAviActivationValid = ActivationsManager.Instance.GetValidSubscriptionActivation(WapitiProduct.WapitiProductSubscriptionType.Avi);
            List<WapitiLicense> wapitiAviLicenseList = LicensesManager.Instance.GetActivatableSubscriptionLicenses(WapitiProduct.WapitiProductSubscriptionType.Avi);
            // Same rule as the picture section, for the avi type.
            if (wapitiAviActivationValid == null && wapitiAviLicenseList.Count > 0)
            {
                aviContainer.DestroyAllChildren();
                aviContainer.gameObject.SetActive(true);
                lblAviTitle.gameObject.SetActive(true);

                foreach (WapitiLicense pl in wapitiAviLicenseList)
                {
                    SubscriptionRadioButton subscriptionRadioButton = Instantiate(SubscriptionRadioButtonPrefab, aviContainer, false);

                    subscriptionRadioButton.Value = pl;
                    subscriptionRadioButton.Text = pl.GetSubscriptionDescription();
                    subscriptionRadioButton.Style = aviRadioButtonStyle;
                    subscriptionRadioButton.Group = aviToggleGroup;
                    
                    subscriptionRadioButton.onSelectedChanged.AddListener(OnSelectedChanged);
                }

                aviToggleGroup.SetAllTogglesOff(true);
            }
            else
            {
                aviContainer.gameObject.SetActive(false);
                lblAviTitle.gameObject.SetActive(false);
            }

            // The children and visibility of the containers changed, so the parent layout is
            // rebuilt.
            LayoutRebuilder.MarkLayoutForRebuild(pictureContainer.parent as RectTransform);
            
            // Nothing is waited on; the coroutine ends at once.
            yield break;
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Ignores the passed value and recomputes from both groups: picture chosen then cleared
        /// with no avi choice gives false, and either group with a selection gives true.
        /// </summary>
        private void OnSelectedChanged(bool selected)
        {
            btnAnchorBottom.GetPrefabObject().IsEnabled = pictureToggleGroup.AnyTogglesOn() || aviToggleGroup.AnyTogglesOn();
        }

        private void ActivateSubscriptions()
        {
            // Runs the activation coroutine through UnityThread.ExecuteCoroutine.
            UnityThread.ExecuteCoroutine(InternalActivateSubscriptions());
        }

        /// <summary>
        /// Activates the selected picture license, then the avi one, each waited on in turn, and
        /// records a failure per type except LICENSE_ALREADY_ACTIVATED. After that it refreshes
        /// activations and shows the result, or closes if nothing was selected.
        /// </summary>
        private IEnumerator InternalActivateSubscriptions()
        {
            WapitiLicense pictureLicense = null;
            WapitiLicense aviLicense = null;

            ServiceException pictureException = null;
            ServiceException aviException = null;

            // Both buttons are disabled and the top one hidden, so the popup can't be closed or
            // submitted again while calls run.
            btnAnchorTop.GetPrefabObject().IsEnabled = false;
            btnAnchorTop.GetPrefabObject().GetComponent<UiItem>().SetVisibility(false);
            btnAnchorBottom.GetPrefabObject().IsEnabled = false;

            // The returned loader is kept so CancelLoader can later put the bottom button back.
            InlineLoader loader = InlineLoaderUtil.SwapLoader(btnAnchorBottom.GetPrefabObject().transform as RectTransform, loaderPrefab);
            
            SubscriptionRadioButton[] pictureSubscriptionRadioButtonArray = pictureContainer.GetComponentsInChildren<SubscriptionRadioButton>();
            foreach (SubscriptionRadioButton pictureSubscriptionRadioButton in pictureSubscriptionRadioButtonArray)
            {
                // Only the first button found on counts; the toggle group keeps the rest off.
                if (pictureSubscriptionRadioButton.IsOn)
                {
                    pictureLicense = pictureSubscriptionRadioButton.Value as WapitiLicense;
                    break;
                }
            }
            if (pictureLicense != null)
            {
                ServiceCall activatePictureLicenseCall = ServiceManager.CreateActivateLicense(pictureLicense.UserKey, pictureLicense.Key, pictureLicense.Token.Type, pictureLicense.Token.Code);
                // Waits for the service call to finish before its result is read.
                yield return activatePictureLicenseCall.CallService();

                // An already activated license counts as success: no exception is kept, so the
                // result shows the success text.
                if (activatePictureLicenseCall.ServiceResult.ServiceException != null && !Equals(activatePictureLicenseCall.ServiceResult.ServiceException.Error, ServiceError.LICENSE_ALREADY_ACTIVATED))
                {
                    PLog.Exception("[SubscriptionActivationPopupView] Picture subscription activation failed.", activatePictureLicenseCall.ServiceResult.ServiceException);

                    pictureException = activatePictureLicenseCall.ServiceResult.ServiceException;
                }
            }

            SubscriptionRadioButton[] aviSubscriptionRadioButtonArray = aviContainer.GetComponentsInChildren<SubscriptionRadioButton>();
            foreach (SubscriptionRadioButton aviSubscriptionRadioButton in aviSubscriptionRadioButtonArray)
            {
                if (aviSubscriptionRadioButton.IsOn)
                {
                    aviLicense = aviSubscriptionRadioButton.Value as WapitiLicense;
                    break;
                }
            }
            if (aviLicense != null)
            {
                // This call activates the avi license, using the same steps as the picture one.
                ServiceCall activatePictureLicenseCall = ServiceManager.CreateActivateLicense(aviLicense.UserKey, aviLicense.Key, aviLicense.Token.Type, aviLicense.Token.Code);
                yield return activatePictureLicenseCall.CallService();

                if (activatePictureLicenseCall.ServiceResult.ServiceException != null && !Equals(activatePictureLicenseCall.ServiceResult.ServiceException.Error, ServiceError.LICENSE_ALREADY_ACTIVATED))
                {
                    PLog.Exception("[SubscriptionActivationPopupView] Avi subscription activation failed.", activatePictureLicenseCall.ServiceResult.ServiceException);

                    aviException = activatePictureLicenseCall.ServiceResult.ServiceException;
                }
            }

            // With neither license selected, no service call was made and the popup simply closes.
            if (pictureLicense != null || aviLicense != null)
            {
                // The callback runs after activations are reloaded; the catalog is updated before
                // the result is shown.
                ActivationsManager.Instance.GetActivations(delegate(ServiceException ex)
                {
                    CatalogManager.Instance.UpdateCatalogItems();

                    // The result is shown only once the loader has been swapped back for the
                    // bottom button.
                    InlineLoaderUtil.CancelLoader(btnAnchorBottom.GetPrefabObject().transform as RectTransform, loader, true, () =>
                    {
                        ShowActivationResult(pictureLicense, pictureException, aviLicense, aviException);
                    });

                    // EVENT_CONTROLLER -------------------------------
                    EventController.SubscriptionActivated();
                    // ------------------------------------------------
                });
            }
            else
            {
                Close();
            }
        }

        /// <summary>
        /// Chooses the text and image for the outcome. Both tried and both succeeded gives one
        /// combined success. Otherwise the picture result comes first, for example picture success
        /// with avi max users shows picture success and leaves the avi error for the next click.
        /// </summary>
        private void ShowActivationResult(WapitiLicense pictureLicense, ServiceException pictureException, WapitiLicense aviLicense, ServiceException aviException)
        {
            if (pictureLicense == null && aviLicense == null)
            {
                // Only logs; the result panel is still shown.
                PLog.Error("[SubscriptionActivationPopupView] ShowActivationResult - No picture or avi activation attempted, wtf are we doing here?");
            }

            activationRect.gameObject.SetActive(false);
            resultRect.gameObject.SetActive(true);
            // Re-enabled because it now either continues to the avi result or closes.
            btnAnchorBottom.GetPrefabObject().IsEnabled = true;
            
            imagePicture.gameObject.SetActive(false);
            imageAvi.gameObject.SetActive(false);
            imagePictureAvi.gameObject.SetActive(false);
            imageError.gameObject.SetActive(false);

            // The combined message needs both licenses tried and neither exception set.
            if (pictureLicense != null && pictureException == null && aviLicense != null && aviException == null)
            {
                imagePictureAvi.gameObject.SetActive(true);
                lblResultTitle.SetText(LanguageManager.Instance.GetLocalisedString("catalog.subscription.picture_avi.success.title"));
                lblResultText.SetText(LanguageManager.Instance.GetLocalisedString("catalog.subscription.picture_avi.success.text"));
                
                btnAnchorBottom.GetPrefabObject().SetOnClick(Close);
            }
            else
            {
                // These branches give a specific message for the two known token limits and a
                // generic message for any other error.
                if (pictureLicense != null)
                {
                    if (pictureException == null)
                    {
                        imagePicture.gameObject.SetActive(true);
                        lblResultTitle.SetText(LanguageManager.Instance.GetLocalisedString("catalog.subscription.picture.success.title"));
                        lblResultText.SetText(LanguageManager.Instance.GetLocalisedString("catalog.subscription.picture.success.text"));
                    }
                    else if (pictureException.Error.Equals(ServiceError.TOKEN_CONSTRAINT_VIOLATED_MAX_INSTALLATIONS))
                    {
                        imageError.gameObject.SetActive(true);
                        lblResultTitle.SetText(LanguageManager.Instance.GetLocalisedString("catalog.subscription.error.picture.max_activations.title"));
                        lblResultText.SetText(LanguageManager.Instance.GetLocalisedString("catalog.subscription.error.picture.max_activations.text"));
                    }
                    else if (pictureException.Error.Equals(ServiceError.TOKEN_CONSTRAINT_VIOLATED_MAX_USERS))
                    {
                        imageError.gameObject.SetActive(true);
                        lblResultTitle.SetText(LanguageManager.Instance.GetLocalisedString("catalog.subscription.error.picture.max_users.title"));
                        lblResultText.SetText(LanguageManager.Instance.GetLocalisedString("catalog.subscription.error.picture.max_users.text"));
                    }
                    else
                    {
                        imageError.gameObject.SetActive(true);
                        lblResultTitle.SetText(LanguageManager.Instance.GetLocalisedString("catalog.subscription.error.picture.other.title"));
                        // The service error code is put into the localised format string.
                        lblResultText.SetText(string.Format(LanguageManager.Instance.GetLocalisedString("catalog.subscription.error.picture.other.text"), pictureException.Error.Code));
                    }

                    // When avi was also tried, the next click shows its result instead of closing.
                    if (aviLicense != null)
                    {
                        btnAnchorBottom.GetPrefabObject().SetOnClick(() =>
                        {
                            CheckAviSubscriptionActivation(aviException);
                        });
                    }
                    else
                    {
                        btnAnchorBottom.GetPrefabObject().SetOnClick(Close);
                    }
                }
                else if (aviLicense != null)
                {
                    // Only avi was tried, so its result is shown straight away.
                    CheckAviSubscriptionActivation(aviException);
                }
            }
        }

        /// <summary>
        /// Replaces the result content with the avi outcome. Images are reset first because a
        /// picture result may be showing. Afterwards the bottom button always closes the popup.
        /// </summary>
        private void CheckAviSubscriptionActivation(ServiceException aviException)
        {
            imagePicture.gameObject.SetActive(false);
            imageAvi.gameObject.SetActive(false);
            imagePictureAvi.gameObject.SetActive(false);
            imageError.gameObject.SetActive(false);
            
            if (aviException == null)
            {
                imageAvi.gameObject.SetActive(true);
                lblResultTitle.SetText(LanguageManager.Instance.GetLocalisedString("catalog.subscription.avi.success.title"));
                lblResultText.SetText(LanguageManager.Instance.GetLocalisedString("catalog.subscription.avi.success.text"));
            }
            else if (aviException.Error.Equals(ServiceError.TOKEN_CONSTRAINT_VIOLATED_MAX_INSTALLATIONS))
            {
                imageError.gameObject.SetActive(true);
                lblResultTitle.SetText(LanguageManager.Instance.GetLocalisedString("catalog.subscription.error.avi.max_activations.title"));
                lblResultText.SetText(LanguageManager.Instance.GetLocalisedString("catalog.subscription.error.avi.max_activations.text"));
            }
            else if (aviException.Error.Equals(ServiceError.TOKEN_CONSTRAINT_VIOLATED_MAX_USERS))
            {
                imageError.gameObject.SetActive(true);
                lblResultTitle.SetText(LanguageManager.Instance.GetLocalisedString("catalog.subscription.error.avi.max_users.title"));
                lblResultText.SetText(LanguageManager.Instance.GetLocalisedString("catalog.subscription.error.avi.max_users.text"));
            }
            else
            {
                imageError.gameObject.SetActive(true);
                lblResultTitle.SetText(LanguageManager.Instance.GetLocalisedString("catalog.subscription.error.avi.other.title"));
                lblResultText.SetText(string.Format(LanguageManager.Instance.GetLocalisedString("catalog.subscription.error.avi.other.text"), aviException.Error.Code));
            }

            btnAnchorBottom.GetPrefabObject().SetOnClick(Close);
        }

        #endregion

        #region Event methods

        // EMPTY

        #endregion

        #region ClassEvents

        // EMPTY

        #endregion
    }
}
