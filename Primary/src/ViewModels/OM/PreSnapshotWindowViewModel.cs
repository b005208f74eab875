/*
 * Shows a pre-snapshot of an order. The caller puts JSON for one or more snapshot objects into
 * SnapShotString, and LoadedCommand parses it into SnapShot objects. DataHelper.GetDataTable then
 * turns these into a table with upper-case column names, and client, manager, service-user and
 * service-provider name columns are added. The names come from two database lookups keyed on the
 * first row's CLIENTID and SERVICETYPEID, and only that row is filled. The finished table is
 * published through DataList.
 */
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Newtonsoft.Json;
using Primary.Utils;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows;

namespace Primary.ViewModels.OM
{
    public class PreSnapshotWindowViewModel : NotificationObject
    {
        public DelegateCommand LoadedCommand { get; set; }

        private DataTable _dataList;
        public DataTable DataList
        {
            get
            {
                return _dataList;
            }
            set
            {
                _dataList = value;
                RaisePropertyChanged("DataList");
            }
        }

        /// <summary>
        /// Property names and types become the table's columns, upper-cased by GetDataTable, so
        /// clientId is read later as "CLIENTID" and serviceTypeId as "SERVICETYPEID".
        /// </summary>
        public class SnapShot
        {
            public int id { get; set; }
            public int orderId { get; set; }
            public int clientId { get; set; }
            public string expressModelCode { get; set; }
            public int cargoType { get; set; }
            public double weight { get; set; }
            public string des { get; set; }
            public string receiverName { get; set; }
            public string receiverAddr { get; set; }
            public string receiverCity { get; set; }
            public string receiverPostcode { get; set; }
            public string receiverProvince { get; set; }
            public string receiverCountry { get; set; }
            public string receiverPhone { get; set; }
            public string receiverSms { get; set; }
            public string waybillNum { get; set; }
            public string referNum { get; set; }
            public string transferNum { get; set; }
            public int pieces { get; set; }
            public string source { get; set; }
            public string createUser { get; set; }
            public string createDate { get; set; }
            public string modifyUser { get; set; }
            public string modifyDate { get; set; }
            public int status { get; set; }
            public string trackingNetwork { get; set; }
            public int serviceTypeId { get; set; }
        }

        private string _SnapShotString;
        public string SnapShotString
        {
            get
            {
                return this._SnapShotString;
            }
            set
            {
                _SnapShotString = value;
                RaisePropertyChanged("SnapShotString");
            }
        }

        public PreSnapshotWindowViewModel()
        {
            LoadedCommand = new DelegateCommand(Loaded);
        }

        /// <summary>
        /// Does nothing when SnapShotString is null or empty, so DataList keeps its previous value.
        /// </summary>
        private void Loaded()
        {
            List<SnapShot> list = new List<SnapShot>();
            if (!string.IsNullOrEmpty(SnapShotString))
            {
                try
                {
                    // Wrapping the text in brackets lets it hold either one object or several
                    // comma-separated objects; both parse as a JSON array.
                    list = JsonConvert.DeserializeObject<List<SnapShot>>("[" + SnapShotString + "]");
                    DataTable dt = DataHelper.GetDataTable<SnapShot>(list);
                    dt.Columns.Add("CLIENT_NAME", typeof(string));
                    dt.Columns.Add("MANAGER_NAME", typeof(string));
                    dt.Columns.Add("SERVICE_USER_NAME", typeof(string));
                    dt.Columns.Add("SERVICETYPENAME", typeof(string));
                    dt.Columns.Add(DataColumnUtils.IsSelectedDefaultFalse);
                    // If the table has no rows, dr stays a new row that is never added to it, so
                    // the lookups still run but their results are not shown.
                    DataRow dr = dt.NewRow();
                    if (dt.Rows.Count >= 1)
                    {
                        dr = dt.Rows[0];
                    }
                    Dictionary<string, object> dic = new Dictionary<string, object>();
                    // Clients whose feature is "test" (in any case) are left out; when no client
                    // row is returned, the client columns are left empty.
                    dic = Core.Proxy.DataRequest.QueryDictionary("select  t.name,t.MANAGER_NAME,t.SERVICE_USER_NAME from (select * from t_client c where upper( c.feature)!=upper( 'test') or c.feature is null) t where t.id = " + Core.Proxy.Converter.Convert<int?>(dr["CLIENTID"]));
                    if (dic != null && dic.ContainsKey("NAME"))
                    {
                        dr["CLIENT_NAME"] = Core.Proxy.Converter.Convert<string>(dic["NAME"]);
                        dr["MANAGER_NAME"] = Core.Proxy.Converter.Convert<string>(dic["MANAGER_NAME"]);
                        dr["SERVICE_USER_NAME"] = Core.Proxy.Converter.Convert<string>(dic["SERVICE_USER_NAME"]);
                    }
                    dic = Core.Proxy.DataRequest.QueryDictionary("SELECT name FROM t_service_provider where id = " + Core.Proxy.Converter.Convert<int>(dr["SERVICETYPEID"]));
                    // The null-conditional index gives a null name when the query returns no
                    // dictionary.
                    dr["SERVICETYPENAME"] = Core.Proxy.Converter.Convert<string>(dic?["NAME"]);
                    this.DataList = dt;
                }
                catch (System.Exception ex)
                {
                    // A parse or query error is shown in a message box, and DataList is not
                    // replaced.
                    MessageBox.Show("Exception:" + ex.Message);
                }
            }
        }
    }

    public static class DataHelper
    {
        /// <summary>
        /// Builds a table with one column per public property of T, named in upper case and typed
        /// as the property, and one row per non-null item. Null items are skipped, so an empty or
        /// all-null sequence yields a table with columns and no rows.
        /// </summary>
        public static DataTable GetDataTable<T>(this IEnumerable<T> list)
        {
            DataTable dtResult = new DataTable();
            List<PropertyInfo> propertiyInfos = new List<PropertyInfo>();
            Array.ForEach(typeof(T).GetProperties(), p =>
            {
                propertiyInfos.Add(p);
                dtResult.Columns.Add(p.Name.ToUpper(), p.PropertyType);
            });

            foreach (var item in list)
            {
                if (item == null)
                {
                    continue;
                }

                DataRow dataRow = dtResult.NewRow();
                // Cells are set by the mixed-case property name. DataTable column lookup by name
                // falls back to a case-insensitive match, so "clientId" finds the "CLIENTID"
                // column.
                propertiyInfos.ForEach(p => dataRow[p.Name] = p.GetValue(item, null));
                dtResult.Rows.Add(dataRow);
            }

            return dtResult;
        }
    }
}
