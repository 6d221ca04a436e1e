/*
 * Shows a short license status line for a backflip activation, or hides the whole object when no
 * status is worth showing. SetActivation is the only entry point: it hides the object for a null
 * or RFID-only activation and for purchased, subscribed and any unlisted license types. For
 * borrowed licenses it shows the end date and either an account icon tinted by holiday period or a
 * scanned-copy icon. For demo licenses it shows a plain or dated demo label.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using JalvaNor.Platypus.Localisation;
using JalvaNor.Platypus.Util;
using JalvaNor.Penguin.Model.Wapiti;
using JalvaNor.Penguin.Scenes.General.BackFlip.Holidays;
using JalvaNor.Penguin.Scenes.General.BackFlip.Seasons;
using JalvaNor.Penguin.Source.Util;

namespace JalvaNor.Penguin.Scenes.General.BackFlip
{
    public class BackflipLicenseStatus : MonoBehaviour
    {
        #region Fields

        [Header("Controls")]
        [SerializeField] private Image iconBorrowedAccount;
        /// <summary>
        /// Icon for borrowed licenses with any other token type.
        /// </summary>
        [SerializeField] private RectTransform iconBorrowedScanned;
        [SerializeField] private TextMeshProUGUI lblStatus;
        

        [Header("Other")]
        [SerializeField] private HolidayCollection holidayCollection;
        [SerializeField] private ColorReference defaultSelmerexColor;


        #endregion

        #region Methods
        /// <summary>
        /// Each call rebuilds the display from scratch, so it can be called again whenever the
        /// activation changes.
        /// </summary>
        public void SetActivation(WapitiActivation activation)
        {          
            //Hide if empty or rfid only
            if(activation == null || activation.License.IsRfidOnly)
            {
                gameObject.SetActive(false);
                return; 
            }

            // Both icons are hidden before the switch so an icon left on by an earlier borrowed
            // activation never stays visible. The label is not cleared, but every branch that
            // leaves the object active sets its text.
            gameObject.SetActive(true);
            iconBorrowedAccount.gameObject.SetActive(false);
            iconBorrowedScanned.gameObject.SetActive(false);
            
            switch (activation.License.Type)
            {
                case WapitiLicense.WapitiLicenseType.Borrowed:
                    // The localised template's first placeholder receives the effective end date,
                    // formatted by ParseToPresentableDate.
                    lblStatus.text = string.Format(LanguageManager.Instance.GetLocalisedString("backflip.status.borrowed"), activation.GetEffectiveEndDate().ParseToPresentableDate());
                    // Only tokens typed "selmerex2" get the account icon; every other token type,
                    // null included, falls through to the scanned-copy icon.
                    if(activation.Token.Type == "selmerex2")
                    {
                        iconBorrowedAccount.gameObject.SetActive(true);
                        string period = activation.Token.GetMetaProperty("period");
                        // Without a "period" meta property, the account icon takes the default
                        // selmerex colour instead of a holiday colour.
                        if(period != null)
                        {
                            // The period string is turned into a Holiday before the collection is
                            // asked for its data, which can come back null.
                            Holiday holidayType = HolidayCollection.GetHolidayFromPeriod(period);
                            HolidayData holidayData = holidayCollection.GetHolidayData(holidayType);

                            if(holidayData != null)
                            {
                                iconBorrowedAccount.color = holidayData.Color;
                            }
                            else
                            {
                                // Used when the collection holds no data for the resolved holiday.
                                iconBorrowedAccount.color = defaultSelmerexColor;
                            }
                        }
                        else
                        {
                            iconBorrowedAccount.color = defaultSelmerexColor;
                        }
                        
                    }
                    else
                    {
                        iconBorrowedScanned.gameObject.SetActive(true);
                    }
                    

                    break;
                case WapitiLicense.WapitiLicenseType.Purchased:
                    //Rather not show since default
                    gameObject.SetActive(false);
                    break;
                case WapitiLicense.WapitiLicenseType.Demo:
                    // DateTime.MaxValue is treated as the marker for a demo with no end.
                    DateTime endDate = activation.GetEffectiveEndDate();
                    //Is it an unlimited demo license for a single page?
                    if(endDate == DateTime.MaxValue)
                    {
                        lblStatus.text = LanguageManager.Instance.GetLocalisedString("backflip.status.demo");
                    }
                    else //Otherwise show end date
                    {
                        // A finite end date fills the first placeholder of the "valid until"
                        // template.
                        lblStatus.text =  string.Format(LanguageManager.Instance.GetLocalisedString("backflip.status.demo_valid_until"), endDate.ParseToPresentableDate());
                    }

                    break;
                case WapitiLicense.WapitiLicenseType.Subscribed:
                    //Rather not show since default
                    gameObject.SetActive(false);
                    break;
                // Any license type not listed above hides the status.
                default:
                    gameObject.SetActive(false);
                    break;
            }
        }
        #endregion
    }
}
