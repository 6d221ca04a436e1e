/*
 * Shows a compact credit counter that is visible only for unlocked users with the NL_BE locale.
 * When the user has no "selmerex" account it shows the not-signed-in icon; otherwise it shows the
 * regular Picture plus Avi credits, greyed out when the total is zero. During a special period it
 * also shows the extra credits tinted with that holiday's colour. A static instance lets Refresh
 * re-run UpdateStatus, and clicks are forwarded through the OnClick event.
 */
using System;
using JalvaNor.Penguin.Model.Wapiti;
using JalvaNor.Penguin.Scenes.General.BackFlip.Holidays;
using JalvaNor.Penguin.Scenes.General.BackFlip.Seasons;
using JalvaNor.Penguin.UI.Controls;
using JalvaNor.Penguin.Util;
using UnityEngine;
using JalvaNor.Penguin.App;
using JalvaNor.Penguin.Managers;
using JalvaNor.Penguin.Source.Managers;
using JalvaNor.Platypus.Util;
using TMPro;
using UnityEngine.UI;

namespace JalvaNor.Penguin.Scenes.General.Catalog
{
    public class SelmerexStatusIcon : MonoBehaviour
    {
        private static SelmerexStatusIcon instance;

        [Header("Controls")]
        [SerializeField] private TextMeshProUGUI lblCredits = null;
        [SerializeField] private Graphic iconSignedIn = null; 
        [SerializeField] private GameObject iconNotSignedIn = null;
        [SerializeField] ColorReference selmerexColor = null;
        [SerializeField] ColorReference inactiveColor = null;

        [SerializeField] private Graphic iconExtraCredits = null;
        [SerializeField] private TextMeshProUGUI lblExtraCredits = null;

        [Header("Other")]
        [SerializeField] HolidayCollection holidayCollection = null;

        private void Awake()
        {
            if (instance != null)
            {
                // A duplicate is only logged; the newer icon still replaces the stored instance.
                PLog.Error($"[SelmerexStatusIcon] There already is an instance, this shouldn't happen!");
            }

            instance = this;

            // Without a PenguinButton the icon still updates but OnClick can never fire.
            var btn = GetComponent<PenguinButton>();
            if (btn == null)
            {
                PLog.Error($"[SelmerexStatusIcon] No PenguinButton component found!");
            }
            else
            {
                // The null-conditional invoke means clicks are dropped while nobody has subscribed
                // to OnClick.
                btn.onClick.AddListener(() => OnClick?.Invoke());
            }

            UpdateStatus();
        }

        public void UpdateStatus()
        {
            // Hiding uses SetActive(false) rather than destroying, so the static instance stays
            // set and a later Refresh can show the icon again.
            if (ParentalLock.IsLocked || !UserManager.Instance.CurrentUser.Locale.Equals(AppConstants.LOCALE_NL_BE))
            {
                gameObject.SetActive(false);
                return;
            }

            gameObject.SetActive(true);
            // All three icons are hidden first and only the matching ones re-enabled, so leaving a
            // special period or signing out clears stale icons.
            iconSignedIn.gameObject.SetActive(false);
            iconNotSignedIn.SetActive(false);
            iconExtraCredits.gameObject.SetActive(false);
            
            // A user without a "selmerex" account sees the not-signed-in icon and keeps the old
            // counter text.
            if (UserManager.Instance.CurrentUser.GetAccount("selmerex") == null)
            {
                iconNotSignedIn.SetActive(true);
            }
            else
            {
                iconSignedIn.gameObject.SetActive(true); 

                // The grey-out uses GetTotalRemainingCredits, a separate call from the regular sum
                // shown in the label below.
                if (SelmerexManager.Instance.GetTotalRemainingCredits() == 0)
                {
                    iconSignedIn.color = inactiveColor.Value; // grey out
                }
                else
                {
                    iconSignedIn.color = selmerexColor.Value;
                }

                // Regular credits only; for example 3 Picture plus 2 Avi remaining shows "5".
                int nrOfBooks = SelmerexManager.Instance.GetRemainingCredits(WapitiProduct.WapitiProductBookType.Picture) 
                    + SelmerexManager.Instance.GetRemainingCredits(WapitiProduct.WapitiProductBookType.Avi);

                lblCredits.text = nrOfBooks.ToString();
                
                // Extra credits
                if (SelmerexManager.Instance.IsSpecialPeriod)
                {
                    // The holiday from the current period supplies the badge colour.
                    Holiday holiday = HolidayCollection.GetHolidayFromPeriod(SelmerexManager.Instance.Period);
                    HolidayData data = holidayCollection.GetHolidayData(holiday);
                    
                    iconExtraCredits.gameObject.SetActive(true);
                    iconExtraCredits.color = data.Color;
                    
                    // The same two book types queried with the special-period flag; for example 1
                    // plus 0 shows "1".
                    int extraCredits = SelmerexManager.Instance.GetRemainingCredits(WapitiProduct.WapitiProductBookType.Picture, true) 
                        + SelmerexManager.Instance.GetRemainingCredits(WapitiProduct.WapitiProductBookType.Avi, true);
                    
                    lblExtraCredits.text = extraCredits.ToString();
                }
            }
        }

        private void OnDestroy()
        {
            // Clearing the slot turns later Refresh calls into no-ops instead of calls on a
            // destroyed object.
            instance = null;
        }

        /// <summary>
        /// Raised on each button click; subscribers decide what the click does.
        /// </summary>
        public event Action OnClick;
        
        #region Statics

        public static void Refresh()
        {
            if (instance != null)
            {
                instance.UpdateStatus();
            }
        }

        #endregion
    }
}
