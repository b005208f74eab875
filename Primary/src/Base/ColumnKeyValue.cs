namespace Primary.Base
{
    /// <summary>
    /// A column of DataGridExt: the text shown (ColumnName, the header and the search choice's
    /// label) and the data column it binds (ColumnText, the search choice's value). ColumnWidth 0
    /// leaves the column out of the grid (a search choice only), -1 fills the remaining width.
    /// </summary>
    public class ColumnKeyValue
    {
        public ColumnKeyValue(string columnName, string columnText)
            : this(columnName, columnText, -1)
        {
        }

        public ColumnKeyValue(string columnName, string columnText, int columnWidth)
        {
            ColumnName = columnName;
            ColumnText = columnText;
            ColumnWidth = columnWidth;
        }

        public string ColumnName { get; set; }

        public string ColumnText { get; set; }

        public int ColumnWidth { get; set; }
    }
}
