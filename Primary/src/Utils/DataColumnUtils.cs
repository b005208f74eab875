using System.Data;

namespace Primary.Utils
{
    /// <summary>
    /// DataColumn 工具类
    /// </summary>
    public class DataColumnUtils
    {
        /// <summary>
        /// A DataColumn made this way has no DataType set, so it is a string column; a default of
        /// true or 0 is stored as text. That matches SelectRoleViewModel reading IsSelected with
        /// ToString and bool.Parse.
        /// </summary>
        public static DataColumn Create(string columnName, object defaultValue)
        {
            DataColumn column = new DataColumn();
            column.ColumnName = columnName;
            column.DefaultValue = defaultValue;
            return column;
        }

        public static DataColumn Create(string columnName)
        {
            DataColumn column = new DataColumn();
            column.ColumnName = columnName;
            return column;
        }

        /// <summary>
        /// NAME: IsSelected Type : bool DefaultValue : 不设置
        /// </summary>
        public static DataColumn IsSelected
        {
            // Each getter builds a new column, because one DataColumn can belong to only one
            // DataTable.
            get
            {
                return Create("IsSelected");
            }
        }

        /// <summary>
        /// NAME: IsSelected Type : bool DefaultValue : true
        /// </summary>
        public static DataColumn IsSelectedDefaultTrue
        {
            get
            {
                return Create("IsSelected", true);
            }
        }

        /// <summary>
        /// NAME: IsSelected Type : bool DefaultValue : false
        /// </summary>
        public static DataColumn IsSelectedDefaultFalse
        {
            get
            {
                return Create("IsSelected", false);
            }
        }

        /// <summary>
        /// NAME: RowStatus Type : int DefaultValue : 0
        /// </summary>
        public static DataColumn RowStatus
        {
            get
            {
                return Create("RowStatus", 0);
            }
        }

        /// <summary>
        /// NAME: CHECK_RESULT Type : int DefaultValue : 0
        /// </summary>
        public static DataColumn CHECK_RESULT
        {
            get
            {
                return Create("CHECK_RESULT", 0);
            }
        }

        /// <summary>
        /// NAME: 	RowResult Type : string	DefaultValue : ""
        /// </summary>
        public static DataColumn RowResult
        {
            get
            {
                return Create("RowResult", "");
            }
        }

        /// <summary>
        /// NAME: 	MapResult Type : string	DefaultValue : "→"
        /// </summary>
        public static DataColumn MapResult
        {
            get
            {
                return Create("MapResult", "→");
            }
        }
    }
}
