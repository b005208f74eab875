/*
 * Checks private static helpers through reflection: BuildInClause of the two work order list pages
 * and ToSqlNumber of the dashboard. Both page types run the same theory cases. Those cases expect
 * each number to become a ? marker, with its value appended in order to the caller's parameter
 * list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Primary.ViewModels.WorkOrderManage;
using Wrapper.ViewModels;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The number search of the work order pages: the typed numbers become Oracle IN lists of at
    /// most 1000 markers each (WorkOrderIndexViewModel and WorkOrderMyViewModel.BuildInClause).
    /// </summary>
    public class WorkOrderNumberSearchTests
    {
        /// <summary>
        /// Finds the method as non-public static and invokes it with a null target. If the name or
        /// signature changes, GetMethod returns null and the call fails with an exception.
        /// </summary>
        private static string BuildInClause(Type page, List<string> values, string column, List<object> parameters)
        {
            var method = page.GetMethod("BuildInClause", BindingFlags.NonPublic | BindingFlags.Static);
            return (string)method.Invoke(null, new object[] { values, column, parameters });
        }

        private static List<string> Numbers(int count)
        {
            // Yields WO1 to WOn in order, so the parameter order can be compared directly.
            return Enumerable.Range(1, count).Select(i => "WO" + i).ToList();
        }

        [Theory]
        [InlineData(typeof(WorkOrderIndexViewModel))]
        [InlineData(typeof(WorkOrderMyViewModel))]
        public void MoreThanAThousandNumbersSplitIntoGroupsJoinedByOr(Type page)
        {
            var parameters = new List<object>();
            // 2500 numbers split into groups of 1000, 1000 and 500, hence two or separators.
            var numbers = Numbers(2500);

            string clause = BuildInClause(page, numbers, "w.waybill_num", parameters);

            Assert.Equal(2, clause.Split(" or ").Length - 1);
            Assert.Equal(2500, clause.Count(c => c == '?'));
            // Parameters must be appended in the same order as their markers.
            Assert.Equal(numbers.Cast<object>(), parameters);
        }

        [Theory]
        [InlineData(typeof(WorkOrderIndexViewModel))]
        [InlineData(typeof(WorkOrderMyViewModel))]
        public void NoNumbersMatchNoRow(Type page)
        {
            var parameters = new List<object>();

            string clause = BuildInClause(page, new List<string>(), "w.work_order_num", parameters);

            // An empty list becomes the always-false 1 = 0 and adds no parameters. Trim allows
            // surrounding spaces.
            Assert.Equal("1 = 0", clause.Trim());
            Assert.Empty(parameters);
        }
    }

    /// <summary>
    /// The work order dashboard's agent filter (Wrapper.ViewModels.IndexViewModel): the agent id is
    /// written into the SQL only as a number.
    /// </summary>
    public class WorkOrderDashboardTests
    {
        private static string ToSqlNumber(string value)
        {
            var method = typeof(IndexViewModel).GetMethod("ToSqlNumber", BindingFlags.NonPublic | BindingFlags.Static);
            return (string)method.Invoke(null, new object[] { value });
        }

        [Fact]
        public void AnAgentIdThatIsNoNumberMatchesNoAgent()
        {
            Assert.Equal("42", ToSqlNumber("42"));
            // Text that is not a number becomes the SQL literal NULL, so the filter matches no
            // agent and the text itself never enters the query.
            Assert.Equal("NULL", ToSqlNumber("1 or 1=1"));
        }
    }
}
