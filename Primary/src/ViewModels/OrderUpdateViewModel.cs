/*
 * Backs a batch order-update grid whose rows are typed in, pasted from tab-separated clipboard
 * text or imported from Excel into one DataTable. Every method addresses that table by the same
 * column names. Run works through the table on a BackgroundWorker and turns each row into an
 * UpdateBatch. It posts each one to /order/update/batch/detail and writes the outcome into the
 * row's RunResult and RunResultMsg cells. Rows with a scale weight are also recorded, so that
 * after the loop order ids are looked up by waybill and handed to a fee window. LoadedCommand must
 * run before delete and paste, because both read the grid it stores; the saved grid column setting
 * decides which fields Run keeps in each request.
 */
using Controls;
using Controls.ViewModels;
using Core.Proxy;
using Export;
using Microsoft.Practices.Prism;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Microsoft.Win32;
using Newtonsoft.Json;
using NLog;
using Primary.Data;
using Primary.Ext;
using Primary.Models;
using Primary.Models.Settings;
using Primary.Utils;
using Primary.ViewModels.WIN;
using Primary.Views.CS;
using Primary.Views.WIN;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using BRIVABEX.Models.Settings;
using Column = BRIVABEX.Models.Column;

namespace Primary.ViewModels
{
    /// <summary>
    /// Holds the order-update grid state and the commands bound to it; NotificationObject supplies
    /// RaisePropertyChanged, which the IsLoading, IsChecked and Data setters call so the view
    /// refreshes.
    /// </summary>
    public class OrderUpdateViewModel : NotificationObject
    {
        #region Property

        /// <summary>
        /// Backs IsLoading. Run sets it to true inside its worker, and the worker's completion
        /// handler sets it to false whether the work returned early, finished every row or ended in
        /// the catch.
        /// </summary>
        private bool _isLoading = false;
        /// <summary>
        /// Backs IsChecked. Run reads it once per row, and once it has been true for a row, that
        /// row and every later row of the same run are sent with updateType 1.
        /// </summary>
        private bool _isChecked = false;
        /// <summary>
        /// Grid handed over by Loaded. DeleteRow and KeyDownPaste read its SelectedCells and
        /// Columns, so invoking either before LoadedCommand has run throws a
        /// NullReferenceException.
        /// </summary>
        private DataGrid _dataGrid;
        /// <summary>
        /// Table created in the constructor. Its column names are the keys that Run, Import,
        /// Export, DeleteRow and the paste code use, so renaming a column here means renaming it in
        /// each of those places.
        /// </summary>
        DataTable _data;

        #endregion

        #region Command

        /// <summary>
        /// Each command is created in the constructor and points at the method of the same purpose
        /// below. LoadedCommand and DownloadTemplateCommand receive the DataGrid as their
        /// parameter, and the others work only on Data and the stored grid.
        /// </summary>
        public DelegateCommand AddLineCommand { get; set; }

        public DelegateCommand RunCommand { get; set; }

        public DelegateCommand<DataGrid> LoadedCommand { get; private set; }

        public DelegateCommand KeyDownPasteCommand { get; private set; }

        public DelegateCommand DeleteRowCommand { get; private set; }

        public DelegateCommand ClearCommand { get; private set; }

        public DelegateCommand ExportCommand { get; private set; }

        public DelegateCommand ImportCommand { get; private set; }

        public DelegateCommand<DataGrid> DownloadTemplateCommand { get; private set; }

        #endregion

        #region External Property

        /// <summary>
        /// 状态
        /// </summary>
        public bool IsLoading
        {
            get { return _isLoading; }
            set
            {
                // This setter is called from Run's DoWork on a thread-pool thread and from the
                // completion handler. The change notification is therefore raised from both
                // threads.
                _isLoading = value;
                RaisePropertyChanged("IsLoading");
            }
        }

        /// <summary>
        /// 状态
        /// </summary>
        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                // Read by Run from its worker thread at every row, so changing the check box
                // during a run can switch later rows to updateType 1.
                _isChecked = value;
                RaisePropertyChanged("IsChecked");
            }
        }

        /// <summary>
        /// 数据集
        /// </summary>
        public DataTable Data
        {
            get { return _data; }
            set
            {
                // Assigning a new table notifies the binding. Clear empties the rows of the
                // current table instead and so raises no Data change.
                _data = value;
                RaisePropertyChanged("Data");
            }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Creates every command and the 40-column working table, so Data is non-null from
        /// construction on and AddLine, Run and the other handlers can use it without a check.
        /// </summary>
        public OrderUpdateViewModel()
        {
            AddLineCommand = new DelegateCommand(AddLine);
            RunCommand = new DelegateCommand(Run);
            DeleteRowCommand = new DelegateCommand(DeleteRow);
            LoadedCommand = new DelegateCommand<DataGrid>(Loaded);
            KeyDownPasteCommand = new DelegateCommand(KeyDownPaste);
            ClearCommand = new DelegateCommand(Clear);
            ExportCommand = new DelegateCommand(Export);
            ImportCommand = new DelegateCommand(Import);
            DownloadTemplateCommand = new DelegateCommand<DataGrid>(DownloadTemplate);

            // Column order here is only the starting order: KeyDownPaste moves ordinals to match
            // the grid's display order before it pastes.
            DataTable table = new DataTable();
            table.Columns.Add("State", typeof(string));
            table.Columns.Add("ServiceType", typeof(string));
            table.Columns.Add("TrackingNetwork", typeof(string));
            table.Columns.Add("OperationMemo", typeof(string));
            table.Columns.Add("WaybillNum", typeof(string));
            table.Columns.Add("TransportNumber", typeof(string));
            table.Columns.Add("ReferenceNo", typeof(string));
            table.Columns.Add("CustomsNumber", typeof(string));
            table.Columns.Add("Recipient", typeof(string));
            table.Columns.Add("RecipientUnit", typeof(string));
            table.Columns.Add("RecipientPhone", typeof(string));
            table.Columns.Add("RecipientSms", typeof(string));
            table.Columns.Add("Email", typeof(string));
            table.Columns.Add("LicenseNumber", typeof(string));
            table.Columns.Add("TaxNumber", typeof(string));
            table.Columns.Add("RecipientCountry", typeof(string));
            table.Columns.Add("RecipientProvince", typeof(string));
            table.Columns.Add("RecipientCity", typeof(string));
            table.Columns.Add("RecipientPostcode", typeof(string));
            table.Columns.Add("RecipientAddress", typeof(string));
            table.Columns.Add("ItemName", typeof(string));
            table.Columns.Add("CargoAlias", typeof(string));
            table.Columns.Add("SKU", typeof(string));
            // Insurance is the only non-string column. Assigning text that is not a number to it
            // throws: KeyDownPaste catches this per cell, and Import never writes this column.
            table.Columns.Add("Insurance", typeof(decimal));
            table.Columns.Add("HsCode", typeof(string));
            table.Columns.Add("DeclaredValue", typeof(string));
            table.Columns.Add("cargoWeight", typeof(string));
            table.Columns.Add("CargoQuantity", typeof(string));
            table.Columns.Add("CargoUnit", typeof(string));
            table.Columns.Add("CargoAttribute", typeof(string));
            table.Columns.Add("GoodsUrl", typeof(string));
            table.Columns.Add("CargoMemo", typeof(string));
            table.Columns.Add("Memo1", typeof(string));
            table.Columns.Add("Memo2", typeof(string));
            table.Columns.Add("Memo3", typeof(string));
            table.Columns.Add("Memo4", typeof(string));
            table.Columns.Add("Memo5", typeof(string));
            table.Columns.Add("Weight", typeof(string));
            // RunResult receives "1" after a successful post and "2" after a failed one.
            // RunResultMsg receives the localized success text or the message returned with the
            // failed result.
            table.Columns.Add("RunResult", typeof(string));
            table.Columns.Add("RunResultMsg", typeof(string));

            Data = table;
        }

        #endregion


        #region Command
        /// <summary>
        /// 新增一行业务对象
        /// </summary>
        public void AddLine()
        {
            try
            {
                // The new row holds DBNull in every column until it is edited, and Run still posts
                // it like any other row.
                DataRow dr = Data.NewRow();
                Data.Rows.Add(dr);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// 删除一行业务对象
        /// </summary>
        public void DeleteRow()
        {
            // A set is used because selecting several cells in one row yields one DataGridCellInfo
            // per cell, and each row must be removed only once. For example, three selected cells
            // spread over two rows give two removals.
            HashSet<DataRow> drs = new HashSet<DataRow>();

            var selCells = _dataGrid.SelectedCells;
            foreach (DataGridCellInfo item in selCells)
            {
                // Each selected item is expected to be a DataRowView, which is what the grid holds
                // when it is bound to Data.
                DataRow dr = (item.Item as DataRowView).Row;
                if (!drs.Contains(dr))
                {
                    drs.Add(dr);
                }
            }
            // Removal starts only after SelectedCells has been fully read, so rows leaving the
            // table cannot disturb the enumeration of the selection.
            foreach (DataRow dr in drs)
            {
                Data.Rows.Remove(dr);
            }
        }

        /// <summary>
        /// Posts one update request per row of Data from a background worker. For each row it
        /// resolves the State and ServiceType text to ids and builds an UpdateBatch; with
        /// updateType 1 it fills blanks and masks fields whose columns are not in the grid setting.
        /// It then posts the body and records the outcome in the row. Rows are handled in table
        /// order. A request that fails only marks its row, but an exception ends the loop and is
        /// shown in a message box.
        /// </summary>
        public void Run()
        {
            // The worker keeps the posts off the calling thread. RunWorkerCompleted is the only
            // place the loading flag is cleared.
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += (sender, e) =>
            {
                try
                {
                    // Set inside DoWork rather than before RunWorkerAsync, so the busy flag is
                    // raised from the worker thread just as the work starts.
                    IsLoading = true;
                    // Loads the saved column settings. The run posts nothing unless these contain
                    // a non-empty list under OrderUpdateWindowDataGrid, and that list also drives
                    // the field masking further down.
                    var setting = SerializeUtils.Deserialize<ColumnSettingModel>();
                    // Collects one waybill and weight pair per row that has a scale weight.
                    // Afterwards only its row count is read, to decide whether the fee window is
                    // opened.
                    DataTable dtWeight = new DataTable();
                    dtWeight.Columns.Add("waybillNum", Type.GetType("System.String"));
                    dtWeight.Columns.Add("weight", typeof(decimal));
                    // Without this key nothing is posted and no message is shown, and the
                    // completion handler still clears IsLoading.
                    if (setting.Setting.ContainsKey("OrderUpdateWindowDataGrid"))
                    {
                        List<Column> columns = setting.Setting["OrderUpdateWindowDataGrid"];
                        // A null or empty column list also ends the run before any row is posted.
                        if (columns == null || columns.Count == 0)
                        {
                            //表格配置错误
                            return;
                        }

                        string msg = "";
                        EnumProvider enumProvider = new EnumProvider();
                        DynamicDataProvider dynamicProvider = new DynamicDataProvider();
                        List<ServiceType> ServiceTypes = dynamicProvider.ServiceType;

                        var order = "";

                        // Declared outside the row loop and never reset. It starts at 0 and
                        // becomes 1 at the first row processed while IsChecked is true, then stays
                        // 1 for the rest of the run.
                        int? isscale = 0;
                        int? serviceId = null;

                        List<IntEntry> OrderStatuses = enumProvider.OrderStatus;

                        //转换数据并更新
                        foreach (DataRow row in Data.Rows)
                        {
                            // status is fresh for each row. serviceId is declared outside the loop
                            // but reset here, so a previous row's matched service type cannot
                            // carry over to a row whose ServiceType cell matches nothing.
                            int? status = null;
                            serviceId = null;
                            // Matches the State cell text against the names of the order-status
                            // entries. The first equal name wins and its Value is converted to
                            // int, and when no name matches, status stays null.
                            foreach (IntEntry item in OrderStatuses)
                            {
                                if (item.Name == Converter.Convert<string>(row["State"]))
                                {
                                    status = Converter.Convert<int>(item.Value);
                                    break;
                                }
                            }

                            // Same lookup for the ServiceType cell against the service-type list,
                            // yielding the entry's Id. An unmatched or blank cell leaves serviceId
                            // null, which updateType 1 later turns into 0.
                            foreach (ServiceType item in ServiceTypes)
                            {
                                if (item.Name == Converter.Convert<string>(row["ServiceType"]))
                                {
                                    serviceId = Converter.Convert<int>(item.Id);
                                    break;
                                }
                            }

                            // Checked on every row, but it can only raise isscale from 0 to 1 and
                            // never lowers it.
                            if (IsChecked == true)
                            {
                                isscale = 1;
                            }
                            // A fresh UpdateBatch for this row alone. It is serialized and posted
                            // by itself, not collected with other rows into one request.
                            var list = new UpdateBatch();
                            list.status = status;
                            list.serviceTypeId = serviceId;
                            // First pass: every field is copied from its cell, and a cell that
                            // compares equal to "" becomes null. Numeric fields go through
                            // Converter to int? or decimal?, so a cell that cannot convert makes
                            // Converter decide the value or throw into the outer catch.
                            list.trackingNetwork = row["TrackingNetwork"] == "" ? null : Converter.Convert<string>(row["TrackingNetwork"]);
                            list.operMemo = row["OperationMemo"] == "" ? null : Converter.Convert<string>(row["OperationMemo"]);
                            list.waybillNum = row["WaybillNum"] == "" ? null : Converter.Convert<string>(row["WaybillNum"]);
                            list.transferNum = row["TransportNumber"] == "" ? null : Converter.Convert<string>(row["TransportNumber"]);
                            list.referNum = row["ReferenceNo"] == "" ? null : Converter.Convert<string>(row["ReferenceNo"]);
                            list.customsNum = row["CustomsNumber"] == "" ? null : Converter.Convert<string>(row["CustomsNumber"]);
                            list.receiverName = row["Recipient"] == "" ? null : Converter.Convert<string>(row["Recipient"]);
                            list.receiverUnit = row["RecipientUnit"] == "" ? null : Converter.Convert<string>(row["RecipientUnit"]);
                            list.receiverPhone = row["RecipientPhone"] == "" ? null : Converter.Convert<string>(row["RecipientPhone"]);
                            list.receiverSms = row["RecipientSms"] == "" ? null : Converter.Convert<string>(row["RecipientSms"]);
                            list.receiverEmail = row["Email"] == "" ? null : Converter.Convert<string>(row["Email"]);
                            list.receiverIdNumber = row["LicenseNumber"] == "" ? null : Converter.Convert<string>(row["LicenseNumber"]);
                            list.receiverTaxNumber = row["TaxNumber"] == "" ? null : Converter.Convert<int?>(row["TaxNumber"]);
                            list.receiverCountry = row["RecipientCountry"] == "" ? null : Converter.Convert<string>(row["RecipientCountry"]);
                            list.receiverProvince = row["RecipientProvince"] == "" ? null : Converter.Convert<string>(row["RecipientProvince"]);
                            list.receiverCity = row["RecipientCity"] == "" ? null : Converter.Convert<string>(row["RecipientCity"]);
                            list.receiverPostcode = row["RecipientPostcode"] == "" ? null : Converter.Convert<string>(row["RecipientPostcode"]);
                            list.receiverAddress = row["RecipientAddress"] == "" ? null : Converter.Convert<string>(row["RecipientAddress"]);
                            list.cargoName = row["ItemName"] == "" ? null : Converter.Convert<string>(row["ItemName"]);
                            list.cargoAlias = row["CargoAlias"] == "" ? null : Converter.Convert<string>(row["CargoAlias"]);
                            list.cargoHsCode = row["SKU"] == "" ? null : Converter.Convert<string>(row["SKU"]);
                            list.cargoSku = row["HsCode"] == "" ? null : Converter.Convert<string>(row["HsCode"]);
                            list.insuranceFee = row["Insurance"] == "" ? null : Converter.Convert<decimal?>(row["Insurance"]);
                            list.cargoDeclareValue = row["DeclaredValue"] == "" ? null : Converter.Convert<decimal?>(row["DeclaredValue"]);
                            list.cargoWeight = row["cargoWeight"] == "" ? null : Converter.Convert<decimal?>(row["cargoWeight"]);
                            list.cargoQuantity = row["CargoQuantity"] == "" ? null : Converter.Convert<int?>(row["CargoQuantity"]);
                            list.cargoUrl = row["CargoUnit"] == "" ? null : Converter.Convert<string>(row["CargoUnit"]);
                            list.cargoUnit = row["CargoAttribute"] == "" ? null : Converter.Convert<string>(row["CargoAttribute"]);
                            list.cargoAttribute = row["GoodsUrl"] == "" ? null : Converter.Convert<string>(row["GoodsUrl"]);
                            list.cargoMemo = row["CargoMemo"] == "" ? null : Converter.Convert<string>(row["CargoMemo"]);
                            list.memo1 = row["Memo1"] == "" ? null : Converter.Convert<string>(row["Memo1"]);
                            list.memo2 = row["Memo2"] == "" ? null : Converter.Convert<string>(row["Memo2"]);
                            list.memo3 = row["Memo3"] == "" ? null : Converter.Convert<string>(row["Memo3"]);
                            list.memo4 = row["Memo4"] == "" ? null : Converter.Convert<string>(row["Memo4"]);
                            list.memo5 = row["Memo5"] == "" ? null : Converter.Convert<string>(row["Memo5"]);
                            // The lookup "weight" reaches the Weight column because DataTable
                            // falls back to a case-insensitive match when no column has the exact
                            // name. Its value picks the branch: null posts the row alone, while a
                            // value also records the row for the fee window.
                            list.scaleWeight = row["weight"] == "" ? null : Converter.Convert<decimal?>(row["weight"]);
                            // Both branches build, mask, post and record the row in the same way.
                            // They differ only in the dtWeight entry and in where scaleWeight is
                            // set.
                            if (list.scaleWeight == null)
                            {
                                // updateType carries the IsChecked state for this row. With 0 the
                                // first-pass values are sent unchanged, and with 1 they are
                                // rewritten below.
                                list.updateType = isscale;
                                if (list.updateType == 1)
                                {
                                    // With updateType 1, an unresolved status or service type
                                    // becomes 0 instead of null. Blank text cells become "" and
                                    // blank number cells become 0, so every field has a value
                                    // before masking; for example, an empty Recipient cell is sent
                                    // as "" instead of null.
                                    list.status = (status == null) ? 0 : status;
                                    list.serviceTypeId = (serviceId == null) ? 0 : serviceId;
                                    list.trackingNetwork = row["TrackingNetwork"] == "" ? "" : Converter.Convert<string>(row["TrackingNetwork"]);
                                    list.operMemo = row["OperationMemo"] == "" ? "" : Converter.Convert<string>(row["OperationMemo"]);
                                    list.waybillNum = row["WaybillNum"] == "" ? "" : Converter.Convert<string>(row["WaybillNum"]);
                                    list.transferNum = row["TransportNumber"] == "" ? "" : Converter.Convert<string>(row["TransportNumber"]);
                                    list.referNum = row["ReferenceNo"] == "" ? "" : Converter.Convert<string>(row["ReferenceNo"]);
                                    list.customsNum = row["CustomsNumber"] == "" ? "" : Converter.Convert<string>(row["CustomsNumber"]);
                                    list.receiverName = row["Recipient"] == "" ? "" : Converter.Convert<string>(row["Recipient"]);
                                    list.receiverUnit = row["RecipientUnit"] == "" ? "" : Converter.Convert<string>(row["RecipientUnit"]);
                                    list.receiverPhone = row["RecipientPhone"] == "" ? "" : Converter.Convert<string>(row["RecipientPhone"]);
                                    list.receiverSms = row["RecipientSms"] == "" ? "" : Converter.Convert<string>(row["RecipientSms"]);
                                    list.receiverEmail = row["Email"] == "" ? "" : Converter.Convert<string>(row["Email"]);
                                    list.receiverIdNumber = row["LicenseNumber"] == "" ? "" : Converter.Convert<string>(row["LicenseNumber"]);
                                    // Tax number, insurance, declared value, cargo weight and
                                    // quantity fall back to 0 in this pass, and the text fields
                                    // fall back to "".
                                    list.receiverTaxNumber = row["TaxNumber"] == "" ? 0 : Converter.Convert<int?>(row["TaxNumber"]);
                                    list.receiverCountry = row["RecipientCountry"] == "" ? "" : Converter.Convert<string>(row["RecipientCountry"]);
                                    list.receiverProvince = row["RecipientProvince"] == "" ? "" : Converter.Convert<string>(row["RecipientProvince"]);
                                    list.receiverCity = row["RecipientCity"] == "" ? "" : Converter.Convert<string>(row["RecipientCity"]);
                                    list.receiverPostcode = row["RecipientPostcode"] == "" ? "" : Converter.Convert<string>(row["RecipientPostcode"]);
                                    list.receiverAddress = row["RecipientAddress"] == "" ? "" : Converter.Convert<string>(row["RecipientAddress"]);
                                    list.cargoName = row["ItemName"] == "" ? "" : Converter.Convert<string>(row["ItemName"]);
                                    list.cargoAlias = row["CargoAlias"] == "" ? "" : Converter.Convert<string>(row["CargoAlias"]);
                                    list.cargoHsCode = row["SKU"] == "" ? "" : Converter.Convert<string>(row["SKU"]);
                                    list.cargoSku = row["HsCode"] == "" ? "" : Converter.Convert<string>(row["HsCode"]);
                                    list.insuranceFee = row["Insurance"] == "" ? 0 : Converter.Convert<decimal?>(row["Insurance"]);
                                    list.cargoDeclareValue = row["DeclaredValue"] == "" ? 0 : Converter.Convert<decimal?>(row["DeclaredValue"]);
                                    list.cargoWeight = row["cargoWeight"] == "" ? 0 : Converter.Convert<decimal?>(row["cargoWeight"]);
                                    list.cargoQuantity = row["CargoQuantity"] == "" ? 0 : Converter.Convert<int?>(row["CargoQuantity"]);
                                    list.cargoUrl = row["CargoUnit"] == "" ? "" : Converter.Convert<string>(row["CargoUnit"]);
                                    list.cargoUnit = row["CargoAttribute"] == "" ? "" : Converter.Convert<string>(row["CargoAttribute"]);
                                    list.cargoAttribute = row["GoodsUrl"] == "" ? "" : Converter.Convert<string>(row["GoodsUrl"]);
                                    list.cargoMemo = row["CargoMemo"] == "" ? "" : Converter.Convert<string>(row["CargoMemo"]);
                                    list.memo1 = row["Memo1"] == "" ? "" : Converter.Convert<string>(row["Memo1"]);
                                    list.memo2 = row["Memo2"] == "" ? "" : Converter.Convert<string>(row["Memo2"]);
                                    list.memo3 = row["Memo3"] == "" ? "" : Converter.Convert<string>(row["Memo3"]);
                                    list.memo4 = row["Memo4"] == "" ? "" : Converter.Convert<string>(row["Memo4"]);
                                    list.memo5 = row["Memo5"] == "" ? "" : Converter.Convert<string>(row["Memo5"]);


                                    // Localized headers of the fields this branch may mask.
                                    // Language.Get turns each key into the text that appears as a
                                    // grid column header, which is what the configured columns are
                                    // compared against.
                                    string[] arrs =
                                    {
                                        Language.Get("Lang.State"), Language.Get("Lang.ServiceType"), Language.Get("Lang.TrackingNetwork"),
                                        Language.Get("Lang.OperationMemo"), Language.Get("Lang.WaybillNumber"), Language.Get("Lang.TransportNumber"), Language.Get("Lang.ReferenceNo"),
                                        Language.Get("Lang.Recipient"), Language.Get("Lang.RecipientUnit"),Language.Get("Lang.RecipientPhone"), Language.Get("Lang.RecipientSms"), Language.Get("Lang.Email"),  Language.Get("Lang.LicenseNumber"), Language.Get("Lang.TaxNumber"), Language.Get("Lang.RecipientCountry"), Language.Get("Lang.RecipientProvince"), Language.Get("Lang.RecipientCity"), Language.Get("Lang.RecipientPostcode"),Language.Get("Lang.RecipientAddress"),
                                        Language.Get("Lang.ItemName"), Language.Get("Lang.CargoAlias"), Language.Get("Lang.HsCode"), Language.Get("Lang.SKU"), Language.Get("Lang.DeclaredValue"), Language.Get("Lang.Weight"), Language.Get("Lang.CargoQuantity"), Language.Get("Lang.GoodsUrl"), Language.Get("Lang.CargoUnit"), Language.Get("Lang.CargoAttribute"), Language.Get("Lang.CargoMemo"),
                                        Language.Get("Lang.Memo1"), Language.Get("Lang.Memo2"), Language.Get("Lang.Memo3"), Language.Get("Lang.Memo4"), Language.Get("Lang.Memo5")
                                        };
                                    // Built with duplicates skipped, so two keys that localize to
                                    // the same text count once.
                                    List<string> heards = new List<string>();
                                    foreach (string arr in arrs)
                                    {
                                        if (!heards.Contains(arr))
                                            heards.Add(arr);
                                    }
                                    // After this loop heards is the symmetric difference between
                                    // arrs and the configured headers: a header in both lists is
                                    // dropped and a header in only one stays. For example, arrs
                                    // {State, ServiceType, Recipient} with configured {State,
                                    // Weight} leaves {ServiceType, Recipient, Weight}, and a
                                    // header configured twice is toggled back in.
                                    foreach (var item in columns)
                                    {
                                        if (!heards.Contains(item.Header.ToString()))
                                            heards.Add(item.Header.ToString());
                                        else
                                            heards.Remove(item.Header.ToString());
                                    }
                                    string[] removeColunms = heards.ToArray();

                                    // Each header left over nulls its field. Fields whose columns
                                    // are absent from the grid setting therefore go back to null
                                    // after the fill above, while fields of configured columns
                                    // keep their filled value.
                                    foreach (var item in removeColunms)
                                    {
                                        if (item.ToString() == Language.Get("Lang.State"))
                                        {
                                            list.status = null;
                                        }
                                        if (item.ToString() == Language.Get("Lang.ServiceType"))
                                        {
                                            list.serviceTypeId = null;
                                        }
                                        if (item.ToString() == Language.Get("Lang.TrackingNetwork"))
                                        {
                                            list.trackingNetwork = null;
                                        }
                                        if (item.ToString() == Language.Get("Lang.OperationMemo"))
                                        {
                                            list.operMemo = null;
                                        }
                                        if (item.ToString() == Language.Get("Lang.WaybillNumber"))
                                        {
                                            list.waybillNum = null;
                                        }
                                        if (item.ToString() == Language.Get("Lang.TransportNumber"))
                                        {
                                            list.transferNum = null;
                                        }
                                        if (item.ToString() == Language.Get("Lang.ReferenceNo"))
                                        {
                                            list.referNum = null;
                                        }
                                        // Lang.CustomsNumber and Lang.Insurance are not in arrs.
                                        // Their fields are nulled here only when a configured
                                        // column carries that header, because such a header is
                                        // then added to heards instead of removed.
                                        if (item.ToString() == Language.Get("Lang.CustomsNumber"))
                                        {
                                            list.customsNum = null;
                                        }
                                        if (item.ToString() == Language.Get("Lang.Recipient"))
                                        {
                                            list.receiverName = null;
                                        }
                                        if (item.ToString() == Language.Get("Lang.RecipientUnit"))
                                        {
                                            list.receiverUnit = null;
                                        }
                                        if (item.ToString() == Language.Get("Lang.RecipientPhone"))
                                        {
                                            list.receiverPhone = null;
                                        }
                                        if (item.ToString() == Language.Get("Lang.RecipientSms"))
                                        {
                                            list.receiverSms = null;
                                        }
                                        if (item.ToString() == Language.Get("Lang.Email"))
                                        {
                                            list.receiverEmail = null;
                                        }
                                        if (item.ToString() == Language.Get("Lang.LicenseNumber"))
                                        {
                                            list.receiverIdNumber = null;
                                        }
                                        if (item.ToString() == Language.Get("Lang.TaxNumber"))
                                        {
                                            list.receiverTaxNumber = null;
                                        }
                                        if (item.ToString() == Language.Get("Lang.RecipientCountry"))
                                        {
                                            list.receiverCountry = null;
                                        }
                                        if (item.ToString() == Language.Get("Lang.RecipientProvince"))
                                        {
                                            list.receiverProvince = null;
                                        }
                                        if (item.ToString() == Language.Get("Lang.RecipientCity"))
                                        {
                                            list.receiverCity = null;
                                        }
                                        if (item.ToString() == Language.Get("Lang.RecipientPostcode"))
                                        {
                                            list.receiverPostcode = null;
                                        }
                                        if (item.ToString() == Language.Get("Lang.RecipientAddress"))
                                        {
                                            list.receiverAddress = null;
                                        }
                                        if (item.ToString() == Language.Get("Lang.ItemName"))
                                        {
                                            list.cargoName = null;
                                        }
                                        if (item.ToString() == Language.Get("Lang.CargoAlias"))
                                        {
                                            list.cargoAlias = null;
                                        }
                                        if (item.ToString() == Language.Get("Lang.HsCode"))
                                        {
                                            list.cargoHsCode = null;
                                        }
                                        if (item.ToString() == Language.Get("Lang.SKU"))
                                        {
                                            list.cargoSku = null;
                                        }
                                        if (item.ToString() == Language.Get("Lang.Insurance"))
                                        {
                                            list.insuranceFee = null;
                                        }
                                        if (item.ToString() == Language.Get("Lang.DeclaredValue"))
                                        {
                                            list.cargoDeclareValue = null;
                                        }
                                        // The Lang.Weight header controls cargoWeight here. No
                                        // header in this list touches scaleWeight.
                                        if (item.ToString() == Language.Get("Lang.Weight"))
                                        {
                                            list.cargoWeight = null;
                                        }
                                        if (item.ToString() == Language.Get("Lang.CargoQuantity"))
                                        {
                                            list.cargoQuantity = null;
                                        }
                                        if (item.ToString() == Language.Get("Lang.GoodsUrl"))
                                        {
                                            list.cargoUrl = null;
                                        }
                                        if (item.ToString() == Language.Get("Lang.CargoUnit"))
                                        {
                                            list.cargoUnit = null;
                                        }
                                        if (item.ToString() == Language.Get("Lang.CargoAttribute"))
                                        {
                                            list.cargoAttribute = null;
                                        }
                                        if (item.ToString() == Language.Get("Lang.CargoMemo"))
                                        {
                                            list.cargoMemo = null;
                                        }
                                        if (item.ToString() == Language.Get("Lang.Memo1"))
                                        {
                                            list.memo1 = null;
                                        }
                                        if (item.ToString() == Language.Get("Lang.Memo2"))
                                        {
                                            list.memo2 = null;
                                        }
                                        if (item.ToString() == Language.Get("Lang.Memo3"))
                                        {
                                            list.memo3 = null;
                                        }
                                        if (item.ToString() == Language.Get("Lang.Memo4"))
                                        {
                                            list.memo4 = null;
                                        }
                                        if (item.ToString() == Language.Get("Lang.Memo5"))
                                        {
                                            list.memo5 = null;
                                        }
                                    }
                                }
                                // The request body is the JSON of this single UpdateBatch, and
                                // order is overwritten for every row.
                                order = JsonConvert.SerializeObject(list);
                                // Synchronous post on the worker thread, so the next row is built
                                // only after this reply arrives.
                                var result = DataRequest.Post<string>("/order/update/batch/detail", order, 300000, true);
                                // Only the status text "success" counts as success. Any other
                                // status marks the row as failed, keeps the returned message in
                                // the row and moves on to the next row.
                                if (result.Status == "success")
                                {
                                    row["RunResult"] = "1";
                                    row["RunResultMsg"] = Language.Get("Lang.RunSuccess");
                                }
                                else
                                {
                                    row["RunResult"] = "2";
                                    row["RunResultMsg"] = result.Message;
                                }
                            }
                            else
                            {
                                // The weighed row is recorded before its request is sent, so it
                                // counts toward opening the fee window even when the post fails.
                                // The waybill stored is the first-pass value and may be null.
                                DataRow dtrow = dtWeight.NewRow();
                                dtrow["waybillNum"] = list.waybillNum;
                                dtrow["weight"] = row["Weight"];
                                dtWeight.Rows.Add(dtrow);

                                // Same fill and mask as the branch without a weight; this branch
                                // differs only in the dtWeight entry above and in reading
                                // scaleWeight again.
                                list.updateType = isscale;
                                if (list.updateType == 1)
                                {
                                    list.status = (status == null) ? 0 : status;
                                    list.serviceTypeId = (serviceId == null) ? 0 : serviceId;
                                    list.trackingNetwork = row["TrackingNetwork"] == "" ? "" : Converter.Convert<string>(row["TrackingNetwork"]);
                                    list.operMemo = row["OperationMemo"] == "" ? "" : Converter.Convert<string>(row["OperationMemo"]);
                                    list.waybillNum = row["WaybillNum"] == "" ? "" : Converter.Convert<string>(row["WaybillNum"]);
                                    list.transferNum = row["TransportNumber"] == "" ? "" : Converter.Convert<string>(row["TransportNumber"]);
                                    list.referNum = row["ReferenceNo"] == "" ? "" : Converter.Convert<string>(row["ReferenceNo"]);
                                    list.customsNum = row["CustomsNumber"] == "" ? "" : Converter.Convert<string>(row["CustomsNumber"]);
                                    list.receiverName = row["Recipient"] == "" ? "" : Converter.Convert<string>(row["Recipient"]);
                                    list.receiverUnit = row["RecipientUnit"] == "" ? "" : Converter.Convert<string>(row["RecipientUnit"]);
                                    list.receiverPhone = row["RecipientPhone"] == "" ? "" : Converter.Convert<string>(row["RecipientPhone"]);
                                    list.receiverSms = row["RecipientSms"] == "" ? "" : Converter.Convert<string>(row["RecipientSms"]);
                                    list.receiverEmail = row["Email"] == "" ? "" : Converter.Convert<string>(row["Email"]);
                                    list.receiverIdNumber = row["LicenseNumber"] == "" ? "" : Converter.Convert<string>(row["LicenseNumber"]);
                                    list.receiverTaxNumber = row["TaxNumber"] == "" ? 0 : Converter.Convert<int?>(row["TaxNumber"]);
                                    list.receiverCountry = row["RecipientCountry"] == "" ? "" : Converter.Convert<string>(row["RecipientCountry"]);
                                    list.receiverProvince = row["RecipientProvince"] == "" ? "" : Converter.Convert<string>(row["RecipientProvince"]);
                                    list.receiverCity = row["RecipientCity"] == "" ? "" : Converter.Convert<string>(row["RecipientCity"]);
                                    list.receiverPostcode = row["RecipientPostcode"] == "" ? "" : Converter.Convert<string>(row["RecipientPostcode"]);
                                    list.receiverAddress = row["RecipientAddress"] == "" ? "" : Converter.Convert<string>(row["RecipientAddress"]);
                                    list.cargoName = row["ItemName"] == "" ? "" : Converter.Convert<string>(row["ItemName"]);
                                    list.cargoAlias = row["CargoAlias"] == "" ? "" : Converter.Convert<string>(row["CargoAlias"]);
                                    list.cargoHsCode = row["SKU"] == "" ? "" : Converter.Convert<string>(row["SKU"]);
                                    list.cargoSku = row["HsCode"] == "" ? "" : Converter.Convert<string>(row["HsCode"]);
                                    list.insuranceFee = row["Insurance"] == "" ? 0 : Converter.Convert<decimal?>(row["Insurance"]);
                                    list.cargoDeclareValue = row["DeclaredValue"] == "" ? 0 : Converter.Convert<decimal?>(row["DeclaredValue"]);
                                    list.cargoWeight = row["cargoWeight"] == "" ? 0 : Converter.Convert<decimal?>(row["cargoWeight"]);
                                    list.cargoQuantity = row["CargoQuantity"] == "" ? 0 : Converter.Convert<int?>(row["CargoQuantity"]);
                                    list.cargoUrl = row["CargoUnit"] == "" ? "" : Converter.Convert<string>(row["CargoUnit"]);
                                    list.cargoUnit = row["CargoAttribute"] == "" ? "" : Converter.Convert<string>(row["CargoAttribute"]);
                                    list.cargoAttribute = row["GoodsUrl"] == "" ? "" : Converter.Convert<string>(row["GoodsUrl"]);
                                    list.cargoMemo = row["CargoMemo"] == "" ? "" : Converter.Convert<string>(row["CargoMemo"]);
                                    list.memo1 = row["Memo1"] == "" ? "" : Converter.Convert<string>(row["Memo1"]);
                                    list.memo2 = row["Memo2"] == "" ? "" : Converter.Convert<string>(row["Memo2"]);
                                    list.memo3 = row["Memo3"] == "" ? "" : Converter.Convert<string>(row["Memo3"]);
                                    list.memo4 = row["Memo4"] == "" ? "" : Converter.Convert<string>(row["Memo4"]);
                                    list.memo5 = row["Memo5"] == "" ? "" : Converter.Convert<string>(row["Memo5"]);
                                    // Read again after the fill, and no masked header clears it,
                                    // so the scale weight is always part of the body for a weighed
                                    // row.
                                    list.scaleWeight = row["weight"] == "" ? null : Converter.Convert<decimal?>(row["weight"]);


                                    // Rebuilt for every weighed row with the same keys as the list
                                    // in the other branch, so both branches mask the same fields.
                                    string[] arrs =
                                    {
                                        Language.Get("Lang.State"), Language.Get("Lang.ServiceType"), Language.Get("Lang.TrackingNetwork"),
                                        Language.Get("Lang.OperationMemo"), Language.Get("Lang.WaybillNumber"), Language.Get("Lang.TransportNumber"), Language.Get("Lang.ReferenceNo"),
                                        Language.Get("Lang.Recipient"), Language.Get("Lang.RecipientUnit"),Language.Get("Lang.RecipientPhone"), Language.Get("Lang.RecipientSms"), Language.Get("Lang.Email"),  Language.Get("Lang.LicenseNumber"), Language.Get("Lang.TaxNumber"), Language.Get("Lang.RecipientCountry"), Language.Get("Lang.RecipientProvince"), Language.Get("Lang.RecipientCity"), Language.Get("Lang.RecipientPostcode"),Language.Get("Lang.RecipientAddress"),
                                        Language.Get("Lang.ItemName"), Language.Get("Lang.CargoAlias"), Language.Get("Lang.HsCode"), Language.Get("Lang.SKU"), Language.Get("Lang.DeclaredValue"), Language.Get("Lang.Weight"), Language.Get("Lang.CargoQuantity"), Language.Get("Lang.GoodsUrl"), Language.Get("Lang.CargoUnit"), Language.Get("Lang.CargoAttribute"), Language.Get("Lang.CargoMemo"),
                                        Language.Get("Lang.Memo1"), Language.Get("Lang.Memo2"), Language.Get("Lang.Memo3"), Language.Get("Lang.Memo4"), Language.Get("Lang.Memo5")
                                        };
                                    List<string> heards = new List<string>();
                                    foreach (string arr in arrs)
                                    {
                                        if (!heards.Contains(arr))
                                            heards.Add(arr);
                                    }
                                    foreach (var item in columns)
                                    {
                                        if (!heards.Contains(item.Header.ToString()))
                                            heards.Add(item.Header.ToString());
                                        else
                                            heards.Remove(item.Header.ToString());
                                    }
                                    string[] removeColunms = heards.ToArray();

                                    foreach (var item in removeColunms)
                                    {
                                        if (item.ToString() == Language.Get("Lang.State"))
                                        {
                                            list.status = null;
                                        }
                                        if (item.ToString() == Language.Get("Lang.ServiceType"))
                                        {
                                            list.serviceTypeId = null;
                                        }
                                        if (item.ToString() == Language.Get("Lang.TrackingNetwork"))
                                        {
                                            list.trackingNetwork = null;
                                        }
                                        if (item.ToString() == Language.Get("Lang.OperationMemo"))
                                        {
                                            list.operMemo = null;
                                        }
                                        if (item.ToString() == Language.Get("Lang.WaybillNumber"))
                                        {
                                            list.waybillNum = null;
                                        }
                                        if (item.ToString() == Language.Get("Lang.TransportNumber"))
                                        {
                                            list.transferNum = null;
                                        }
                                        if (item.ToString() == Language.Get("Lang.ReferenceNo"))
                                        {
                                            list.referNum = null;
                                        }
                                        if (item.ToString() == Language.Get("Lang.CustomsNumber"))
                                        {
                                            list.customsNum = null;
                                        }
                                        if (item.ToString() == Language.Get("Lang.Recipient"))
                                        {
                                            list.receiverName = null;
                                        }
                                        if (item.ToString() == Language.Get("Lang.RecipientUnit"))
                                        {
                                            list.receiverUnit = null;
                                        }
                                        if (item.ToString() == Language.Get("Lang.RecipientPhone"))
                                        {
                                            list.receiverPhone = null;
                                        }
                                        if (item.ToString() == Language.Get("Lang.RecipientSms"))
                                        {
                                            list.receiverSms = null;
                                        }
                                        if (item.ToString() == Language.Get("Lang.Email"))
                                        {
                                            list.receiverEmail = null;
                                        }
                                        if (item.ToString() == Language.Get("Lang.LicenseNumber"))
                                        {
                                            list.receiverIdNumber = null;
                                        }
                                        if (item.ToString() == Language.Get("Lang.TaxNumber"))
                                        {
                                            list.receiverTaxNumber = null;
                                        }
                                        if (item.ToString() == Language.Get("Lang.RecipientCountry"))
                                        {
                                            list.receiverCountry = null;
                                        }
                                        if (item.ToString() == Language.Get("Lang.RecipientProvince"))
                                        {
                                            list.receiverProvince = null;
                                        }
                                        if (item.ToString() == Language.Get("Lang.RecipientCity"))
                                        {
                                            list.receiverCity = null;
                                        }
                                        if (item.ToString() == Language.Get("Lang.RecipientPostcode"))
                                        {
                                            list.receiverPostcode = null;
                                        }
                                        if (item.ToString() == Language.Get("Lang.RecipientAddress"))
                                        {
                                            list.receiverAddress = null;
                                        }
                                        if (item.ToString() == Language.Get("Lang.ItemName"))
                                        {
                                            list.cargoName = null;
                                        }
                                        if (item.ToString() == Language.Get("Lang.CargoAlias"))
                                        {
                                            list.cargoAlias = null;
                                        }
                                        if (item.ToString() == Language.Get("Lang.HsCode"))
                                        {
                                            list.cargoHsCode = null;
                                        }
                                        if (item.ToString() == Language.Get("Lang.SKU"))
                                        {
                                            list.cargoSku = null;
                                        }
                                        if (item.ToString() == Language.Get("Lang.Insurance"))
                                        {
                                            list.insuranceFee = null;
                                        }
                                        if (item.ToString() == Language.Get("Lang.DeclaredValue"))
                                        {
                                            list.cargoDeclareValue = null;
                                        }
                                        if (item.ToString() == Language.Get("Lang.Weight"))
                                        {
                                            list.cargoWeight = null;
                                        }
                                        if (item.ToString() == Language.Get("Lang.CargoQuantity"))
                                        {
                                            list.cargoQuantity = null;
                                        }
                                        if (item.ToString() == Language.Get("Lang.GoodsUrl"))
                                        {
                                            list.cargoUrl = null;
                                        }
                                        if (item.ToString() == Language.Get("Lang.CargoUnit"))
                                        {
                                            list.cargoUnit = null;
                                        }
                                        if (item.ToString() == Language.Get("Lang.CargoAttribute"))
                                        {
                                            list.cargoAttribute = null;
                                        }
                                        if (item.ToString() == Language.Get("Lang.CargoMemo"))
                                        {
                                            list.cargoMemo = null;
                                        }
                                        if (item.ToString() == Language.Get("Lang.Memo1"))
                                        {
                                            list.memo1 = null;
                                        }
                                        if (item.ToString() == Language.Get("Lang.Memo2"))
                                        {
                                            list.memo2 = null;
                                        }
                                        if (item.ToString() == Language.Get("Lang.Memo3"))
                                        {
                                            list.memo3 = null;
                                        }
                                        if (item.ToString() == Language.Get("Lang.Memo4"))
                                        {
                                            list.memo4 = null;
                                        }
                                        if (item.ToString() == Language.Get("Lang.Memo5"))
                                        {
                                            list.memo5 = null;
                                        }
                                    }
                                }
                                // Posted, checked and recorded exactly as in the branch without a
                                // weight.
                                order = JsonConvert.SerializeObject(list);
                                var result = DataRequest.Post<string>("/order/update/batch/detail", order, 300000, true);
                                if (result.Status == "success")
                                {
                                    row["RunResult"] = "1";
                                    row["RunResultMsg"] = Language.Get("Lang.RunSuccess");
                                }
                                else
                                {
                                    row["RunResult"] = "2";
                                    row["RunResultMsg"] = result.Message;
                                }
                            }
                        }

                        // Builds a comma-separated id list for OrderFeeBatchWindow, but only when
                        // at least one row had a scale weight.
                        StringBuilder sb = new StringBuilder();
                        if (dtWeight.Rows.Count > 0)
                        {
                            // Walks every row of Data, not only the weighed ones, so each grid row
                            // adds one entry. "WAYBILLNUM" resolves to WaybillNum
                            // case-insensitively, and a DBNull cell gives an empty waybill. For
                            // example, three rows whose lookups return 12, nothing and 15 give
                            // "12,,15,".
                            foreach (DataRow row in Data.Rows)
                            {
                                sb.Append($"{QueryIdByWaybill(row["WAYBILLNUM"].ToString())},");
                            }
                        }

                        // Every entry ends with a comma, so sb is non-empty as soon as the loop
                        // above ran over at least one row.
                        if (sb.Length != 0)
                        {
                            // The window is created and shown on the UI thread through the
                            // dispatcher, since this code runs in DoWork. Invoke blocks the worker
                            // until the window has been shown.
                            Application.Current.Dispatcher.Invoke(delegate
                            {
                                OrderFeeBatchWindow w = new OrderFeeBatchWindow();
                                (w.DataContext as OrderFeeBatchViewModel).Ids = sb.ToString();
                                w.Show();
                            });
                        }

                        if (!string.IsNullOrEmpty(msg))
                        {
                            MessageBox.Show($"{Language.Get("Lang.RunFailed")}{msg}");
                        }
                    }
                }
                catch (Exception ex)
                {
                    // An exception ends all remaining rows. Rows already handled keep the
                    // RunResult values written for them.
                    MessageBox.Show(ex.Message);
                }
            };

            // Runs after DoWork returns, including after an early return or the catch, so
            // IsLoading is cleared in every case.
            worker.RunWorkerCompleted += (sender, e) =>
            {
                IsLoading = false;
            };
            // Returns at once; the rows are processed on the worker while this method's caller
            // continues.
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// Looks up an order id by waybill with a direct query on t_order. Single quotes in the
        /// waybill are doubled so they stay inside the string literal, and a null waybill becomes
        /// an empty literal. Any exception from the query or the conversion yields null, which Run
        /// writes as an empty entry in its id list.
        /// </summary>
        int? QueryIdByWaybill(string waybill)
        {
            try
            {
                var orderDic = DataRequest.QueryDictionary($"select * from t_order where waybill_num = '{waybill?.Replace("'", "''")}'", true);
                // The id is read from the ID key of the returned row dictionary and converted to
                // int?.
                return Converter.Convert<int?>(orderDic["ID"]);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Stores the grid for DeleteRow and KeyDownPaste; a later call replaces the stored grid.
        /// </summary>
        public void Loaded(DataGrid dg)
        {
            _dataGrid = dg;
        }

        /// <summary>
        /// Pastes clipboard text into Data, starting at the first selected cell and addressing
        /// columns by the grid's display order.
        /// </summary>
        public void KeyDownPaste()
        {
            // Aligns DataTable ordinals with the grid's display indexes first, by matching each
            // grid column's SortMemberPath to a column name. A display index can then be used as a
            // table column index below. Grid columns with no matching name leave the table order
            // unchanged.
            var colls = _dataGrid.Columns;
            foreach (var item in colls)
            {
                foreach (DataColumn col in Data.Columns)
                {
                    if (col.ColumnName == item.SortMemberPath)
                    {
                        col.SetOrdinal(item.DisplayIndex);
                        break;
                    }
                }
            }
            // null for an empty clipboard or a failed read, in which case nothing is pasted.
            List<string[]> data = GetExcelPaste();

            if (data != null)
            {
                int rowIndex = 0;
                int colIndex = 0;
                // With no selection the paste starts at row 0, column 0. Otherwise it starts at
                // the row and display column of the first entry in SelectedCells.
                var selCells = _dataGrid.SelectedCells;
                if (selCells.Count > 0)
                {
                    DataGridCellInfo cell = selCells[0];
                    rowIndex = Data.Rows.IndexOf((cell.Item as DataRowView).Row);
                    colIndex = cell.Column.DisplayIndex;
                }
                for (int row = 0; row < data.Count; row++)
                {
                    // Missing rows are appended one at a time, since rowIndex grows by one per
                    // pasted line. For example, pasting 3 lines at row 8 of a 9-row table fills
                    // row 8 and appends rows 9 and 10.
                    if (rowIndex >= Data.Rows.Count)
                    {
                        Data.Rows.Add(Data.NewRow());
                    }
                    // index restarts at the anchor column for each pasted line, so every line
                    // begins in the same column.
                    int index = colIndex;
                    for (int col = 0; col < data[row].Length; col++)
                    {
                        try
                        {
                            // Cells beyond the last table column are dropped for this line, and
                            // the next line still starts at the anchor column.
                            if (index >= Data.Columns.Count)
                                break;

                            // Trim also removes the \r that GetExcelPaste leaves on the last cell
                            // of each line when it splits on \n.
                            Data.Rows[rowIndex][index] = data[row][col].Trim();
                            index++;
                        }
                        catch (Exception ex)
                        {
                            // A cell that fails to store, such as text in the decimal Insurance
                            // column, shows the exception and is skipped. The next pasted cell
                            // still moves one column to the right.
                            MessageBox.Show(ex.ToString());
                            index++;
                        }
                    }
                    rowIndex++;
                }
            }
        }

        /// <summary>
        /// Splits clipboard text into lines on \n and cells on \t, the layout that spreadsheet
        /// copies put on the clipboard.
        /// </summary>
        public List<string[]> GetExcelPaste()
        {
            try
            {
                string str = Clipboard.GetText();
                if (string.IsNullOrEmpty(str)) return null;
                // Trailing line breaks are trimmed first, so a copy ending in a newline adds no
                // empty last row. For example, "a\tb\r\nc\td\r\n" gives [["a","b\r"],["c","d"]].
                string[] strings = str.TrimEnd('\r', '\n').Split('\n');
                List<string[]> data = new List<string[]>();
                for (int i = 0; i < strings.Length; i++)
                {
                    // Lines may have different cell counts, and KeyDownPaste writes as many cells
                    // as each line holds.
                    string[] arr = strings[i].Split('\t');
                    data.Add(arr);
                }
                return data;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return null;
            }
        }

        /// <summary>
        /// 清空DataTable
        /// </summary>
        public void Clear()
        {
            // Removes all rows but keeps the columns and the same table instance, so the binding
            // stays in place.
            Data.Clear();
        }

        /// <summary>
        /// exceL导出数据
        /// </summary>
        public void Export()
        {
            // With nothing to export, a tip is shown and no window opens.
            if (Data == null || Data.Rows.Count == 0)
            {
                MessageBox.Show(Language.Get("Lang.Tips.DataRequired"));
                return;
            }
            // Pairs of header text and column name for the export. CustomsNumber, Insurance and
            // the two run-result columns are not listed, so they do not appear in the exported
            // file.
            List<ExcelGridTextColumn> cols = new List<ExcelGridTextColumn>
            {
                new ExcelGridTextColumn(Language.Get("Lang.State"), "State"),
                new ExcelGridTextColumn(Language.Get("Lang.ServiceType"), "ServiceType"),
                new ExcelGridTextColumn(Language.Get("Lang.TrackingNetwork"), "TrackingNetwork"),
                new ExcelGridTextColumn(Language.Get("Lang.OperationMemo"), "OperationMemo"),
                new ExcelGridTextColumn(Language.Get("Lang.WaybillNumber"), "WaybillNum"),
                new ExcelGridTextColumn(Language.Get("Lang.TransportNumber"), "TransportNumber"),
                new ExcelGridTextColumn(Language.Get("Lang.ReferenceNo"), "ReferenceNo"),
                new ExcelGridTextColumn(Language.Get("Lang.Recipient"), "Recipient"),
                new ExcelGridTextColumn(Language.Get("Lang.RecipientUnit"), "RecipientUnit"),
                new ExcelGridTextColumn(Language.Get("Lang.RecipientPhone"), "RecipientPhone"),
                new ExcelGridTextColumn(Language.Get("Lang.RecipientSms"), "RecipientSms"),
                new ExcelGridTextColumn(Language.Get("Lang.Email"), "Email"),
                new ExcelGridTextColumn(Language.Get("Lang.LicenseNumber"), "LicenseNumber"),
                new ExcelGridTextColumn(Language.Get("Lang.TaxNumber"), "TaxNumber"),
                new ExcelGridTextColumn(Language.Get("Lang.RecipientCountry"), "RecipientCountry"),
                new ExcelGridTextColumn(Language.Get("Lang.RecipientProvince"), "RecipientProvince"),
                new ExcelGridTextColumn(Language.Get("Lang.RecipientCity"), "RecipientCity"),
                new ExcelGridTextColumn(Language.Get("Lang.RecipientPostcode"), "RecipientPostcode"),
                new ExcelGridTextColumn(Language.Get("Lang.RecipientAddress"), "RecipientAddress"),
                new ExcelGridTextColumn(Language.Get("Lang.ItemName"), "ItemName"),
                new ExcelGridTextColumn(Language.Get("Lang.CargoAlias"), "CargoAlias"),
                new ExcelGridTextColumn(Language.Get("Lang.SKU"), "SKU"),
                new ExcelGridTextColumn(Language.Get("Lang.HsCode"), "HsCode"),
                new ExcelGridTextColumn(Language.Get("Lang.DeclaredValue"), "DeclaredValue"),
                new ExcelGridTextColumn(Language.Get("Lang.Weight"), "Weight"),
                new ExcelGridTextColumn(Language.Get("Lang.CargoQuantity"), "CargoQuantity"),
                new ExcelGridTextColumn(Language.Get("Lang.CargoUnit"), "CargoUnit"),
                new ExcelGridTextColumn(Language.Get("Lang.CargoAttribute"), "CargoAttribute"),
                new ExcelGridTextColumn(Language.Get("Lang.GoodsUrl"), "GoodsUrl"),
                new ExcelGridTextColumn(Language.Get("Lang.CargoMemo"), "CargoMemo"),
                new ExcelGridTextColumn(Language.Get("Lang.Memo1"), "Memo1"),
                new ExcelGridTextColumn(Language.Get("Lang.Memo2"), "Memo2"),
                new ExcelGridTextColumn(Language.Get("Lang.Memo3"), "Memo3"),
                new ExcelGridTextColumn(Language.Get("Lang.Memo4"), "Memo4"),
                new ExcelGridTextColumn(Language.Get("Lang.Memo5"), "Memo5"),
            };

            // The export window is given Data, the column list and a localized name, then shown
            // without waiting for it to close.
            ExportWindow win = new ExportWindow();
            (win.DataContext as ExportViewModel).DataSouce = Data;
            (win.DataContext as ExportViewModel).Columns = cols;
            (win.DataContext as ExportViewModel).Name = Language.Get("Lang.ModifyMultipleBatch");
            win.Show();
        }

        /// <summary>
        /// exceL导入数据
        /// </summary>
        public void Import()
        {
            // Appends rows from an Excel file to Data; rows already in the grid stay.
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "Excel文件|*.xls;*.xlsx";
            if (openFileDialog.ShowDialog() == true)
            {
                // Maps localized header text to Data column names and is passed to
                // ExcelHelper.ExcelToTable. The loop below reads the returned table by the mapped
                // names, so a name missing there throws and is reported through the catch.
                Dictionary<string, string> dic = new Dictionary<string, string>();

                dic.Add(Language.Get("Lang.State"), "State");
                dic.Add(Language.Get("Lang.ServiceType"), "ServiceType");
                dic.Add(Language.Get("Lang.TrackingNetwork"), "TrackingNetwork");
                dic.Add(Language.Get("Lang.OperationMemo"), "OperationMemo");
                dic.Add(Language.Get("Lang.WaybillNumber"), "WaybillNum");
                dic.Add(Language.Get("Lang.TransportNumber"), "TransportNumber");
                dic.Add(Language.Get("Lang.ReferenceNo"), "ReferenceNo");
                dic.Add(Language.Get("Lang.Recipient"), "Recipient");
                dic.Add(Language.Get("Lang.RecipientUnit"), "RecipientUnit");
                dic.Add(Language.Get("Lang.RecipientPhone"), "RecipientPhone");
                dic.Add(Language.Get("Lang.RecipientSms"), "RecipientSms");
                dic.Add(Language.Get("Lang.Email"), "Email");
                dic.Add(Language.Get("Lang.LicenseNumber"), "LicenseNumber");
                dic.Add(Language.Get("Lang.TaxNumber"), "TaxNumber");
                dic.Add(Language.Get("Lang.RecipientCountry"), "RecipientCountry");
                dic.Add(Language.Get("Lang.RecipientProvince"), "RecipientProvince");
                dic.Add(Language.Get("Lang.RecipientCity"), "RecipientCity");
                dic.Add(Language.Get("Lang.RecipientPostcode"), "RecipientPostcode");
                dic.Add(Language.Get("Lang.RecipientAddress"), "RecipientAddress");
                dic.Add(Language.Get("Lang.ItemName"), "ItemName");
                dic.Add(Language.Get("Lang.CargoAlias"), "CargoAlias");
                dic.Add(Language.Get("Lang.SKU"), "SKU");
                dic.Add(Language.Get("Lang.HsCode"), "HsCode");
                dic.Add(Language.Get("Lang.DeclaredValue"), "DeclaredValue");
                dic.Add(Language.Get("Lang.Weight"), "Weight");
                dic.Add(Language.Get("Lang.CargoQuantity"), "CargoQuantity");
                dic.Add(Language.Get("Lang.CargoUnit"), "CargoUnit");
                dic.Add(Language.Get("Lang.CargoAttribute"), "CargoAttribute");
                dic.Add(Language.Get("Lang.GoodsUrl"), "GoodsUrl");
                dic.Add(Language.Get("Lang.CargoMemo"), "CargoMemo");
                dic.Add(Language.Get("Lang.Memo1"), "Memo1");
                dic.Add(Language.Get("Lang.Memo2"), "Memo2");
                dic.Add(Language.Get("Lang.Memo3"), "Memo3");
                dic.Add(Language.Get("Lang.Memo4"), "Memo4");
                dic.Add(Language.Get("Lang.Memo5"), "Memo5");
                try
                {
                    DataTable exceltable = ExcelHelper.ExcelToTable(openFileDialog.FileName, dic, "");
                    // Each Excel row becomes a new Data row. Only the mapped columns are copied,
                    // so Insurance and the run-result columns start empty.
                    for (int i = 0; i < exceltable.Rows.Count; i++)
                    {
                        DataRow dr = Data.NewRow();
                        // A DBNull cell becomes an empty string through ToString, so imported
                        // blanks are stored as text.
                        dr["State"] = exceltable.Rows[i]["State"] == null ? "" : exceltable.Rows[i]["State"].ToString();
                        dr["ServiceType"] = exceltable.Rows[i]["ServiceType"] == null ? "" : exceltable.Rows[i]["ServiceType"].ToString();
                        dr["TrackingNetwork"] = exceltable.Rows[i]["TrackingNetwork"] == null ? "" : exceltable.Rows[i]["TrackingNetwork"].ToString();
                        dr["OperationMemo"] = exceltable.Rows[i]["OperationMemo"] == null ? "" : exceltable.Rows[i]["OperationMemo"].ToString();
                        dr["WaybillNum"] = exceltable.Rows[i]["WaybillNum"] == null ? "" : exceltable.Rows[i]["WaybillNum"].ToString();
                        dr["TransportNumber"] = exceltable.Rows[i]["TransportNumber"] == null ? "" : exceltable.Rows[i]["TransportNumber"].ToString();
                        dr["ReferenceNo"] = exceltable.Rows[i]["ReferenceNo"] == null ? "" : exceltable.Rows[i]["ReferenceNo"].ToString();
                        dr["Recipient"] = exceltable.Rows[i]["Recipient"] == null ? "" : exceltable.Rows[i]["Recipient"].ToString();
                        dr["RecipientUnit"] = exceltable.Rows[i]["RecipientUnit"] == null ? "" : exceltable.Rows[i]["RecipientUnit"].ToString();
                        dr["RecipientPhone"] = exceltable.Rows[i]["RecipientPhone"] == null ? "" : exceltable.Rows[i]["RecipientPhone"].ToString();
                        dr["RecipientSms"] = exceltable.Rows[i]["RecipientSms"] == null ? "" : exceltable.Rows[i]["RecipientSms"].ToString();
                        dr["Email"] = exceltable.Rows[i]["Email"] == null ? "" : exceltable.Rows[i]["Email"].ToString();
                        dr["LicenseNumber"] = exceltable.Rows[i]["LicenseNumber"] == null ? "" : exceltable.Rows[i]["LicenseNumber"].ToString();
                        dr["TaxNumber"] = exceltable.Rows[i]["TaxNumber"] == null ? "" : exceltable.Rows[i]["TaxNumber"].ToString();
                        dr["RecipientCountry"] = exceltable.Rows[i]["RecipientCountry"] == null ? "" : exceltable.Rows[i]["RecipientCountry"].ToString();
                        dr["RecipientProvince"] = exceltable.Rows[i]["RecipientProvince"] == null ? "" : exceltable.Rows[i]["RecipientProvince"].ToString();
                        dr["RecipientCity"] = exceltable.Rows[i]["RecipientCity"] == null ? "" : exceltable.Rows[i]["RecipientCity"].ToString();
                        dr["RecipientPostcode"] = exceltable.Rows[i]["RecipientPostcode"] == null ? "" : exceltable.Rows[i]["RecipientPostcode"].ToString();
                        dr["RecipientAddress"] = exceltable.Rows[i]["RecipientAddress"] == null ? "" : exceltable.Rows[i]["RecipientAddress"].ToString();
                        dr["ItemName"] = exceltable.Rows[i]["ItemName"] == null ? "" : exceltable.Rows[i]["ItemName"].ToString();
                        dr["CargoAlias"] = exceltable.Rows[i]["CargoAlias"] == null ? "" : exceltable.Rows[i]["CargoAlias"].ToString();
                        dr["SKU"] = exceltable.Rows[i]["SKU"] == null ? "" : exceltable.Rows[i]["SKU"].ToString();
                        dr["HsCode"] = exceltable.Rows[i]["HsCode"] == null ? "" : exceltable.Rows[i]["HsCode"].ToString();
                        dr["DeclaredValue"] = exceltable.Rows[i]["DeclaredValue"] == null ? "" : exceltable.Rows[i]["DeclaredValue"].ToString();
                        dr["Weight"] = exceltable.Rows[i]["Weight"] == null ? "" : exceltable.Rows[i]["Weight"].ToString();
                        dr["CargoQuantity"] = exceltable.Rows[i]["CargoQuantity"] == null ? "" : exceltable.Rows[i]["CargoQuantity"].ToString();
                        dr["CargoUnit"] = exceltable.Rows[i]["CargoUnit"] == null ? "" : exceltable.Rows[i]["CargoUnit"].ToString();
                        dr["CargoAttribute"] = exceltable.Rows[i]["CargoAttribute"] == null ? "" : exceltable.Rows[i]["CargoAttribute"].ToString();
                        dr["GoodsUrl"] = exceltable.Rows[i]["GoodsUrl"] == null ? "" : exceltable.Rows[i]["GoodsUrl"].ToString();
                        dr["CargoMemo"] = exceltable.Rows[i]["CargoMemo"] == null ? "" : exceltable.Rows[i]["CargoMemo"].ToString();
                        dr["Memo1"] = exceltable.Rows[i]["Memo1"] == null ? "" : exceltable.Rows[i]["Memo1"].ToString();
                        dr["Memo2"] = exceltable.Rows[i]["Memo2"] == null ? "" : exceltable.Rows[i]["Memo2"].ToString();
                        dr["Memo3"] = exceltable.Rows[i]["Memo3"] == null ? "" : exceltable.Rows[i]["Memo3"].ToString();
                        dr["Memo4"] = exceltable.Rows[i]["Memo4"] == null ? "" : exceltable.Rows[i]["Memo4"].ToString();
                        dr["Memo5"] = exceltable.Rows[i]["Memo5"] == null ? "" : exceltable.Rows[i]["Memo5"].ToString();
                        // Rows are added one at a time. If a later row throws, the rows already
                        // added remain in Data.
                        Data.Rows.Add(dr);
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show($"{Language.Get("Lang.ExcelError")}{ex.Message}");
                }
            }
        }

        /// <summary>
        /// 模板下载
        /// </summary>
        /// <param name="grid"></param>
        public void DownloadTemplate(DataGrid grid)
        {
            // The grid's ColumnManager id names which saved column setting to use. With no
            // settings, no id or no entry for the id, the template is produced with no columns.
            string id = (string)grid.GetValue(ColumnManager.IdProperty);
            var setting = SerializeUtils.Deserialize<ColumnSettingModel>();
            List<Column> columns = new List<Column>();
            if (setting != null && id != null && setting.Setting.ContainsKey(id))
            {
                columns = setting.Setting[id];
            }
            List<ExcelGridTextColumn> tcs = new List<ExcelGridTextColumn>();
            // Template columns follow the saved order, each taking the configured header and
            // binding path.
            foreach (var item in columns)
            {
                tcs.Add(new ExcelGridTextColumn(item.Header, item.Path));
            }
            // The template is written through ExportUtils under a localized file name.
            ExportUtils.DownloadTemplate(tcs, Language.Get("Lang.OrderMixedChangeTemplate"));
        }
        #endregion
    }

}
