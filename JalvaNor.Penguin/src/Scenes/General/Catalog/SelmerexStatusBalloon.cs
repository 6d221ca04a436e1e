/*
 * Fills a catalog balloon with one status entry for the regular credits and, during a special
 * period, a second entry for that period's extra credits. Each entry is a BorrowInfo filled from
 * SelmerexManager for the two book types, Picture and Avi, and handed to a freshly instantiated
 * SelmerexStatusElement. The container is cleared on every update, so entries are rebuilt rather
 * than edited. A static instance lets other code call Refresh to rebuild the list, and Refresh
 * does nothing while no balloon exists.
 */
using System;
using JalvaNor.Penguin.App;
using JalvaNor.Penguin.Model.Wapiti;
using JalvaNor.Penguin.Scenes.Selmerex.Status;
using JalvaNor.Penguin.Scenes.General.BackFlip.Holidays;
using JalvaNor.Penguin.Scenes.General.BackFlip.Seasons;
using JalvaNor.Penguin.Scenes.General.Catalog.Scripts;
using JalvaNor.Penguin.Source.Managers;
using JalvaNor.Penguin.UI.Controls;
using JalvaNor.Penguin.UI.Views;
using JalvaNor.Penguin.Util;
using JalvaNor.Platypus.Util;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
    
namespace JalvaNor.Penguin.Scenes.General.Catalog
{
    public class SelmerexStatusBalloon : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake and cleared in OnDestroy; Refresh reaches the live balloon only through
        /// this field.
        /// </summary>
        private static SelmerexStatusBalloon instance;
        
        [SerializeField] private RectTransform contentContainer = null;
        [SerializeField] private RectTransform ignoreDestruction = null;
        [SerializeField] private GameObject dividerPrefab = null;
        [SerializeField] private SelmerexStatusElement elementPrefab = null;
        [SerializeField] HolidayCollection holidayCollection = null;
        [SerializeField] private PenguinButton btnMoreInfo = null;

        private void Awake()
        {
            // A second balloon is only logged, not rejected: it still takes over the static slot
            // below.
            if (instance != null)
            {
                PLog.Error($"[SelmerexStatusBalloon] There already is an instance, this shouldn't happen!");
            }

            instance = this;

            // The more-info button opens the full status view, while the balloon itself shows only
            // the summary entries.
            btnMoreInfo.onClick.AddListener(() =>
            {
                ViewController.Instance.OpenView<SelmerexStatusView>();
            });

            // The first build happens in Awake, so the balloon has content before any Refresh
            // call.
            UpdateStatus();
        }

        private void UpdateStatus()
        {
            // Clearing first keeps repeated refreshes from stacking duplicate entries.
            ClearContainer();

            // Create regular status
            BorrowInfo regularInfo = new BorrowInfo
            {
                HasPb = SelmerexManager.Instance.HasPictureSubscription,
                PbRemainingActivations = SelmerexManager.Instance.GetRemainingCredits(WapitiProduct.WapitiProductBookType.Picture),
                PbMaxActivations = SelmerexManager.Instance.GetMaxCredits(WapitiProduct.WapitiProductBookType.Picture),
                PbValidUntil = SelmerexManager.Instance.HasPictureSubscription ? SelmerexManager.Instance.GetValidUntil(WapitiProduct.WapitiProductBookType.Picture) : DateTime.MinValue,
                
                HasAvi = SelmerexManager.Instance.HasAviSubscription,
                AviRemainingActivations = SelmerexManager.Instance.GetRemainingCredits(WapitiProduct.WapitiProductBookType.Avi),
                AviMaxActivations = SelmerexManager.Instance.GetMaxCredits(WapitiProduct.WapitiProductBookType.Avi),
                AviValidUntil = SelmerexManager.Instance.HasAviSubscription ? SelmerexManager.Instance.GetValidUntil(WapitiProduct.WapitiProductBookType.Avi) : DateTime.MinValue,

                HolidayData = null
            };
            // The regular entry carries no holiday data; a valid-until date of DateTime.MinValue
            // marks a missing subscription, while the credit counts are read whether or not a
            // subscription exists.
            CreateStatusElement(regularInfo);

            // Create special period status
            if (SelmerexManager.Instance.IsSpecialPeriod)
            {
                // The period string picks the holiday whose data is attached to the special entry.
                string period = SelmerexManager.Instance.Period;
                
                // Same fields as the regular entry, but every credit and date query passes true to
                // get the special-period values.
                BorrowInfo specialInfo = new BorrowInfo
                {
                    HasPb = SelmerexManager.Instance.HasPictureSubscription,
                    PbRemainingActivations = SelmerexManager.Instance.GetRemainingCredits(WapitiProduct.WapitiProductBookType.Picture, true),
                    PbMaxActivations = SelmerexManager.Instance.GetMaxCredits(WapitiProduct.WapitiProductBookType.Picture, true),
                    PbValidUntil = SelmerexManager.Instance.HasPictureSubscription ? SelmerexManager.Instance.GetValidUntil(WapitiProduct.WapitiProductBookType.Picture, true) : DateTime.MinValue,
                    
                    HasAvi = SelmerexManager.Instance.HasAviSubscription,
                    AviRemainingActivations = SelmerexManager.Instance.GetRemainingCredits(WapitiProduct.WapitiProductBookType.Avi, true),
                    AviMaxActivations = SelmerexManager.Instance.GetMaxCredits(WapitiProduct.WapitiProductBookType.Avi, true),
                    AviValidUntil = SelmerexManager.Instance.HasAviSubscription ? SelmerexManager.Instance.GetValidUntil(WapitiProduct.WapitiProductBookType.Avi, true) : DateTime.MinValue,

                    HolidayData = holidayCollection.GetHolidayData(HolidayCollection.GetHolidayFromPeriod(period))
                };
                CreateStatusElement(specialInfo);
            }
        }

        private void ClearContainer()
        {
            // The ignoreDestruction transform and the more-info button are passed as exceptions so
            // they survive the clear.
            contentContainer.DestroyAllChildrenBut(ignoreDestruction, btnMoreInfo.transform);
        }

        private void CreateStatusElement(BorrowInfo borrowInfo)
        {
            // Divider
            if (contentContainer.childCount > 1) // if childcount > 1 since 'view all' button child is always there
            {
                // A divider goes in only when the container already holds more than one child, so
                // it separates a new entry from an earlier one rather than leading the list.
                Instantiate(dividerPrefab, contentContainer);
            }

            var element = Instantiate(elementPrefab, contentContainer);
            element.SetData(borrowInfo);
            // The instantiated element is explicitly activated after its data is set.
            element.gameObject.SetActive(true);
        }

        #region Statics

        /// <summary>
        /// Used to programmatically (re)load the current status
        /// </summary>
        public static void Refresh()
        {
            // Calls made before any balloon exists, or after it is destroyed, are silently
            // ignored.
            if (instance != null)
            {
                instance.UpdateStatus();
            }
        }

        #endregion

        private void OnDestroy()
        {
            // Releases the static slot so Refresh stops reaching a destroyed object.
            instance = null;
        }
    }

    /// <summary>
    /// Plain data carrier for one status entry: Pb fields hold the Picture book type, Avi fields
    /// the Avi type, and HolidayData is null for the regular entry.
    /// </summary>
    public class BorrowInfo
    {
        public bool HasPb;
        public int PbRemainingActivations;
        public int PbMaxActivations;
        public DateTime PbValidUntil;

        public bool HasAvi;
        public int AviRemainingActivations;
        public int AviMaxActivations;
        public DateTime AviValidUntil;

        public HolidayData HolidayData;
    }
}
