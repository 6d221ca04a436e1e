/*
 * An asset listing HolidayData entries, with lookup by holiday and a mapping from period strings
 * to Holiday values.
 */
using JalvaNor.Penguin.Scenes.General.BackFlip.Holidays;
using System.Collections.Generic;
using UnityEngine;

namespace JalvaNor.Penguin.Scenes.General.BackFlip.Seasons
{
	[CreateAssetMenu(fileName = "HolidayCollection", menuName = "Holidays/Collection", order = 0)]
	public class HolidayCollection : ScriptableObject
	{
		[SerializeField] private List<HolidayData> holidays;

		/// <summary>
		/// Returns the first entry whose Holiday matches, or null when none does.
		/// </summary>
		public HolidayData GetHolidayData(Holiday holiday)
		{
			return holidays.Find(data => data.Holiday == holiday);
		}

		public static Holiday GetHolidayFromPeriod(string selmerexPeriod)
		{
			// Matching is exact and case-sensitive. "fall" gives Autumn, and any other string,
			// including null, gives Unknown.
			switch (selmerexPeriod)
			{
				case "spring":
					return Holiday.Spring;
				case "easter":
					return Holiday.Easter;
				case "summer":
					return Holiday.Summer;
				case "fall":
					return Holiday.Autumn;
				case "christmas":
					return Holiday.Christmas;
				default:
					return Holiday.Unknown;
			}
		}
	}
}
