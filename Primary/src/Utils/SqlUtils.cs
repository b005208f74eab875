using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Primary.Utils
{
    /// <summary>
    /// Builds the Oracle SQL pieces of the list queries: a row window over a query, and IN / LIKE
    /// conditions over a list of values typed by the user.
    /// </summary>
    public static class SqlUtils
    {
        /// <summary>Oracle takes at most 1000 values in one IN list.</summary>
        private const int InListLimit = 1000;

        /// <summary>
        /// Wraps sql so that it returns only its rows numbered rowsSkipped+1 .. maxRow, in the
        /// query's own order: (100, 0) gives the first 100 rows, (PageArgument.RowsStart,
        /// PageArgument.RowsEnd) the current page. The row number comes back as column ROWNUM_.
        /// A null or empty sql is returned as it is.
        /// </summary>
        public static string ConvertSql(string sql, int maxRow, int rowsSkipped)
        {
            if (string.IsNullOrEmpty(sql))
                return sql;
            return "select * from (select row_.*, rownum rownum_ from (" + sql + ") row_ where rownum <= " + maxRow + ") where rownum_ > " + rowsSkipped;
        }

        /// <summary>
        /// "column in ('a','b') or column in (...)", the values quoted and split into lists of at
        /// most 1000; no values give "column in (null)", which matches nothing.
        /// </summary>
        public static string getOracleSQLIn(this IEnumerable values, string column)
        {
            List<string> quoted = Quote(values).ToList();
            if (quoted.Count == 0)
                return column + " in (null)";
            var parts = new List<string>();
            for (int i = 0; i < quoted.Count; i += InListLimit)
            {
                parts.Add(column + " in (" + string.Join(",", quoted.Skip(i).Take(InListLimit)) + ")");
            }
            return string.Join(" or ", parts);
        }

        /// <summary>
        /// "column like '%a%' or column like '%b%'": a row matches when the column contains any of
        /// the values; no values give "1 = 2", which matches nothing.
        /// </summary>
        public static string getOracleSQLLike(this IEnumerable values, string column)
        {
            var parts = new List<string>();
            foreach (object value in values)
            {
                if (value == null)
                    continue;
                parts.Add(column + " like '%" + value.ToString().Replace("'", "''") + "%'");
            }
            if (parts.Count == 0)
                return "1 = 2";
            return string.Join(" or ", parts);
        }

        private static IEnumerable<string> Quote(IEnumerable values)
        {
            foreach (object value in values)
            {
                if (value == null)
                    continue;
                yield return "'" + value.ToString().Replace("'", "''") + "'";
            }
        }
    }
}
