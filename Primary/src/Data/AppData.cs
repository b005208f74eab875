using Core.Proxy;
using Primary.Models;
using System;
using System.Collections.Generic;
using System.Data;

namespace Primary.Data
{
    /// <summary>
    /// Depots and warehouses by code, for showing a code's name (Utils/CommonUtils). Each list is
    /// read from the backend on first use and kept for the rest of the session.
    /// </summary>
    public class AppData
    {
        private static List<CodeName> _depotList;
        private static List<CodeName> _warehouseList;

        public static List<CodeName> DepotList
        {
            get
            {
                if (_depotList == null)
                    _depotList = Load("select t.code, t.name from t_depot t");
                return _depotList;
            }
        }

        public static List<CodeName> WarehouseList
        {
            get
            {
                if (_warehouseList == null)
                    _warehouseList = Load("select t.code, t.name from t_warehouse t");
                return _warehouseList;
            }
        }

        private static List<CodeName> Load(string sql)
        {
            var list = new List<CodeName>();
            DataTable dataTable = DataRequest.Query(sql);
            if (dataTable == null)
                return list;
            foreach (DataRow row in dataTable.Rows)
            {
                list.Add(new CodeName
                {
                    code = Converter.Convert<String>(row["CODE"]),
                    name = Converter.Convert<String>(row["NAME"])
                });
            }
            return list;
        }
    }
}
