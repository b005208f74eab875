namespace Primary.Utils
{
    /// <summary>
    /// The row window of the paged list queries, passed to SqlUtils.ConvertSql: a new query
    /// takes rows 1..RowsStart (RowsEnd 0); the next page moves RowsEnd to the old RowsStart and
    /// RowsStart further on.
    /// </summary>
    public class PageArgument
    {
        /// <summary>The last row number the query returns.</summary>
        public static int RowsStart { get; set; }

        /// <summary>The number of rows skipped before the window.</summary>
        public static int RowsEnd { get; set; }
    }
}
