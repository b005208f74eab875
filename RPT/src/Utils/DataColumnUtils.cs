/*
 * Makes DataColumns with a name and a default value; IsSelectedDefaultFalse gives the IsSelected
 * tick column, whose rows start unticked.
 */
using System.Data;

namespace RPT.Utils
{
    public class DataColumnUtils
    {
        public static DataColumn Create(string columnName, object defaultValue)
        {
            return new DataColumn()
            {
                ColumnName = columnName,
                DefaultValue = defaultValue
            };
        }

        public static DataColumn IsSelectedDefaultFalse
        {
            // Each read builds a new column, since one DataColumn can belong to only one table.
            get { return DataColumnUtils.Create("IsSelected", false); }
        }
    }
}
