/*
 * Computes calendar period boundaries and named relative dates. GetTimeStartByType and
 * GetTimeEndByType take a period name (Week, Month, Season or Year) and a reference DateTime, and
 * return the first or last day of that period. GetTime maps keywords such as LastMonthEnd onto
 * them by first shifting DateTime.Now by one period, and otherwise parses the text exactly.
 * AddWeekdays moves by business days on its own. None of these methods clears the time of day, so
 * each result keeps the hour and minute of its input or of DateTime.Now.
 */
using System;
using System.Globalization;

namespace Core.Utils
{
	public class DateUtils
	{
		/// <summary>
		/// Weeks run Monday to Sunday and seasons are calendar quarters starting in January, April,
		/// July and October; the TimeType match is case-sensitive and any other value, including
		/// null, throws.
		/// </summary>
		public static DateTime GetTimeStartByType(string TimeType, DateTime now)
		{
			switch (TimeType)
			{
				case "Week":
					// Maps each day to its offset from Monday: Monday (1) gives (1+6)%7 = 0 and
					// Sunday (0) gives 6, so a Sunday steps back six days to its Monday.
					return now.AddDays(-(((int)now.DayOfWeek + 6) % 7));
				case "Month":
					return now.AddDays(-now.Day + 1);
				case "Season":
					// Moves back to the quarter's first month: month 5 gives (5-1)%3 = 1, so one
					// month back to April; the next line resets the day to the 1st, which also
					// undoes any day clamping done by AddMonths.
					var firstDayMonth = now.AddMonths((0 - ((now.Month - 1) % 3)));
					return firstDayMonth.AddDays(-firstDayMonth.Day + 1);
				case "Year":
					return now.AddDays(-now.DayOfYear + 1);
			}
			throw new Exception("Invalid TimeType");
		}

		public static DateTime GetTimeEndByType(string timeType, DateTime now)
		{
			switch (timeType)
			{
				case "Week":
					// Days left until Sunday: Monday (1) gives 6 and Sunday (0) gives 0, so a
					// Sunday is its own week end.
					var nowd1 = (7 - (int)now.DayOfWeek) % 7;
					return now.AddDays(nowd1);
				case "Month":
				{
					// Goes to the next month, rewinds to its 1st, then steps back one day; from 31
					// January, AddMonths clamps to the end of February, which still rewinds to 1
					// February and ends on 31 January.
					var firstDayMonth1 = now.AddMonths(1);
					firstDayMonth1 = firstDayMonth1.AddDays(-now.AddMonths(1).Day + 1);
					return firstDayMonth1.AddDays(-1);
				}
				case "Season":
				{
					// Jumps to the quarter's last month: month 5 gives 3 - 1 - 1 = 1, i.e. June;
					// the next lines take 1 July and step back to 30 June.
					var firstDayMonth = now.AddMonths((3 - ((now.Month - 1) % 3) - 1));
					var lastMonth = firstDayMonth.AddMonths(1);
					lastMonth = lastMonth.AddDays(-firstDayMonth.AddMonths(1).Day + 1);
					return lastMonth.AddDays(-1);
				}
				case "Year":
					// One year ahead, minus that date's day of the year, lands on 31 December of
					// the input's year, even from 29 February, which AddYears clamps to 28
					// February.
					var monthAdd1 = now.AddYears(1);
					return monthAdd1.AddDays(-monthAdd1.DayOfYear);
			}
			throw new Exception("Invalid TimeType");
		}

		/// <summary>
		/// Returns null for null input, or for text that neither matches a keyword (case-sensitive)
		/// nor parses with the given format under the invariant culture; keyword results use the
		/// local clock at call time.
		/// </summary>
		public static DateTime? GetTime(string time, string fomart = "yyyy-MM-dd")
		{
			if (time == null) return null;

			if (time.Equals("Today")) return DateTime.Now;
			if (time.Equals("Yesterday")) return DateTime.Now.AddDays(-1);
			if (time.Equals("Tomorrow")) return DateTime.Now.AddDays(+1);
			if (time.Equals("LastWeekToday")) return DateTime.Now.AddDays(-7);
			if (time.Equals("NextWeekToday")) return DateTime.Now.AddDays(+7);
			if (time.Equals("LastMonthToday")) return DateTime.Now.AddMonths(-1);
			if (time.Equals("NextMonthToday")) return DateTime.Now.AddMonths(+1);
			if (time.Equals("LastWeekYesterday")) return DateTime.Now.AddDays(-1).AddDays(-7);
			if (time.Equals("NextWeekYesterday")) return DateTime.Now.AddDays(-1).AddDays(+7);
			if (time.Equals("LastMonthYesterday")) return DateTime.Now.AddDays(-1).AddMonths(-1);
			if (time.Equals("NextMonthYesterday")) return DateTime.Now.AddDays(-1).AddMonths(+1);

			if (time.Equals("MonthFirst")) return GetTimeStartByType("Month", DateTime.Now);
			// The Last and Next variants shift the reference by one period before taking the
			// boundary, so LastMonthFirst is the 1st of the previous month.
			if (time.Equals("LastMonthFirst")) return GetTimeStartByType("Month", DateTime.Now.AddMonths(-1));
			if (time.Equals("NextMonthFirst")) return GetTimeStartByType("Month", DateTime.Now.AddMonths(+1));
			if (time.Equals("MonthEnd")) return GetTimeEndByType("Month", DateTime.Now);
			if (time.Equals("LastMonthEnd")) return GetTimeEndByType("Month", DateTime.Now.AddMonths(-1));
			if (time.Equals("NextMonthEnd")) return GetTimeEndByType("Month", DateTime.Now.AddMonths(+1));

			if (time.Equals("WeekFirst")) return GetTimeStartByType("Week", DateTime.Now);
			if (time.Equals("LastWeekFirst")) return GetTimeStartByType("Week", DateTime.Now.AddDays(-7));
			if (time.Equals("NextWeekFirst")) return GetTimeStartByType("Week", DateTime.Now.AddDays(+7));
			if (time.Equals("WeekEnd")) return GetTimeEndByType("Week", DateTime.Now);
			if (time.Equals("LastWeekEnd")) return GetTimeEndByType("Week", DateTime.Now.AddDays(-7));
			if (time.Equals("NextWeekEnd")) return GetTimeEndByType("Week", DateTime.Now.AddDays(+7));

			if (time.Equals("SeasonFirst")) return GetTimeStartByType("Season", DateTime.Now);
			if (time.Equals("LastSeasonFirst")) return GetTimeStartByType("Season", DateTime.Now.AddMonths(-3));
			if (time.Equals("NextSeasonFirst")) return GetTimeStartByType("Season", DateTime.Now.AddMonths(+3));
			if (time.Equals("SeasonEnd")) return GetTimeEndByType("Season", DateTime.Now);
			if (time.Equals("LastSeasonEnd")) return GetTimeEndByType("Season", DateTime.Now.AddMonths(-3));
			if (time.Equals("NextSeasonEnd")) return GetTimeEndByType("Season", DateTime.Now.AddMonths(+3));

			if (time.Equals("YearFirst")) return GetTimeStartByType("Year", DateTime.Now);
			if (time.Equals("LastYearFirst")) return GetTimeStartByType("Year", DateTime.Now.AddYears(-1));
			if (time.Equals("NextYearFirst")) return GetTimeStartByType("Year", DateTime.Now.AddYears(+1));
			if (time.Equals("YearEnd")) return GetTimeEndByType("Year", DateTime.Now);
			if (time.Equals("LastYearEnd")) return GetTimeEndByType("Year", DateTime.Now.AddYears(-1));
			if (time.Equals("NextYearEnd")) return GetTimeEndByType("Year", DateTime.Now.AddYears(+1));

			try
			{
				DateTime datetime = DateTime.Now;
				// Only text matching fomart exactly is accepted; with the default format, month
				// and day need two digits and the parsed result has midnight as its time.
				if (DateTime.TryParseExact(time, fomart, CultureInfo.InvariantCulture, DateTimeStyles.None, out datetime))
				{
					return datetime;
				}
			}
			catch (Exception) { }
			return null;
		}

		/// <summary>
		/// Steps one day at a time in the direction of the sign and counts only Monday to Friday,
		/// so Friday plus 1 passes Saturday and Sunday and returns Monday; any non-zero count ends
		/// on a weekday, while zero returns the input unchanged, even on a weekend.
		/// </summary>
		public static DateTime AddWeekdays(DateTime time, int days)
		{
			var retdate = time;
			var count = days;
			if (days < 0)
			{
				count = days * -1;
			}
            for (int i = 0; i < count;)
            {
                if (days > 0)
                {
                    retdate = retdate.AddDays(1);
                }
                else if (days < 0)
                {
					retdate = retdate.AddDays(-1);
				}
                if (retdate.DayOfWeek == DayOfWeek.Sunday || retdate.DayOfWeek == DayOfWeek.Saturday)
                {
				}
				else 
				{
					i++;
				}
			}
            return retdate;
		}
	}
}
