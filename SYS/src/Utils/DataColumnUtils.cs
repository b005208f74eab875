/*
 * Builds preconfigured DataColumn instances by name, optionally with a default value, for adding
 * selection, status and result columns to DataTables.
 */
using System.Data;

namespace SYS.Utils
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
		public static DataColumn Create(string columnName)
		{
			return new DataColumn()
			{
				ColumnName = columnName
			};
		}

		/// <summary>
		/// Each getter creates a new column on every access, so one property can be added to
		/// several tables; the three IsSelected variants share a column name, so a table can hold
		/// only one of them.
		/// </summary>
		public static DataColumn IsSelected
		{
			get { return DataColumnUtils.Create("IsSelected"); }
		}

		public static DataColumn IsSelectedDefaultTrue
		{
			get { return DataColumnUtils.Create("IsSelected", true); }
		}

		public static DataColumn IsSelectedDefaultFalse
		{
			get { return DataColumnUtils.Create("IsSelected", false); }
		}

		public static DataColumn RowStatus
		{
			get { return DataColumnUtils.Create("RowStatus", 0); }
		}

		public static DataColumn CHECK_RESULT
		{
			get { return DataColumnUtils.Create("CHECK_RESULT", 0); }
		}

		public static DataColumn RowResult
		{
			get { return DataColumnUtils.Create("RowResult", ""); }
		}

		public static DataColumn MapResult
		{
			get { return DataColumnUtils.Create("MapResult", "→"); }
		}
	}
}
