using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using Core.Proxy;

namespace Primary.ViewModels.FM
{
    /// <summary>
    /// Moves imported bill lines between a DataTable and typed lists: a column fills the property
    /// of the same name, and a list becomes a table with one column per public property.
    /// </summary>
    public static class NPOIHelper
    {
        /// <summary>
        /// One T per row from startRow on. A property fills from the column of its name (case
        /// ignored); a property the table lacks, or
        /// an empty cell of a non-nullable property, stays at its default.
        /// </summary>
        public static List<T> DataTableToList<T>(DataTable table, int startRow) where T : new()
        {
            List<T> list = new List<T>();
            if (table == null)
            {
                return list;
            }
            PropertyInfo[] props = typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance);
            for (int i = startRow; i < table.Rows.Count; i++)
            {
                DataRow row = table.Rows[i];
                T item = new T();
                foreach (PropertyInfo prop in props)
                {
                    if (!prop.CanWrite || !table.Columns.Contains(prop.Name))
                    {
                        continue;
                    }
                    object value = Converter.Convert(row[prop.Name], prop.PropertyType);
                    if (value != DBNull.Value)
                    {
                        prop.SetValue(item, value, null);
                    }
                }
                list.Add(item);
            }
            return list;
        }

        /// <summary>
        /// A table with one column per public property of T (nullable types as their underlying
        /// type) and one row per item; a null value is stored as DBNull.
        /// </summary>
        public static DataTable ToDataTableTow<T>(List<T> list)
        {
            DataTable table = new DataTable();
            PropertyInfo[] props = typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance);
            foreach (PropertyInfo prop in props)
            {
                table.Columns.Add(prop.Name, Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType);
            }
            if (list == null)
            {
                return table;
            }
            foreach (T item in list)
            {
                DataRow row = table.NewRow();
                foreach (PropertyInfo prop in props)
                {
                    row[prop.Name] = prop.GetValue(item, null) ?? DBNull.Value;
                }
                table.Rows.Add(row);
            }
            return table;
        }
    }
}
