/*
 * Checks in a batch of orders loaded from a spreadsheet. ImportDetail replaces DataTable with the
 * imported rows, and DownloadTmplt produces a sheet with the same localized headers. Delete
 * removes the ticked rows. Save walks every row on a BackgroundWorker. Each row is validated,
 * checked for an existing order through VerifyTheData and matched to a pre-recorded order in
 * t_order_pre. It is then posted to "/order/addByPre". Each row's outcome is written back into its
 * RESULT and CHECK_RESULT columns, so the grid shows per-row results. Save does nothing until rows
 * have been imported.
 */
using Core.Proxy;
using Export;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Newtonsoft.Json;
using Primary.Data;
using Primary.Models;
using Primary.Utils;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Windows;

namespace Primary.ViewModels.FM
{
    class BatchCheckInWindowViewModel : NotificationObject
    {
        public DelegateCommand InitCommand { get; private set; }
        private List<Destination> _destinationg;
        public List<Destination> Destination
        {
            get { return _destinationg; }
            set { _destinationg = value; RaisePropertyChanged("Destination"); }
        }
        private bool _isLoading;
        public bool IsLoading
        {
            get { return _isLoading; }
            set { _isLoading = value; RaisePropertyChanged("IsLoading"); }
        }
        public DelegateCommand CalCommand { get; private set; }
        public DelegateCommand BatchNumClickCommand { get; private set; }
        public DelegateCommand DateClickCommand { get; private set; }
        public DelegateCommand QueryCommand { get; private set; }
        public DelegateCommand<Window> SaveCommand { get; private set; }
        public DelegateCommand DownloadTmpltCommand { get; private set; }
        public DelegateCommand ImportDetailCommand { get; private set; }
        public DelegateCommand DeleteCommand { get; private set; }
        private DataTable _dataTable;
        private DataRowView row;

        public DataTable DataTable
        {
            get { return _dataTable; }
            set { _dataTable = value; RaisePropertyChanged("DataTable"); }
        }

        public DataRowView Row
        {
            get { return row; }
            set { row = value; RaisePropertyChanged("Row"); }
        }

        private string _memo;
        public string Memo
        {
            get { return _memo; }
            set { _memo = value; RaisePropertyChanged("Memo"); }
        }
        public BatchCheckInWindowViewModel()
        {
            this.InitCommand = new DelegateCommand(Init);
            this.SaveCommand = new DelegateCommand<Window>(Save);
            this.DownloadTmpltCommand = new DelegateCommand(DownloadTmplt);
            this.ImportDetailCommand = new DelegateCommand(ImportDetail);
            this.DeleteCommand = new DelegateCommand(Delete);
            DynamicDataProvider dynamicDataProvider = new DynamicDataProvider();
            // Destination choices are loaded once, when the view model is built.
            this.Destination = dynamicDataProvider.Destination;
        }
        private void Init()
        {
        }

        /// <summary>
        /// 批量删除数据
        /// </summary>
        private void Delete()
        {
            // Nothing to delete before an import.
            if (DataTable == null)
                return;
            // Selected rows are gathered first and removed afterwards, because removing rows while
            // enumerating DataTable.Rows would break the enumeration.
            List<DataRow> drs = new List<DataRow>();
            foreach (DataRow dr in DataTable.Rows)
            {
                // The column holds a boolean, which prints as "True" when ticked. Any other value,
                // including DBNull, counts as not selected.
                if (dr["IsSelected"].ToString().Equals("True"))
                {
                    drs.Add(dr);
                }
            }
            foreach (DataRow d in drs)
            {
                DataTable.Rows.Remove(d);
            }
        }
        /// <summary>
        /// 导入明细
        /// </summary>
        private void ImportDetail()
        {
            // The query against dual only supplies the column layout. Each import replaces the
            // previous table, so rows imported earlier are dropped. Delete reads IsSelected and
            // Save writes CHECK_RESULT, so both extra columns must be present.
            DataTable = DataRequest.Query("select '' WAYBILL_NUM,''DES,''TRANSFER_NUM,''WEIGHT,''LENGTH,''WIDTH,''HEIGHT,'' MEMO,'' RESULT from dual ", new[] { DataColumnUtils.IsSelectedDefaultFalse, DataColumnUtils.CHECK_RESULT });
            // Keys are the localized header texts, so the sheet's headers must match the current
            // language. TRANSFER_NUM and RESULT have no mapping and stay empty.
            Dictionary<string, string> map = new Dictionary<string, string>();
            map.Add(Language.Get("Lang.WaybillNumber"), "WAYBILL_NUM");
            map.Add(Language.Get("Lang.Des"), "DES");
            map.Add(Language.Get("Lang.Weight"), "WEIGHT");
            map.Add(Language.Get("Lang.Length"), "LENGTH");
            map.Add(Language.Get("Lang.Width"), "WIDTH");
            map.Add(Language.Get("Lang.Height"), "HEIGHT");
            map.Add(Language.Get("Lang.Memo"), "MEMO");
            DataTable data = ExportUtils.ImportExcel(map);
            // Numeric cells go through Converter into double?, and text cells into string. Nothing
            // is validated here; validation happens in Save.
            foreach (DataRow dataRow in data.Rows)
            {
                DataRow dataRow1 = DataTable.NewRow();
                string waybillNum = Converter.Convert<string>(dataRow["WAYBILL_NUM"]);
                dataRow1["WAYBILL_NUM"] = waybillNum;
                dataRow1["WEIGHT"] = Converter.Convert<double?>(dataRow["WEIGHT"]);
                dataRow1["DES"] = Converter.Convert<string>(dataRow["DES"]);
                dataRow1["LENGTH"] = Converter.Convert<double?>(dataRow["LENGTH"]);
                dataRow1["HEIGHT"] = Converter.Convert<double?>(dataRow["HEIGHT"]);
                dataRow1["MEMO"] = Converter.Convert<string>(dataRow["MEMO"]);
                dataRow1["WIDTH"] = Converter.Convert<double?>(dataRow["WIDTH"]);
                DataTable.Rows.Add(dataRow1);
            }
        }

        private void DownloadTmplt()
        {
            // Headers use the same Language keys as ImportDetail's map, so a filled template lines
            // up with the import columns by header text.
            List<ExcelGridTextColumn> map = new List<ExcelGridTextColumn>();
            map.Add(new ExcelGridTextColumn(Language.Get("Lang.WaybillNumber"), "WaybillNum"));
            map.Add(new ExcelGridTextColumn(Language.Get("Lang.Des"), "DES"));
            map.Add(new ExcelGridTextColumn(Language.Get("Lang.Weight"), "WEIGHT"));
            map.Add(new ExcelGridTextColumn(Language.Get("Lang.Length"), "LENGTH"));
            map.Add(new ExcelGridTextColumn(Language.Get("Lang.Width"), "WIDTH"));
            map.Add(new ExcelGridTextColumn(Language.Get("Lang.Height"), "HEIGHT"));
            map.Add(new ExcelGridTextColumn(Language.Get("Lang.Memo"), "MEMO"));
            ExportUtils.DownloadTemplate(map, Language.Get("Lang.BatchCheckInTemplate"));
        }
        private void Save(Window win)
        {
            // An empty or missing table ends Save silently, without starting the worker.
            if (DataTable == null || DataTable.Rows.Count.Equals(0))
                return;
            var worker = new BackgroundWorker();
            worker.DoWork += (sender, e) =>
            {
                // Each row runs the same chain of checks in order. The first check that fails
                // writes its message to RESULT, sets CHECK_RESULT to 0 and moves on to the next
                // row, so one bad row does not stop the batch.
                foreach (DataRow dataRow in DataTable.Rows)
                {
                    string waybillNum = Converter.Convert<string>(dataRow["WAYBILL_NUM"]);
                    string des = Converter.Convert<string>(dataRow["DES"]);
                    double? length = Converter.Convert<double?>(dataRow["LENGTH"]);
                    double? width = Converter.Convert<double?>(dataRow["WIDTH"]);
                    double? height = Converter.Convert<double?>(dataRow["HEIGHT"]);
                    double? weight = Converter.Convert<double?>(dataRow["WEIGHT"]);
                    string memo = Converter.Convert<string>(dataRow["MEMO"]);
                    if (string.IsNullOrEmpty(waybillNum))
                    {
                        dataRow["RESULT"] = "waybillNum is null";
                        dataRow["CHECK_RESULT"] = 0;
                        continue;
                    }
                    // A non-empty result from ReturnNo replaces the waybill number for every later
                    // check and for the posted payload. The row's WAYBILL_NUM column keeps the
                    // value as imported.
                    string transfer = WaybillNumberRule.ReturnNo(waybillNum);
                    if (!string.IsNullOrEmpty(transfer))
                    {
                        waybillNum = transfer;
                    }
                    // Weights of null, 0 or -1.5 are rejected. Length, width and height are not
                    // checked and may be null.
                    if (weight == null || weight <= 0)
                    {
                        dataRow["RESULT"] = "Weight less than or equal to zero";
                        dataRow["CHECK_RESULT"] = 0;
                        continue;
                    }
                    // An empty string means no order exists yet. Any other text is the "already
                    // ordered" message from VerifyTheData.
                    string errorMessage = VerifyTheData(waybillNum);
                    if (errorMessage != "")
                    {
                        dataRow["RESULT"] = errorMessage;
                        dataRow["CHECK_RESULT"] = 0;
                        continue;
                    }
                    // Looks up the pre-recorded order. Clients whose feature equals 'test' in any
                    // letter case are left out of the client join, while clients with a null
                    // feature are kept.
                    string strSql = @"
                    select t.id,
                           t.client_id,
                           t.express_model_code,
                           t3.volumetric_method,
                           t3.volumetric_ratio,
                           t3.volumetric_type,
                           t4.discount          as price_discount,
                           t4.customs_fee,
                           t4.fuel_fee,
                           t3.name              as express_model_name,
                           t3.volumetric_rule,
                           t3.volumetric_validated,
                           t1.name              as client_name,
                           t1.manager_name,
                           t.cargo_type,
                           t.service_type_id,
                           t2.name              as service_type_name,
                           t.weight,
                           t.des,
                           t.pieces,
                           t.waybill_num,
                           t.transfer_num,
                           t.refer_num,
                           t.source,
                           t.memo
                      from t_order_pre t
                      left join (select * from t_client c where upper( c.feature)!=upper( 'test') or c.feature is null) t1
                        on t.client_id = t1.id
                      left join t_service_type t2
                        on t.service_type_id = t2.id
                      left join t_express_model t3
                        on t.express_model_code = t3.code
                      left join t_price t4 
                        on t3.price_list_id = t4.id
                     where 1 = 1
                        ";
                    string where = "";
                    where += "  t.waybill_num = '" + waybillNum.Replace("'", "''") + "' ";
                    strSql += " and (" + where + ") ";
                    var strList = DataRequest.QueryDictionary(strSql);
                    // A null dictionary means t_order_pre has no row for this number.
                    if (strList == null)
                    {
                        dataRow["RESULT"] = "Order not pre-recorded (" + Speech.Setting.CheckIn.OrderRequired + ")";
                        dataRow["CHECK_RESULT"] = 0;
                        continue;
                    }
                    // More than one piece is rejected. A null PIECES compares as false and passes.
                    if (Converter.Convert<int?>(strList["PIECES"]) > 1)
                    {
                        dataRow["RESULT"] = "Order has MultiplePieces(" + Language.Get("Lang.Validate.MultiplePieceTips") + ")";
                        dataRow["CHECK_RESULT"] = 0;
                        continue;
                    }
                    string expressModelCode = Converter.Convert<string>(strList["EXPRESS_MODEL_CODE"]);
                    // The express model code is required, because it is sent in the payload.
                    if (expressModelCode == null)
                    {
                        dataRow["RESULT"] = "Order does not select Express Channel" + " (" + Language.Get("Lang.CheckExpressCode") + ")";
                        dataRow["CHECK_RESULT"] = 0;
                        continue;
                    }
                    // The payload carries the converted number when ReturnNo supplied one.
                    // Dimensions and memo are taken from the row as imported.
                    var result = new
                    {
                        waybillNum = waybillNum,
                        des = des,
                        length = length,
                        width = width,
                        height = height,
                        weight = weight,
                        memo = memo,
                        expressModelCode = expressModelCode,
                    };
                    try
                    {
                        var json = JsonConvert.SerializeObject(result);
                        var rs = DataRequest.Post<ReturnData>("/order/addByPre", json, 300 * 1000, true);
                        // With a null response the row is skipped, and its RESULT is left as it
                        // was.
                        if (rs == null)
                        {
                            continue;
                        }
                        if (rs.Status == "success")
                        {
                            // Server codes 1 and 100 mark the row as passed with CHECK_RESULT 1.
                            // Codes -1, 2 and 3 record their message with CHECK_RESULT 0, even
                            // though -1's text begins with "Success".
                            if (Converter.Convert<int>(rs.Data.Code) == 1)
                            {
                                dataRow["RESULT"] = "Success (" + Speech.Setting.CheckIn.SizeRequiredWarn + ")";
                                dataRow["CHECK_RESULT"] = 1;
                                continue;
                            }
                            if (Converter.Convert<int?>(rs.Data.Code) == 100)
                            {
                                dataRow["RESULT"] = "Success (" + Speech.Setting.CheckIn.InputSuccess + ")";
                                dataRow["CHECK_RESULT"] = 1;
                                continue;
                            }
                            if (Converter.Convert<int?>(rs.Data.Code) == -1)
                            {
                                dataRow["RESULT"] = "Success (" + Speech.Setting.CheckIn.SizeRequired + ")";
                                dataRow["CHECK_RESULT"] = 0;
                                continue;
                            }
                            if (Converter.Convert<int?>(rs.Data.Code) == 2)
                            {
                                dataRow["RESULT"] = "Order is intercepted (" + Speech.Setting.CheckIn.PassRequired + ")";
                                dataRow["CHECK_RESULT"] = 0;
                                continue;
                            }
                            if (Converter.Convert<int?>(rs.Data.Code) == 3)
                            {
                                dataRow["RESULT"] = "Exception to order fee (" + Language.Get("Lang.Speech.CheckIn.AbnormalCost") + ")";
                                dataRow["CHECK_RESULT"] = 0;
                                continue;
                            }
                        }
                        else
                        {
                            // A non-success status records the server message on the row.
                            dataRow["RESULT"] = "Order Failed to check in (server:" + rs.Message + ")";
                            dataRow["CHECK_RESULT"] = 0;
                            continue;
                        }
                        // Reached only for a success response whose code matches none of the
                        // values above. It sets DialogResult and then carries on with the
                        // remaining rows.
                        win.DialogResult = true;
                    }
                    catch (Exception e1)
                    {
                        // Errors from posting one row are recorded on that row, and the loop
                        // continues.
                        dataRow["RESULT"] = "Exception(" + e1.Message + ")";
                        dataRow["CHECK_RESULT"] = 0;
                        continue;
                    }
                }
            };
            worker.RunWorkerCompleted += (sender, e) =>
            {
                // Any exception that escaped DoWork arrives in e.Error and is shown once, after
                // the batch.
                IsLoading = false;
                if (e.Error != null)
                {
                    MessageBox.Show(e.Error.Message);
                }


            };
            worker.RunWorkerAsync();
        }
        /// <summary>
        /// Finds an existing order whose waybill_num or transfer_num equals the given number. It
        /// returns "" when none is found, or otherwise the number followed by the localized
        /// "ordered" and operation-time texts and the order's creation time.
        /// </summary>
        public string VerifyTheData(string WaybillNum)
        {
            string errorMessage = "";
            Dictionary<string, object> strList = new Dictionary<string, object>();
            // The number is escaped once and used for both placeholders.
            string safeNum = WaybillNum == null ? null : WaybillNum.Replace("'", "''");
            string sql = string.Format(@"select t.waybill_num,t.create_date from t_order t where t.waybill_num='{0}' or t.transfer_num='{1}'",
                safeNum, safeNum);
            strList = DataRequest.QueryDictionary(sql, null, true);
            if (strList["WAYBILL_NUM"] != null)
            {
                // The creation time is shown to the minute, in "yyyy-MM-dd HH:mm" form.
                errorMessage = WaybillNum + Language.Get("Lang.Ordered") + " " + Language.Get("Lang.OperationTime") + ":" + Converter.Convert<DateTime>(strList["CREATE_DATE"]).ToString("yyyy-MM-dd HH:mm");
            }
            return errorMessage;
        }

    }
    
}
