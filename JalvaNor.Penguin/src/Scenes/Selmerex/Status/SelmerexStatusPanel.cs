/*
 * Fills a status panel for the current user's selmerex account with data read from UserManager,
 * SelmerexManager and LibraryDataManager. The account gives the nickname and email.
 * SelmerexManager gives the credit limits, the special-period flag and period, the subscription
 * flags, the memberships and the error codes. LibraryDataManager turns library ids into display
 * names. The picture and avi sections run the same steps in turn: clear the container, then either
 * colour the counters and add one entry per membership, or grey them out and show an error
 * message. The holiday colouring has to run before these sections, because a missing subscription
 * overwrites those colours with grey.
 */
using System.Collections.Generic;
using JalvaNor.Penguin.Model.Wapiti;
using JalvaNor.Penguin.Source.Managers;
using JalvaNor.Penguin.UI.Controls;
using JalvaNor.Penguin.Util;
using JalvaNor.Platypus.Localisation;
using JalvaNor.Platypus.Util;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace JalvaNor.Penguin.Scenes.Selmerex.Status
{
	/// <summary>
	/// Shows the selmerex account's name, its borrowing allowances per book type (normal and
	/// holiday), and its libraries. Everything is filled once, in Awake.
	/// </summary>
	public class SelmerexStatusPanel : MonoBehaviour
	{
		/// <summary>
		/// This is the only localisation key kept as a constant; every other key is written inline
		/// where it is used.
		/// </summary>
		private const string KEY_HOLIDAY = "selmerex.status.borrow.holiday";

		/// <summary>
		/// Awake dereferences these serialized fields with no null checks, so each one it uses must
		/// be assigned in the Inspector.
		/// </summary>
		[Header("User data")]
		[SerializeField]
		private TextMeshProUGUI nameLabel;

		[SerializeField]
		private TextMeshProUGUI emailLabel;

		[Header("Counters")]
		[SerializeField]
		private RectTransform countDefaultBox;

		[SerializeField]
		private RectTransform countPeriodBox;

		/// <summary>
		/// Written only during a special period; otherwise it keeps whatever text the prefab gave
		/// it.
		/// </summary>
		[SerializeField]
		private TextMeshProUGUI periodDescriptionLabel;

		/// <summary>
		/// The Default labels hold the limits read with periodSpecific false, and the Period labels
		/// hold the period-specific limits.
		/// </summary>
		[SerializeField]
		private TextMeshProUGUI totalCountDefaultLabel;

		[SerializeField]
		private TextMeshProUGUI totalCountPeriodLabel;

		[SerializeField]
		private TextMeshProUGUI pictureCountDefaultLabel;

		[SerializeField]
		private TextMeshProUGUI pictureCountPeriodLabel;

		[SerializeField]
		private TextMeshProUGUI aviCountDefaultLabel;

		[SerializeField]
		private TextMeshProUGUI aviCountPeriodLabel;

		[Header("Icons")]
		[SerializeField]
		private Image defaultPictureImage;

		[SerializeField]
		private Image defaultAviImage;

		/// <summary>
		/// Takes the holiday colour but belongs to neither book type, so neither no-subscription
		/// branch greys it.
		/// </summary>
		[SerializeField]
		private Image periodTotalImage;

		[SerializeField]
		private Image periodPictureImage;

		[SerializeField]
		private Image periodAviImage;

		[Header("Bib overview")]
		[SerializeField]
		private RectTransform pictureLibrariesContainer;

		[SerializeField]
		private TextMeshProUGUI noPictureSubscriptionLabel;

		[SerializeField]
		private RectTransform aviLibrariesContainer;

		[SerializeField]
		private TextMeshProUGUI noAviSubscriptionLabel;

		[Header("Prefabs")]
		[SerializeField]
		private LibraryListEntry libraryListEntryPrefab;

		[Header("Project references")]
		[SerializeField]
		private ColorReference pictureColor;

		[SerializeField]
		private ColorReference aviColor;

		[SerializeField]
		private ColorReference noSubscriptionColor;

		[SerializeField]
		private Penguin.Scenes.General.BackFlip.Seasons.HolidayCollection holidayCollection;

		private void Awake()
		{
			// CurrentUser is used without a check, so it must be non-null by the time this
			// component awakes.
			WapitiAccount account = UserManager.Instance.CurrentUser.GetAccount("selmerex");
			// With no selmerex account, nothing below runs and the prefab's labels stay as they are.
			if (account == null)
			{
				PLog.Error("[SelmerexStatusPanel] Awake - Current user has no selmerex account!");
				return;
			}
			nameLabel.text = account.GetData("nickname");
			// A missing email contact shows as "(-)", so the label keeps its bracketed form in
			// both cases.
			WapitiContact contact = account.GetContact("email");
			if (contact != null)
			{
				emailLabel.text = "(" + contact.Value + ")";
			}
			else
			{
				emailLabel.text = "(-)";
			}
			// The total is the sum of both types. For example, 3 picture credits and 2 avi credits
			// show as 5.
			totalCountDefaultLabel.text = (SelmerexManager.Instance.GetMaxCredits(WapitiProduct.WapitiProductBookType.Picture, periodSpecific: false) + SelmerexManager.Instance.GetMaxCredits(WapitiProduct.WapitiProductBookType.Avi, periodSpecific: false)).ToString();
			// The period totals are computed even outside a special period; in that case the box
			// that shows them is hidden below.
			totalCountPeriodLabel.text = (SelmerexManager.Instance.GetMaxCredits(WapitiProduct.WapitiProductBookType.Picture, periodSpecific: true) + SelmerexManager.Instance.GetMaxCredits(WapitiProduct.WapitiProductBookType.Avi, periodSpecific: true)).ToString();
			pictureCountDefaultLabel.text = SelmerexManager.Instance.GetMaxCredits(WapitiProduct.WapitiProductBookType.Picture, periodSpecific: false).ToString();
			pictureCountPeriodLabel.text = SelmerexManager.Instance.GetMaxCredits(WapitiProduct.WapitiProductBookType.Picture, periodSpecific: true).ToString();
			aviCountDefaultLabel.text = SelmerexManager.Instance.GetMaxCredits(WapitiProduct.WapitiProductBookType.Avi, periodSpecific: false).ToString();
			aviCountPeriodLabel.text = SelmerexManager.Instance.GetMaxCredits(WapitiProduct.WapitiProductBookType.Avi, periodSpecific: true).ToString();
			// The holiday box is shown only during a special period, and its icons and numbers
			// take the holiday's colour.
			if (SelmerexManager.Instance.IsSpecialPeriod)
			{
				// holidayData is used without a null check, so every period that can be special
				// needs an entry in holidayCollection or this throws.
				Penguin.Scenes.General.BackFlip.Holidays.Holiday holidayFromPeriod = Penguin.Scenes.General.BackFlip.Seasons.HolidayCollection.GetHolidayFromPeriod(SelmerexManager.Instance.Period);
				Penguin.Scenes.General.BackFlip.Holidays.HolidayData holidayData = holidayCollection.GetHolidayData(holidayFromPeriod);
				// The localised string needs a {0} placeholder for the holiday name.
				periodDescriptionLabel.text = string.Format(LanguageManager.Instance.GetLocalisedString(KEY_HOLIDAY), holidayData.LocalizedName);
				periodTotalImage.color = holidayData.Color;
				periodPictureImage.color = holidayData.Color;
				periodAviImage.color = holidayData.Color;
				// Only the per-type period counts are tinted; totalCountPeriodLabel keeps the
				// colour the prefab gave it.
				pictureCountPeriodLabel.color = holidayData.Color;
				aviCountPeriodLabel.color = holidayData.Color;
				countPeriodBox.gameObject.SetActive(value: true);
			}
			else
			{
				countPeriodBox.gameObject.SetActive(value: false);
			}
			// Cleared before filling, so opening the panel again does not stack entries.
			pictureLibrariesContainer.transform.DestroyAllChildren();
			// This flag chooses between listing the memberships and explaining why there are none.
			if (SelmerexManager.Instance.HasPictureSubscription)
			{
				defaultPictureImage.color = pictureColor.Value;
				pictureCountDefaultLabel.color = pictureColor.Value;
				noPictureSubscriptionLabel.gameObject.SetActive(value: false);
				// Keys are library ids and values are the numbers passed to each entry, and
				// entries appear in the dictionary's enumeration order.
				Dictionary<string, int> pictureMemberships = SelmerexManager.Instance.GetPictureMemberships();
				foreach (string libraryId in pictureMemberships.Keys)
				{
					// Library data is loaded and unloaded for each key. Anything GetLibraryName
					// keeps depends on that pairing.
					LibraryDataManager.Instance.Load();
					string libraryName = LibraryDataManager.Instance.GetLibraryName(libraryId);
					LibraryDataManager.Instance.Unload();
					// Libraries without a known name still get an entry, under a generic label.
					if (libraryName == null)
					{
						// The same fallback key serves both the picture and the avi lists.
						libraryName = LanguageManager.Instance.GetLocalisedString("selmerex.status.unknown_library");
					}
					// worldPositionStays false makes the entry take the container's layout rather
					// than keep its prefab world position.
					Object.Instantiate(libraryListEntryPrefab, pictureLibrariesContainer, worldPositionStays: false).SetText(libraryName, pictureMemberships[libraryId]);
				}
			}
			else
			{
				// Without a subscription, the picture icons and counts turn grey, including the
				// holiday ones, because the branch above may have given them the holiday colour.
				defaultPictureImage.color = noSubscriptionColor.Value;
				// The period icon and count are greyed here even when no special period is active,
				// which is harmless because their box is then hidden.
				periodPictureImage.color = noSubscriptionColor.Value;
				pictureCountDefaultLabel.color = noSubscriptionColor.Value;
				pictureCountPeriodLabel.color = noSubscriptionColor.Value;
				noPictureSubscriptionLabel.gameObject.SetActive(value: true);
				// Any error not listed here falls through to the generic unknown message.
				if (SelmerexManager.Instance.SelmerexPictureDefaultError.Equals(Penguin.Services.ServiceError.SELMEREX_NO_LIBRARIES))
				{
					noPictureSubscriptionLabel.SetText(LanguageManager.Instance.GetLocalisedString("selmerex.status.error.no_libraries_picture"));
				}
				else if (SelmerexManager.Instance.SelmerexPictureDefaultError.Equals(Penguin.Services.ServiceError.SELMEREX_NO_PROVISIONING))
				{
					noPictureSubscriptionLabel.SetText(LanguageManager.Instance.GetLocalisedString("selmerex.status.error.no_provisioning_picture"));
				}
				else if (SelmerexManager.Instance.SelmerexPictureDefaultError.Equals(Penguin.Services.ServiceError.SELMEREX_NO_VALIDATION))
				{
					noPictureSubscriptionLabel.SetText(LanguageManager.Instance.GetLocalisedString("selmerex.status.error.no_validation_picture"));
				}
				else if (SelmerexManager.Instance.SelmerexPictureDefaultError.Equals(Penguin.Services.ServiceError.SELMEREX_NO_SUBSCRIPTION))
				{
					// Both book types share the no_subscription key, while the other three
					// messages have separate _picture and _avi keys.
					noPictureSubscriptionLabel.SetText(LanguageManager.Instance.GetLocalisedString("selmerex.status.error.no_subscription"));
				}
				else
				{
					noPictureSubscriptionLabel.SetText(LanguageManager.Instance.GetLocalisedString("selmerex.status.error.unknown"));
				}
			}
			// The avi section mirrors the picture section, with avi keys and colours.
			aviLibrariesContainer.transform.DestroyAllChildren();
			// This flag is checked on its own, so the picture and avi sections can end in
			// different states, for example a picture list shown beside an avi error.
			if (SelmerexManager.Instance.HasAviSubscription)
			{
				defaultAviImage.color = aviColor.Value;
				aviCountDefaultLabel.color = aviColor.Value;
				noAviSubscriptionLabel.gameObject.SetActive(value: false);
				// Same shape as the picture memberships: library id to the number shown on each
				// entry.
				Dictionary<string, int> aviMemberships = SelmerexManager.Instance.GetAviMemberships();
				foreach (string libraryId in aviMemberships.Keys)
				{
					// This loads and unloads per key, as in the picture loop.
					LibraryDataManager.Instance.Load();
					string libraryName = LibraryDataManager.Instance.GetLibraryName(libraryId);
					LibraryDataManager.Instance.Unload();
					if (libraryName == null)
					{
						libraryName = LanguageManager.Instance.GetLocalisedString("selmerex.status.unknown_library");
					}
					// Entries go into the avi container, which was cleared above.
					Object.Instantiate(libraryListEntryPrefab, aviLibrariesContainer, worldPositionStays: false).SetText(libraryName, aviMemberships[libraryId]);
				}
			}
			else
			{
				// Grey replaces the avi colour and also any holiday colour given to periodAviImage
				// and aviCountPeriodLabel earlier in Awake.
				defaultAviImage.color = noSubscriptionColor.Value;
				periodAviImage.color = noSubscriptionColor.Value;
				aviCountDefaultLabel.color = noSubscriptionColor.Value;
				aviCountPeriodLabel.color = noSubscriptionColor.Value;
				noAviSubscriptionLabel.gameObject.SetActive(value: true);
				// The error codes are checked in the same order as in the picture section, and the
				// avi-specific keys are used for the first three.
				if (SelmerexManager.Instance.SelmerexAviDefaultError.Equals(Penguin.Services.ServiceError.SELMEREX_NO_LIBRARIES))
				{
					noAviSubscriptionLabel.SetText(LanguageManager.Instance.GetLocalisedString("selmerex.status.error.no_libraries_avi"));
				}
				else if (SelmerexManager.Instance.SelmerexAviDefaultError.Equals(Penguin.Services.ServiceError.SELMEREX_NO_PROVISIONING))
				{
					noAviSubscriptionLabel.SetText(LanguageManager.Instance.GetLocalisedString("selmerex.status.error.no_provisioning_avi"));
				}
				else if (SelmerexManager.Instance.SelmerexAviDefaultError.Equals(Penguin.Services.ServiceError.SELMEREX_NO_VALIDATION))
				{
					noAviSubscriptionLabel.SetText(LanguageManager.Instance.GetLocalisedString("selmerex.status.error.no_validation_avi"));
				}
				else if (SelmerexManager.Instance.SelmerexAviDefaultError.Equals(Penguin.Services.ServiceError.SELMEREX_NO_SUBSCRIPTION))
				{
					noAviSubscriptionLabel.SetText(LanguageManager.Instance.GetLocalisedString("selmerex.status.error.no_subscription"));
				}
				else
				{
					// Any code not matched above, whatever its value, shows the shared unknown
					// message.
					noAviSubscriptionLabel.SetText(LanguageManager.Instance.GetLocalisedString("selmerex.status.error.unknown"));
				}
			}
		}
	}
}
