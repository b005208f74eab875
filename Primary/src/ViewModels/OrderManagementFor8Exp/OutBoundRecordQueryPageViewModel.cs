/*
 * Drives a WPF page that searches outbound orders in an Oracle order table, shows them in a grid
 * with weight and count totals, and lets the user narrow, snapshot, restore, export and batch-edit
 * the results. Query builds filter text and positional parameters from the bound properties,
 * applies a paging window through PageArgument and runs the SQL on a BackgroundWorker. It then
 * replaces or extends DataList, whose setter recomputes the totals. The selection commands read
 * each row's IsSelected column, so they work on tables loaded by Query. The Text and Time labels
 * also hold state: their click handlers cycle them, and Query compares the same localized labels
 * to choose which columns to filter.
 */
using Core.Proxy;
using Export;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Primary.Data;
using Primary.Ext;
using Primary.Models;
using Primary.Models.Settings;
using BRIVABEX.Models.Settings;
using Column = BRIVABEX.Models.Column;
using Primary.Utils;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using Lang = Core.Proxy.Language;

namespace Primary.ViewModels.OrderManagementFor8Exp
{
    class OutBoundRecordQueryPageViewModel : NotificationObject
    {

        /// <summary>
        /// Takes the grid itself as the command parameter so Export can read the grid's
        /// column-layout id from it.
        /// </summary>
        public DelegateCommand<DataGrid> ExportsCommand { get; private set; }
        public DelegateCommand NumCommand { get; private set; }
        public DelegateCommand TimeTextClickCommad { get; private set; }
        public DelegateCommand ForwardingHistoryCommand { get; private set; }
        public DelegateCommand SaveSelectedCommand { get; private set; }
        public DelegateCommand ReturnCommand { get; private set; }
        public DelegateCommand KeepSelectedItemCommand { get; private set; }
        public DelegateCommand RemoveSelectedItemCommand { get; private set; }
        /// <summary>
        /// Filled once in the constructor and reused by Query and RefreshRow; BaseSqlOrder is the
        /// text put into its {1} slot.
        /// </summary>
        private string BaseSql;
        private string BaseSqlOrder;
        public DelegateCommand LoadedCommand { get; set; }
        public DelegateCommand UnLoadedCommand { get; set; }
        public DelegateCommand RefreshCommand { get; set; }
        public DelegateCommand<string> QueryCommand { get; set; }
        public DelegateCommand ClearCommand { get; set; }
        public DelegateCommand RowDoubleClickCommand { get; set; }
        public DelegateCommand<string> MenuCommand { get; set; }

        private string _selectionFormat;
        public string SelectionFormat
        {
            get { return _selectionFormat; }
            set
            {
                _selectionFormat = value;
                RaisePropertyChanged(() => SelectionFormat);
            }
        }

        /// <summary>
        /// Starts as the waybill label. Query treats any value other than the waybill and transport
        /// labels as a search across four number columns together.
        /// </summary>
        private string text = Lang.Get("Lang.WaybillNumber");
       
        public string Text
        {
            get { return text; }
            set
            {
                text = value;
                RaisePropertyChanged(() => Text);
            }
        }

        private int _totalCount;
        public int TotalCount
        {
            get { return _totalCount; }
            set { _totalCount = value; RaisePropertyChanged(() => TotalCount); }
        }

        private int _pageCount;
        public int PageCount
        {
            get { return _pageCount; }
            set { _pageCount = value; RaisePropertyChanged(() => PageCount); }
        }



        /// <summary>
        /// Holds a WPF Visibility name as a string. It starts as "Collapsed", becomes "Visible"
        /// once SaveData receives rows, and Return sets it back to "Collapsed".
        /// </summary>
        private string _visible = "Collapsed";
        public string Visible
        {
            get { return _visible; }
            set
            {
                _visible = value;
                RaisePropertyChanged(() => Visible);
            }
        }
        private DataTable _saveData;
        public DataTable SaveData
        {
            get { return _saveData; }
            set
            {
                _saveData = value;
                // Writes the backing field and raises the notification directly. A null or empty
                // table leaves the current visibility as it is, so this setter can show the
                // snapshot panel but never hides it.
                if (_saveData != null && _saveData.Rows.Count > 0)
                {
                    _visible = "Visible";
                    RaisePropertyChanged(() => Visible);
                }
                RaisePropertyChanged(() => SaveData);
            }
        }



        private List<IntEntry> _dataStatus;
        public List<IntEntry> DataStatus
        {
            get { return _dataStatus; }
            set { _dataStatus = value; RaisePropertyChanged(() => DataStatus); }
        }

        private double? _tatalWeight = 0.00;
        public double? TatalWeight
        {
            get { return _tatalWeight; }
            set { _tatalWeight = value; RaisePropertyChanged(() => TatalWeight); }
        }

        private double? _totalOrder;
        public double? TotalOrder
        {
            get { return _totalOrder; }
            set { _totalOrder = value; RaisePropertyChanged(() => TotalOrder); }
        }


        private string _time = Lang.Get("Lang.CreationTime");
        public string Time
        {
            get
            {
                return _time;
            }
            set
            {
                _time = value;
                RaisePropertyChanged(() => Time);
            }
        }

        private DataTable _dataList;
        public DataTable DataList
        {
            get { return _dataList; }
            set
            {
                _dataList = value;
                // The "true" filter in Compute includes every row, so TatalWeight is the sum of
                // ACTUALWEIGHT (weight/1000 in BaseSql) over the whole table. For example, rows of
                // 1.2 and 0.8 give 2.0 and TotalOrder 2, and assigning null makes both null.
                // Adding or removing rows in place does not run this setter, so callers reassign
                // the table to refresh the totals.
                TatalWeight = Core.Proxy.Converter.Convert<double?>(value?.Compute("sum(ACTUALWEIGHT)", "true"));
                TotalOrder = value?.Rows.Count;
                RaisePropertyChanged(() => DataList);
            }
        }

        private DataRowView _row;
        public DataRowView Row
        {
            get { return _row; }
            set { _row = value; RaisePropertyChanged(() => Row); }
        }

        private int? _selectedIndex;
        public int? SelectedIndex
        {
            get { return _selectedIndex; }
            set
            {
                _selectedIndex = value;
                RaisePropertyChanged(() => SelectedIndex);
            }
        }

        private bool? _isLoading = false;
        public bool? IsLoading
        {
            get { return _isLoading; }
            set
            {
                _isLoading = value;
                RaisePropertyChanged(() => IsLoading);
            }
        }

        private MenuPermition _permition = new MenuPermition();
        public MenuPermition Permition
        {
            get { return _permition; }
            set
            {
                _permition = value;
                RaisePropertyChanged(() => Permition);
            }
        }

        private string _waybillNumber;
        public string WaybillNumber
        {
            get { return _waybillNumber; }
            set
            {
                _waybillNumber = value;
                RaisePropertyChanged(() => WaybillNumber);
            }
        }
        private string _source;
        public string Source
        {
            get { return _source; }
            set
            {
                _source = value;
                RaisePropertyChanged(() => Source);
            }
        }



        private string _distributeProvider;
        public string DistributeProvider
        {
            get
            {
                return _distributeProvider;
            }
            set
            {
                _distributeProvider = value;
                RaisePropertyChanged(() => DistributeProvider);
            }
        }


        /// <summary>
        /// Kept as text for the input box and parsed to an int only when Query uses it.
        /// </summary>
        private string _numberOfdaysOfStagnation;
        public string NumberOfdaysOfStagnation
        {
            get
            {
                return _numberOfdaysOfStagnation;
            }
            set
            {
                _numberOfdaysOfStagnation = value;
                RaisePropertyChanged(() => NumberOfdaysOfStagnation);
            }
        }


        /// <summary>
        /// Four menu-item visibility flags. Three start Collapsed, while ModVisible starts at
        /// default(Visibility), which is Visible.
        /// </summary>
        public class MenuPermition : NotificationObject
        {
            private Visibility _cancelVisible = Visibility.Collapsed;
            public Visibility CancelVisible
            {
                get
                {
                    return _cancelVisible;
                }
                set
                {
                    _cancelVisible = value;
                    RaisePropertyChanged(() => CancelVisible);
                }
            }
            private Visibility _reCalVisible = Visibility.Collapsed;
            public Visibility ReCalVisible
            {
                get
                {
                    return _reCalVisible;
                }
                set
                {
                    _reCalVisible = value;
                    RaisePropertyChanged(() => ReCalVisible);
                }
            }
            private Visibility _forwardToVisible = Visibility.Collapsed;
            public Visibility ForwardToVisible
            {
                get
                {
                    return _forwardToVisible;
                }
                set
                {
                    _forwardToVisible = value;
                    RaisePropertyChanged(() => ForwardToVisible);
                }
            }
            private Visibility _modVisibleVisibility;
            public Visibility ModVisible
            {
                get
                {
                    return _modVisibleVisibility;
                }
                set
                {
                    _modVisibleVisibility = value;
                    RaisePropertyChanged(() => ModVisible);
                }
            }
        }


        private DateTime? _startTime;
        public DateTime? StartTime
        {
            get { return _startTime; }
            set
            {
                _startTime = value;
                RaisePropertyChanged(() => StartTime);
            }
        }

        private DateTime? _endTime;
        public DateTime? EndTime
        {
            get { return _endTime; }
            set
            {
                _endTime = value;
                RaisePropertyChanged(() => EndTime);
            }
        }
        /// <summary>
        /// Positional values for the '?' placeholders in the SQL being built. Query replaces the
        /// list on each run and BuildInClause appends to it, so values must be added in the same
        /// order as their placeholders appear in the text.
        /// </summary>
        private List<object> parameters;
        public OutBoundRecordQueryPageViewModel()
        {
            ExportsCommand = new DelegateCommand<DataGrid>(Export);
            RemoveSelectedItemCommand = new DelegateCommand(RemoveSelectedItem);
            KeepSelectedItemCommand = new DelegateCommand(KeepSelectedItem);
            SaveSelectedCommand = new DelegateCommand(SaveSelected);
            ReturnCommand = new DelegateCommand(Return);
            NumCommand = new DelegateCommand(NumTextClick);
            TimeTextClickCommad = new DelegateCommand(TimeTexCilck);
            RefreshCommand = new DelegateCommand(Refresh);
            QueryCommand = new DelegateCommand<string>(Query);
            MenuCommand = new DelegateCommand<string>(MenuClick);
            ClearCommand = new DelegateCommand(Clear);
            // Status choices for the status picker come from EnumProvider with Optional set.
            EnumProvider task = new EnumProvider { Optional = true };
            DataStatus = task.OutboundStatus;
            DynamicDataProvider dynamicData = new DynamicDataProvider() { Optional = true };


            // Each order is joined only to its latest tracking item: row_number restarts for each
            // ORDER_ID, ordered by newest time and then highest id, and rn = '1' keeps the first.
            // DAYS is the ceiling of the days since that item, so 2.3 days gives 3, and it is null
            // for orders with no tracking. The outer select lets filters use the computed DAYS and
            // ACTUALWEIGHT columns through alias T.
            BaseSql = @"
                             SELECT * from(SELECT t.*, (ceil(sysdate - tt.time)) days,tt.time,tt.location,tt.info,t.weight/1000  ACTUALWEIGHT
                      FROM ixderex.t_order t
                      left join (SELECT *
                                   FROM (select t.*,
                                                row_number() over(partition by T.ORDER_ID order by T.time desc, t.id desc) rn
                                           from ixderex.t_tracking_item t)
                                  where rn = '1') tt
                        on t.id = tt.order_id) t where 1=1
                       {0} {1}";
            BaseSqlOrder = " ORDER BY T.ID DESC";
        }

        /// <summary>
        /// Resets the number, date-range and provider filters. Source and NumberOfdaysOfStagnation
        /// keep their values, and no new query runs.
        /// </summary>
        private void Clear()
        {
            WaybillNumber = "";
            StartTime = null;
            EndTime = null;
            DistributeProvider = null;
            Toast.Show(Lang.Get("Lang.DoneClear"));
        }

        private void TimeTexCilck()
        {
            // Cycles creation, outbound and sign date, then back to creation. Query maps the same
            // three labels to create_date, OUTBOUND_TIME and sign_date. If Time holds any other
            // string, neither the cycle nor the date filter does anything.
            if (Time == Lang.Get("Lang.CreationTime"))
            {
                Time = Lang.Get("Lang.CheckOutDate");
            }
            else if (Time == Lang.Get("Lang.CheckOutDate"))
            {
                Time = Lang.Get("Lang.SIGN_DATE");
            }
            else if (Time == Lang.Get("Lang.SIGN_DATE"))
            {
                Time = Lang.Get("Lang.CreationTime");
            }
        }


        private void Export(DataGrid grid)
        {
            if (DataList == null || DataList.Columns.Count == 0)
            {
                MessageBox.Show(Lang.Get("Lang.Tips.DataRequired"));
                return;
            }
            // Export columns come from the user's saved layout for this grid, looked up by the
            // grid's ColumnManager.IdProperty value in the deserialized ColumnSettingModel.
            string id = (string)grid.GetValue(ColumnManager.IdProperty);
            ColumnSettingModel columnSettingModel = SerializeUtils.Deserialize<ColumnSettingModel>();
            List<Column> columns = new List<Column>();
            if (columnSettingModel != null && id != null && columnSettingModel.Setting.ContainsKey(id))
            {
                columns = columnSettingModel.Setting[id];
            }
            List<ExcelGridTextColumn> gridColumns = new List<ExcelGridTextColumn>();
            foreach (Column column in columns)
            {
                gridColumns.Add(new ExcelGridTextColumn(column.Header, column.Path));
            }
            // The fixed list below is used when no layout was saved, the grid has no id, or the
            // saved layout is empty. Its paths are query column names, including DAYS and
            // ACTUALWEIGHT computed in BaseSql and TIME, LOCATION and INFO from the joined latest
            // tracking item.
            if (gridColumns.Count.Equals(0))
            {
                gridColumns.Add(new ExcelGridTextColumn(Lang.Get("Lang.NumberOfdaysOfStagnation"), "DAYS"));
                gridColumns.Add(new ExcelGridTextColumn(Lang.Get("Lang.WaybillNumber"), "TRACKING_NUMBER"));
                gridColumns.Add(new ExcelGridTextColumn(Lang.Get("Lang.DISPATCH_NUMBER"), "TRANSFER_NUM"));
                gridColumns.Add(new ExcelGridTextColumn(Lang.Get("Lang.BLNumber"), "WAYBILL_NUMBER"));
                gridColumns.Add(new ExcelGridTextColumn(Lang.Get("Lang.LogisticsList"), "LOGISTICS_ORDER_CODE"));
                gridColumns.Add(new ExcelGridTextColumn(Lang.Get("Lang.Quantity"), "SUB_PARCEL_QUANTITY"));
                gridColumns.Add(new ExcelGridTextColumn(Lang.Get("Lang.Weight"), "ACTUALWEIGHT"));
                gridColumns.Add(new ExcelGridTextColumn(Lang.Get("Lang.ReferenceNo"), "SEGMENT_CODE"));
                gridColumns.Add(new ExcelGridTextColumn(Lang.Get("Lang.Memo"), "MEMO"));
                gridColumns.Add(new ExcelGridTextColumn(Lang.Get("Lang.CREATE_USER"), "CREATE_USER"));
                gridColumns.Add(new ExcelGridTextColumn(Lang.Get("Lang.CreationDate"), "CREATE_DATE"));
                gridColumns.Add(new ExcelGridTextColumn(Lang.Get("Lang.OUT_DATE"), "OUTBOUND_TIME"));
                gridColumns.Add(new ExcelGridTextColumn(Lang.Get("Lang.SIGN_DATE"), "SIGN_DATE"));
                gridColumns.Add(new ExcelGridTextColumn(Lang.Get("Lang.ReceivePName"), "RECEIVER_NAME"));
                gridColumns.Add(new ExcelGridTextColumn(Lang.Get("Lang.ReceiveAddress"), "RECEIVER_ADDRESS"));
                gridColumns.Add(new ExcelGridTextColumn(Lang.Get("Lang.ReceiveCity"), "RECEIVER_CITY"));
                gridColumns.Add(new ExcelGridTextColumn(Lang.Get("Lang.ReceivePostCode"), "RECEIVER_ZIP_CODE"));
                gridColumns.Add(new ExcelGridTextColumn(Lang.Get("Lang.ReceiveProvince"), "RECEIVER_PROVINCE"));
                gridColumns.Add(new ExcelGridTextColumn(Lang.Get("Lang.ReceiveCountry"), "RECEIVER_COUNTRY"));
                gridColumns.Add(new ExcelGridTextColumn(Lang.Get("Lang.ReceiverTaxNumber"), "RECEIVER_PHONE"));
                gridColumns.Add(new ExcelGridTextColumn(Lang.Get("Lang.ReceiverID"), "RECEIVER_IDENTITY_ID"));
                gridColumns.Add(new ExcelGridTextColumn(Lang.Get("Lang.Source"), "SOURCE"));
                gridColumns.Add(new ExcelGridTextColumn(Lang.Get("Lang.TransportNumber"), "TRANSFER_NUM"));
                gridColumns.Add(new ExcelGridTextColumn(Lang.Get("Lang.DistributeProvider"), "DISTRIBUTE_PROVIDER"));
                gridColumns.Add(new ExcelGridTextColumn(Lang.Get("Lang.DistributeNumber"), "DISTRIBUTE_NUMBER"));
                gridColumns.Add(new ExcelGridTextColumn(Lang.Get("Lang.LatestTrackUpdateTime"), "TIME"));
                gridColumns.Add(new ExcelGridTextColumn(Lang.Get("Lang.LatestTrackLocation"), "LOCATION"));
                gridColumns.Add(new ExcelGridTextColumn(Lang.Get("Lang.LatestTrackInformation"), "INFO"));

            }
            // The export window gets the live DataList, not a copy, together with the chosen
            // columns and a localized title. Show returns at once, so the page stays usable while
            // exporting.
            Controls.ExportWindow exportWindow = new Controls.ExportWindow();
            (exportWindow.DataContext as Controls.ViewModels.ExportViewModel).DataSouce = DataList;
            (exportWindow.DataContext as Controls.ViewModels.ExportViewModel).Columns = gridColumns;
            (exportWindow.DataContext as Controls.ViewModels.ExportViewModel).Name = Lang.Get("Lang.evveRenOrderManagement");
            exportWindow.Show();
        }


        private void KeepSelectedItem()
        {
            try
            {
                if (DataList == null)
                {
                    MessageBox.Show(Lang.Get("Lang.PleaseCheckTheSata"));
                    return;
                }
                // Selected rows are found by parsing each row's IsSelected text. A value other
                // than True or False, such as the empty string from DBNull, throws, and the catch
                // shows the message.
                var rows = DataList.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).ToList();
                DataTable FilltableSaveData = new DataTable();
                // Clone copies only the schema, so the new table has DataList's columns and no
                // rows. Assigning it to DataList below runs the setter, which recomputes
                // TatalWeight and TotalOrder over the kept rows.
                FilltableSaveData = DataList.Clone();
                TatalWeight = 0.00;
                foreach (DataRow rowName in rows)
                {
                    FilltableSaveData.Rows.Add(rowName.ItemArray);
                    TatalWeight += Converter.Convert<double?>(rowName["ACTUALWEIGHT"].ToString());
                }
                DataList = FilltableSaveData;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void RemoveSelectedItem()
        {
            try
            {
                if (DataList == null)
                {
                    MessageBox.Show(Lang.Get("Lang.PleaseCheckTheSata"));
                    return;
                }
                // The selected rows are copied into a list before anything is removed, because
                // removing rows while enumerating the same Rows collection would throw.
                var rows = DataList.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).ToList();
                foreach (DataRow drow in rows)
                {
                    TatalWeight -= Converter.Convert<double?>(drow["ACTUALWEIGHT"].ToString());
                    DataList.Rows.Remove(drow);
                    // Reassigning the table to itself runs the DataList setter, which recomputes
                    // totals from the remaining rows and notifies the grid.
                    DataList = DataList;
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// 保存查询数据
        /// </summary>
        public void SaveSelected()
        {
            try
            {
                if (DataList == null)
                {
                    MessageBox.Show(Lang.Get("Lang.PleaseCheckTheSata"));
                    return;
                }
                // Copies the selected rows into a fresh table with DataList's schema and stores it
                // in SaveData, which shows the snapshot panel when at least one row was selected.
                // DataList itself is left unchanged, and Return later puts this snapshot back into
                // the grid.
                var rows = DataList.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).ToList();
                DataTable FilltableSaveData = new DataTable();
                FilltableSaveData = DataList.Clone();
                foreach (DataRow rowName in rows)
                {
                    FilltableSaveData.Rows.Add(rowName.ItemArray);
                }
                SaveData = FilltableSaveData;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }

        /// <summary>
        /// 单号类型点击
        /// </summary>
        public void NumTextClick()
        {
            try
            {
                // Cycles waybill, transport, reference and mixed, then back to waybill. Query uses
                // this label to pick the column or columns that the number list is matched
                // against.
                if (Text == Lang.Get("Lang.WaybillNumber"))
                {
                    Text = Lang.Get("Lang.TransportNumber");
                }
                else if (Text == Lang.Get("Lang.TransportNumber"))
                {
                    Text = Lang.Get("Lang.ReferenceNo");
                }
                else if (Text == Lang.Get("Lang.ReferenceNo"))
                {
                    Text = Lang.Get("Lang.MixedNumber");
                }
                else if (Text == Lang.Get("Lang.MixedNumber"))
                {
                    Text = Lang.Get("Lang.WaybillNumber");
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// 菜单
        /// </summary>
        /// <param name="type"></param>
        public void MenuClick(String type)
        {
            // Only "UpdateMemo" is handled here; any other menu type does nothing.
            if (type == "UpdateMemo")
            {
                if (DataList == null)
                {
                    MessageBox.Show(Lang.Get("Lang.PleaseCheckTheSata"));
                    return;
                }
                OrderUpdateBatchWindow orderUpdateBatchWindow = new OrderUpdateBatchWindow();

                // This stays a deferred LINQ query over DataList, so the dialog's view model sees
                // the rows that are selected when it enumerates them, not a fixed copy.
                var rows = DataList.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString()));
                if (rows == null)
                {
                    return;
                }
                // Builds each selected TRACKING_NUMBER followed by a newline, so two rows give
                // "A1\nB2\n".
                string numbers = "";
                foreach (DataRow row in rows)
                {
                    numbers += row["TRACKING_NUMBER"].ToString() + "\n";
                }
                (orderUpdateBatchWindow.DataContext as OrderUpdateBatchViewModel).Numbers = numbers;
                (orderUpdateBatchWindow.DataContext as OrderUpdateBatchViewModel).DataRow = rows;
                // A dialog result of true reruns the search as a fresh query ("1"), so the grid
                // shows the updated memos.
                var result = orderUpdateBatchWindow.ShowDialog();
                if (result == true)
                {
                    Query("1");
                }
            }
        }


        /// <summary>
        /// 返回
        /// </summary>
        public void Return()
        {
            try
            {
                // Restores the snapshot taken by SaveSelected through the DataList setter, so the
                // totals match it, and hides the snapshot panel. If nothing was saved, SaveData is
                // null and the grid becomes null too.
                DataList = SaveData;
                Visible = "Collapsed";
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }


        /// <summary>
        /// Type "1" is a fresh search that clears the grid and replaces it, and type "2" fetches
        /// the next block and appends it. Filters are added only for properties that are set, in
        /// this order: start date, end date, number list, provider, source and stagnation days. The
        /// values in parameters follow the same order as the placeholders.
        /// </summary>
        private void Query(string type)
        {
            try
            {
                string sql = "";
                parameters = new List<object>();
                if (StartTime != null)
                {
                    // The date is formatted with the invariant culture as yyyy-MM-dd to match the
                    // 'yyyy-MM-dd' mask. Dates are written into the SQL text, so they add no
                    // parameters.
                    string x1 = StartTime.Value.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                    // The result has the shape TO_DATE('<yyyy-MM-dd>','yyyy-MM-dd'). Because the
                    // column is passed through trunc before comparing, any time on the start day
                    // passes the lower bound.
                    string xs = $@"{"TO_DATE('"}{x1}{"','yyyy-MM-dd')"}";
                    if (Time == Lang.Get("Lang.CreationTime"))
                    {
                        sql += $@" AND trunc(t.create_date)>={xs}";
                    }
                    else if (Time == Lang.Get("Lang.CheckOutDate"))
                    {
                        sql += $@" AND trunc(t.OUTBOUND_TIME)>={xs}";
                    }
                    else if (Time == Lang.Get("Lang.SIGN_DATE"))
                    {
                        sql += $@" AND trunc(t.sign_date)>={xs}";
                    }
                }
                if (EndTime != null)
                {
                    // The end bound covers the whole end day for the same reason: trunc moves each
                    // column value to midnight before <= is applied.
                    string x1 = EndTime.Value.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                    string xs = $@"{"TO_DATE('"}{x1}{"','yyyy-MM-dd')"}";
                    if (Time == Lang.Get("Lang.CreationTime"))
                    {
                        sql += $@" AND trunc(t.create_date)<={xs}";
                    }
                    else if (Time == Lang.Get("Lang.CheckOutDate"))
                    {
                        sql += $@" AND trunc(t.OUTBOUND_TIME)<={xs}";
                    }
                    else if (Time == Lang.Get("Lang.SIGN_DATE"))
                    {
                        sql += $@" AND trunc(t.sign_date)<={xs}";
                    }
                }
                List<String> orderList = new List<string>();
                if (!string.IsNullOrWhiteSpace(WaybillNumber))
                {
                    // Splits on CRLF or a lone CR only, then trims each piece and drops blank
                    // lines. Text that uses only LF line breaks stays a single entry.
                    string[] mailNos = Regex.Split(WaybillNumber, "\r\n|\r", RegexOptions.IgnoreCase);
                    for (int i = 0; i < mailNos.Length; i++)
                    {
                        //空格处理
                        if (!mailNos[i].ToString().Trim().Equals(""))
                        {
                            string str = mailNos[i].ToString().Trim();
                            orderList.Add(str);
                        }
                    }
                    // The waybill label searches TRACKING_NUMBER and the transport label searches
                    // TRANSFER_NUM. Any other label, including reference and mixed, searches four
                    // columns joined with or. In that case BuildInClause runs four times, so
                    // parameters receives the whole number list four times, in the same order as
                    // the four clauses.
                    if (Text == Lang.Get("Lang.WaybillNumber"))
                    {
                        sql += $@"and ({BuildInClause(orderList, " t.TRACKING_NUMBER ")})";
                    }
                    else if (Text == Lang.Get("Lang.TransportNumber"))
                    {
                        sql += $@"and ({BuildInClause(orderList, " t.TRANSFER_NUM ")})";
                    }
                    else if (Text == Lang.Get("Lang.TransportNumber"))
                    {
                        sql += $@"and ({BuildInClause(orderList, " t.TRANSFER_NUM ")})";
                    }
                    else
                    {
                        string waybillIn = BuildInClause(orderList, " t.WAYBILL_NUM ");
                        string transferIn = BuildInClause(orderList, " t.TRANSFER_NUM ");
                        string referIn = BuildInClause(orderList, " t.REFER_NO ");
                        string distributeIn = BuildInClause(orderList, " t.distribute_number ");
                        sql += $@"and ({waybillIn} or {transferIn} or {referIn} or {distributeIn})";
                    }
                }
                if (!string.IsNullOrEmpty(DistributeProvider))
                {
                    sql += " and T.distribute_provider =?";
                    parameters.Add(DistributeProvider);
                }
                if (!string.IsNullOrEmpty(Source))
                {
                    sql += " and T.Source =?";
                    parameters.Add(Source);
                }
                // int.Parse throws FormatException on text that isn't a whole number; the outer
                // catch shows it and no query runs. T.DAYS is the stagnation column computed in
                // BaseSql.
                if (!string.IsNullOrEmpty(NumberOfdaysOfStagnation))
                {
                    sql += " and T.DAYS =?";
                    parameters.Add(int.Parse(NumberOfdaysOfStagnation));
                }


                // PageArgument keeps RowsStart and RowsEnd between calls, so "2" continues from
                // the last window. With PageCount 5000, type "1" gives (5000, 0), and each
                // following "2" gives (10000, 5000), then (15000, 10000). Any other type leaves
                // the window unchanged.
                if (type == "1")
                {
                    PageArgument.RowsStart = PageCount;
                    PageArgument.RowsEnd = 0;
                }
                if (type == "2")
                {
                    PageArgument.RowsEnd = PageArgument.RowsStart;
                    PageArgument.RowsStart += 5000;
                }
                // The filters and ordering are put into BaseSql first, and then
                // SqlUtils.ConvertSql applies the RowsStart/RowsEnd window to the whole statement.
                QuerySql = String.Format(SqlUtils.ConvertSql(String.Format(BaseSql, sql, BaseSqlOrder), PageArgument.RowsStart, PageArgument.RowsEnd));
                if (!String.IsNullOrEmpty(QuerySql))
                {
                    // DoWork runs off the UI thread, so clearing the bound table goes through the
                    // dispatcher. If the query throws, the message is shown and e.Result stays
                    // null, and the completion handler then leaves DataList unchanged.
                    BackgroundWorker backgroundWorker = new BackgroundWorker();
                    backgroundWorker.DoWork += (sender, e) =>
                    {
                        try
                        {
                            if (type == "1")
                            {
                                Application.Current.Dispatcher.Invoke(new Action(() => DataList?.Clear()));
                            }
                            IsLoading = true;
                            // The selection commands depend on each row's IsSelected value, which
                            // this call's IsSelectedDefaultFalse option governs.
                            var ds = DataRequest.Query(QuerySql, parameters.ToArray(),DataColumnUtils.IsSelectedDefaultFalse, true);
                            e.Result = ds;
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(ex.Message);
                        }
                    };
                    // BackgroundWorker raises this on the thread that started it, which is the UI
                    // thread for these commands, so DataList can be assigned directly. Type "1"
                    // replaces the table and its setter recomputes the totals. Type "2" copies
                    // each row's values into the existing table, and TotalCount then counts every
                    // row loaded so far, for example 5000 + 3000 = 8000.
                    backgroundWorker.RunWorkerCompleted += (sender, e) =>
                    {
                        DataTable result = (DataTable)e.Result;
                        if (result != null)
                        {
                            if (type == "1")
                            {
                                DataList = result;
                            }
                            if (type == "2")
                            {
                                foreach (DataRow rowName in result.Rows)
                                {
                                    DataList.Rows.Add(rowName.ItemArray);
                                }
                            }
                            TotalCount = DataList.Rows.Count;
                        }
                        // Shown whenever the table ends up empty, which includes a failed fresh
                        // search, since that table was already cleared.
                        if (DataList == null || DataList.Rows.Count == 0)
                        {
                            Toast.Show(Lang.Get("Lang.QueryEmpty"));
                        }
                        IsLoading = false;
                    };
                    backgroundWorker.RunWorkerAsync();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Emits one "column in (?,?,…)" per block of up to 1000 values, because Oracle accepts at
        /// most 1000 expressions in one IN list. The blocks are joined with or, and each block's
        /// values are appended to parameters in order. For example, 2500 numbers give blocks of
        /// 1000, 1000 and 500 placeholders. An empty list gives "1=0", which matches no row.
        /// </summary>
        private string BuildInClause(List<string> values, string column)
        {
            List<string> parts = new List<string>();
            for (int i = 0; i < values.Count; i += 1000)
            {
                List<string> chunk = values.Skip(i).Take(1000).ToList();
                parts.Add(column + " in (" + string.Join(",", chunk.Select(v => "?")) + ")");
                parameters.AddRange(chunk);
            }
            return parts.Count == 0 ? "1=0" : string.Join(" or ", parts);
        }

        /// <summary>
        /// Returns null for a null or empty table, and the same instance when the condition is
        /// blank. Otherwise it returns a new table with the source schema and imported copies of
        /// the rows matching the DataTable.Select expression, such as "DAYS &gt; 10". A null
        /// condition throws at Trim.
        /// </summary>
        public static DataTable GetDataFilter(DataTable data, string condition)
        {
            if (data != null && data.Rows.Count > 0)
            {
                if (condition.Trim() == "")
                {
                    return data;
                }
                DataTable newData = new DataTable();
                newData = data.Clone();
                DataRow[] dataRows = data.Select(condition);
                for (int i = 0; i < dataRows.Length; i++)
                {
                    newData.ImportRow(dataRows[i]);
                }
                return newData;
            }
            return null;
        }


        private void Refresh()
        {
            // Runs a fresh search, which resets the paging window from PageCount.
            Query("1");
        }

        public void Search(string str)
        {

        }

        /// <summary>
        /// Reloads one order by id with a (10, 0) window and copies the first returned row's values
        /// into every DataList row with that ID, in place. The reloaded row must have the same
        /// column layout as DataList for the ItemArray copy to line up. A null id returns without
        /// querying.
        /// </summary>
        private void RefreshRow(int? id)
        {
            if (!id.HasValue)
            {
                return;
            }
            // The id is an int, so the interpolated filter contains only digits.
            string where = $"and t.id={id}";
            var q = SqlUtils.ConvertSql(String.Format(BaseSql, where, BaseSqlOrder), 10, 0);
            DataTable newData = DataList.Clone();
            newData = DataRequest.Query(q, DataColumnUtils.IsSelectedDefaultTrue, true);
            DataRow dataRow = newData?.Rows[0];
            var rows = DataList.Select($"[ID] = {id}").ToList();
            rows.ForEach(r => { r.ItemArray = dataRow.ItemArray; });
        }
        /// <summary>
        /// Holds the last full SQL built by Query. The background worker reads this property at run
        /// time, not a local copy.
        /// </summary>
        private string _querySql;

        public string QuerySql
        {
            get { return _querySql; }
            set
            {
                _querySql = value; RaisePropertyChanged(() => QuerySql);
            }
        }
    }

}
