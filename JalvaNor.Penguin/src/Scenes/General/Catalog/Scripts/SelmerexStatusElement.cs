/*
 * Fills a credit status panel from a BorrowInfo: a main line with combined remaining and maximum
 * activations, plus one line each for the PB and AVI credits. The main line and all icon tints
 * come from the holiday data when present, otherwise from the configured colors. A credit type the
 * borrower lacks then gets the inactive tint and the localized none text, overriding the earlier
 * tint.
 */
using JalvaNor.Penguin.Scenes.General.Catalog.Search;
using JalvaNor.Penguin.Source.Util;
using JalvaNor.Platypus.Localisation;
using JalvaNor.Platypus.Util;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace JalvaNor.Penguin.Scenes.General.Catalog.Scripts
{
    public class SelmerexStatusElement : MonoBehaviour
    {
        [Header("Bib")]
        [SerializeField]
        private Image bibIcon;
        [SerializeField]
        private TextMeshProUGUI bibMainLabel;
        [SerializeField]
        private TextMeshProUGUI bibSubLabel;
        [SerializeField]
        private ColorReference selmerexColor;
        
        [Header("PB")]
        [SerializeField]
        private Image pbIcon;
        [SerializeField]
        private TextMeshProUGUI pbLabel;
        [SerializeField]
        private ColorReference pbColor;
        
        [Header("Avi")]
        [SerializeField]
        private Image aviIcon;
        [SerializeField]
        private TextMeshProUGUI aviLabel;
        [SerializeField]
        private ColorReference aviColor;

        [Header("Other references")]
        [SerializeField]
        private ColorReference inactiveColor;

        public void SetData(BorrowInfo borrowInfo)
        {
            if (borrowInfo.HolidayData != null)
            {
                // The total sums both credit types. For example, 2 of 5 PB and 1 of 3 AVI
                // remaining gives 3 and 8 as the format arguments that follow the holiday name.
                bibMainLabel.text = string.Format(LanguageManager.Instance.GetLocalisedString("catalog.credits.remaining_total"), borrowInfo.HolidayData.LocalizedName, borrowInfo.PbRemainingActivations + borrowInfo.AviRemainingActivations, borrowInfo.PbMaxActivations + borrowInfo.AviMaxActivations);
                // The sub label is cleared in both branches.
                bibSubLabel.text = null;
                
                bibIcon.sprite = borrowInfo.HolidayData.Icon;
                bibIcon.color = borrowInfo.HolidayData.Color;
                bibMainLabel.color = borrowInfo.HolidayData.Color;
                bibSubLabel.color = borrowInfo.HolidayData.Color;
                pbIcon.color = borrowInfo.HolidayData.Color;
                aviIcon.color = borrowInfo.HolidayData.Color;
            }
            else
            {
                // Same total as above, with the localized bib name in place of the holiday name.
                bibMainLabel.text = string.Format(LanguageManager.Instance.GetLocalisedString("catalog.credits.remaining_total"), LanguageManager.Instance.GetLocalisedString("catalog.credits.bib"), borrowInfo.PbRemainingActivations + borrowInfo.AviRemainingActivations, borrowInfo.PbMaxActivations + borrowInfo.AviMaxActivations);
                bibSubLabel.text = null;
                
                // The icon sprite is only assigned in the holiday branch, so here the icon keeps
                // whatever sprite it already has.
                bibIcon.color = selmerexColor;
                bibMainLabel.color = selmerexColor;
                bibSubLabel.color = selmerexColor;
                pbIcon.color = pbColor;
                aviIcon.color = aviColor;
            }
            
            if (borrowInfo.HasPb)
            {
                // Arguments are the remaining and maximum PB activations, then the validity end
                // date formatted for display.
                pbLabel.text = string.Format(LanguageManager.Instance.GetLocalisedString("catalog.credits.remaining_pb"), borrowInfo.PbRemainingActivations, borrowInfo.PbMaxActivations, FormatUtil.ParseToPresentableDate(borrowInfo.PbValidUntil));
            }
            else
            {
                // Replaces the tint set above, so a missing credit type always looks inactive.
                pbIcon.color = inactiveColor;
                pbLabel.text = LanguageManager.Instance.GetLocalisedString("catalog.credits.none");
            }

            if (borrowInfo.HasAvi)
            {
                aviLabel.text = string.Format(LanguageManager.Instance.GetLocalisedString("catalog.credits.remaining_avi"), borrowInfo.AviRemainingActivations, borrowInfo.AviMaxActivations, FormatUtil.ParseToPresentableDate(borrowInfo.AviValidUntil));
            }
            else
            {
                aviIcon.color = inactiveColor;
                aviLabel.text = LanguageManager.Instance.GetLocalisedString("catalog.credits.none");
            }
        }
    }
}
