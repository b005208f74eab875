using System.Data;

namespace LineSetting.Utils
{
    /// <summary>
    /// DataColumn 工具类：查询结果附加的列，每次读取都新建一列（一列只能属于一个 DataTable）
    /// </summary>
    public class DataColumnUtils
    {
        public static DataColumn Create(string columnName, object defaultValue)
        {
            DataColumn column = new DataColumn();
            column.ColumnName = columnName;
            column.DefaultValue = defaultValue;
            return column;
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
        /// NAME: MapResult Type : string DefaultValue : "→"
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
