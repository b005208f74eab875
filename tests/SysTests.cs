/*
 * Checks the SYS.Utils date helpers and the IsSelected column definition of DataColumnUtils. The
 * date tests pin down the period bounds for Season, Week and Month, exact-format parsing, and
 * weekday arithmetic that steps over weekends.
 */
using System;
using System.Data;
using Core.Utils;
using SYS.Utils;
using Xunit;

namespace Tests
{
    public class SysDateUtilsTests
    {
        [Fact]
        public void SeasonRunsFromTheQuartersFirstDayToItsLastDay()
        {
            var may = new DateTime(2024, 5, 31, 9, 30, 0);
            // A May timestamp falls in the April-to-June quarter. Start and end are that quarter's
            // first and last days, and the time of day 9:30 is kept.
            Assert.Equal(new DateTime(2024, 4, 1, 9, 30, 0), DateUtils.GetTimeStartByType("Season", may));
            Assert.Equal(new DateTime(2024, 6, 30, 9, 30, 0), DateUtils.GetTimeEndByType("Season", may));
        }

        [Fact]
        public void WeekRunsMondayToSundayAndMonthEndHandlesShortMonths()
        {
            var sunday = new DateTime(2024, 3, 10);
            // Weeks start on Monday, so a Sunday's week began six days earlier and ends on that
            // Sunday itself.
            Assert.Equal(new DateTime(2024, 3, 4), DateUtils.GetTimeStartByType("Week", sunday));
            Assert.Equal(sunday, DateUtils.GetTimeEndByType("Week", sunday));
            Assert.Equal(new DateTime(2024, 1, 31), DateUtils.GetTimeEndByType("Month", new DateTime(2024, 1, 31)));
            // A date already on the 31st maps to itself, and a leap-year February ends on the
            // 29th.
            Assert.Equal(new DateTime(2024, 2, 29), DateUtils.GetTimeEndByType("Month", new DateTime(2024, 2, 10)));
        }

        [Fact]
        public void UnknownPeriodTypeThrows()
        {
            // Assert.Throws demands the exact type, so an unknown period must raise the base
            // Exception, not a subclass.
            Assert.Throws<Exception>(() => DateUtils.GetTimeStartByType("Day", DateTime.Now));
        }

        [Fact]
        public void GetTimeParsesTheExactFormatAndGivesNullOtherwise()
        {
            Assert.Equal(new DateTime(2024, 2, 29), DateUtils.GetTime("2024-02-29"));
            // Only the dash-separated year-month-day form is expected to parse. A dotted day-first
            // form and null both give null.
            Assert.Null(DateUtils.GetTime("29.02.2024"));
            Assert.Null(DateUtils.GetTime(null));
        }

        [Fact]
        public void AddWeekdaysSkipsWeekendsBothWays()
        {
            var friday = new DateTime(2024, 3, 8);
            // One weekday after a Friday is the next Monday, and one weekday back from that Monday
            // is the Friday.
            Assert.Equal(new DateTime(2024, 3, 11), DateUtils.AddWeekdays(friday, 1));
            Assert.Equal(new DateTime(2024, 3, 8), DateUtils.AddWeekdays(new DateTime(2024, 3, 11), -1));
        }
    }

    public class SysDataColumnUtilsTests
    {
        [Fact]
        public void NewRowsReadAsUnselectedTheWayTheListsDeleteReadsThem()
        {
            // The list view models pick rows to delete by bool.Parse(row["IsSelected"].ToString()).
            var table = new DataTable();
            table.Columns.Add("ID");
            // This column definition is expected to give new rows a default that bool.Parse reads
            // as false.
            table.Columns.Add(DataColumnUtils.IsSelectedDefaultFalse);
            var row = table.NewRow();
            table.Rows.Add(row);
            Assert.False(bool.Parse(row["IsSelected"].ToString()));
        }
    }
}
