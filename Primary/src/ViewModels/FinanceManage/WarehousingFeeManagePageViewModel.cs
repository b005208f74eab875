/*
 * Lists unbilled warehousing fee rows and lets the user act on them. Query builds a filtered
 * Oracle SQL statement from the bound filter properties and loads the result on a background
 * worker into DataList. After each load it totals quantity, volume and fee. Other commands keep,
 * remove or stash the selected rows, restore the stash, export the table through an export window,
 * or post the selected fee ids to a billing endpoint. Every selection-based command reads the
 * IsSelected column of each DataRow, so it only works on a table that a query has filled.
 */
using Core.Proxy;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Primary.Models.Settings;
using ColumnSettingModel = BRIVABEX.Models.Settings.ColumnSettingModel;
using Column = BRIVABEX.Models.Column;
using Primary.Utils;
using Primary.Views.WIN;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using Newtonsoft.Json;
using BRIVABEX.Models.Settings;

namespace Primary.ViewModels.FinanceManage
{
    partial class WarehousingFeeManagePageViewModel : NotificationObject
    {
        /// <summary>
        /// The command receives the DataGrid itself so that Export can read the grid's
        /// column-setting id from an attached property.
        /// </summary>
        public DelegateCommand<System.Windows.Controls.DataGrid> ExportCommand { get; private set; }
        public DelegateCommand ClientCommand { get; set; }
        public DelegateCommand LoadedCommand { get; set; }
        public DelegateCommand UnLoadedCommand { get; set; }
        public DelegateCommand RefreshCommand { get; set; }
        public DelegateCommand<string> QueryCommand { get; set; }
        public DelegateCommand RowDoubleClickCommand { get; set; }
        /// <summary>
        /// Bound to Search, whose body is empty, so invoking this action changes nothing.
        /// </summary>
        public Action<string> SearchAction { get; set; }
        public DelegateCommand<string> MenuCommand { get; set; }
        public DelegateCommand SaveSelectedCommand { get; private set; }
        public DelegateCommand ReturnCommand { get; private set; }
        public DelegateCommand KeepSelectedItemCommand { get; private set; }
        public DelegateCommand RemoveSelectedItemCommand { get; private set; }
        /// <summary>
        /// Holds a Visibility name as text, either "Collapsed" or "Visible". It starts collapsed,
        /// the SaveData setter switches it to visible, and Return collapses it again.
        /// </summary>
        private string _visible = "Collapsed";
        public string Visible
        {
            get { return _visible; }
            set
            {
                _visible = value;
                RaisePropertyChanged("visible");
            }
        }
        /// <summary>
        /// BaseSql has two format slots: {0} receives the filter clause Query builds, and {1}
        /// receives BaseSqlOrder.
        /// </summary>
        private string BaseSql;
        private string BaseSqlOrder;

        /// <summary>
        /// Quantity, Volume and WarehousingFee hold the column sums of the loaded table as text,
        /// recomputed after every successful load.
        /// </summary>
        private string _quantity;

        public string Quantity
        {
            get { return _quantity; }
            set
            {
                _quantity = value;
                RaisePropertyChanged("Quantity");
            }
        }
        private string _volume;

        public string Volume
        {
            get { return _volume; }
            set
            {
                _volume = value;
                RaisePropertyChanged("Volume");
            }
        }
        private string _warehousingFee;

        public string WarehousingFee
        {
            get { return _warehousingFee; }
            set
            {
                _warehousingFee = value;
                RaisePropertyChanged("WarehousingFee");
            }
        }

        private DataTable _saveData;
        /// <summary>
        /// The stash panel is only made visible when the new table has at least one row. A null or
        /// empty stash leaves the current visibility unchanged. The setter writes the backing field
        /// directly and then raises "Visible" itself.
        /// </summary>
        public DataTable SaveData
        {
            get { return _saveData; }
            set
            {
                _saveData = value;
                if (_saveData != null && _saveData.Rows.Count > 0)
                {
                    _visible = "Visible";
                    RaisePropertyChanged("Visible");
                }
                RaisePropertyChanged("SaveData");
            }
        }

        /// <summary>
        /// Query("1") uses PageCount as the starting row bound, so this value sets how many rows a
        /// fresh query asks for.
        /// </summary>
        private int _pageCount;
        public int PageCount
        {
            get { return _pageCount; }
            set
            {
                _pageCount = value;
                RaisePropertyChanged("PageCount");//通知界面更新
            }
        }

        private int _totalCount;
        /// <summary>
        /// Set to the number of rows held in DataList after a load, including rows appended by a
        /// "2" query. It is not a count taken from the database.
        /// </summary>
        public int TotalCount
        {
            get { return _totalCount; }
            set
            {
                _totalCount = value;
                RaisePropertyChanged("TotalCount");//通知界面更新
            }
        }

        private DataTable _dataList;
        public DataTable DataList
        {
            get { return _dataList; }
            set
            {
                _dataList = value;
                RaisePropertyChanged("DataList");
            }
        }
        private DataRowView _row;
        public DataRowView Row
        {
            get { return _row; }
            set
            {
                _row = value;
                RaisePropertyChanged("Row");
            }
        }

        private string _selectionFormat;
        public string SelectionFormat
        {
            get { return _selectionFormat; }
            set
            {
                _selectionFormat = value;
                RaisePropertyChanged("SelectionFormat");
            }
        }

        /// <summary>
        /// Nullable index of the grid's selected row, exposed for binding. Nothing in this class
        /// reads or sets it.
        /// </summary>
        private int? _selectedIndex;
        public int? SelectedIndex
        {
            get { return _selectedIndex; }
            set
            {
                _selectedIndex = value; RaisePropertyChanged("SelectedIndex");
            }
        }

        /// <summary>
        /// True while a query's worker is running. It is set inside the worker and cleared in the
        /// completed handler, including when the query failed.
        /// </summary>
        private bool? _isLoading = false;
        public bool? IsLoading
        {
            get { return _isLoading; }
            set { _isLoading = value; RaisePropertyChanged("IsLoading"); }
        }

        /// <summary>
        /// Carries the visibility of the generate-bill menu entry. It stays Collapsed unless
        /// MenuInit finds the matching user permission.
        /// </summary>
        public class MenuPermition : NotificationObject
        {
            private Visibility _generateBillVisible = Visibility.Collapsed;

            public Visibility GenerateBillVisible
            {
                get
                {
                    return _generateBillVisible;
                }
                set
                {
                    _generateBillVisible = value;
                    RaisePropertyChanged("GenerateBillVisible");
                }
            }
        }
        private MenuPermition _permition = new MenuPermition();
        public MenuPermition Permition
        {
            get { return _permition; }
            set { _permition = value; RaisePropertyChanged("Permition"); }
        }

        private string _clientName;
        public string ClientName
        {
            get { return _clientName; }
            set
            {
                _clientName = value;
                RaisePropertyChanged("ClientName");
            }
        }

        private string _sKU;
        public string SKU
        {
            get { return _sKU; }
            set
            {
                _sKU = value; RaisePropertyChanged("SKU");
            }
        }

        private string _depotCode;
        public string DepotCode
        {
            get { return _depotCode; }
            set
            {
                _depotCode = value; RaisePropertyChanged("DepotCode");
            }
        }
        /// <summary>
        /// StartTime and EndTime filter on the warehousing date. StartFeeTime and EndFeeTime filter
        /// on the fee row's creation date. A null value skips that bound.
        /// </summary>
        private DateTime? _startTime;
        public DateTime? StartTime
        {
            get { return _startTime; }
            set
            {
                _startTime = value; RaisePropertyChanged("StartTime");
            }
        }
        private DateTime? _endTime;
        public DateTime? EndTime
        {
            get { return _endTime; }
            set
            {
                _endTime = value; RaisePropertyChanged("EndTime");
            }
        }
        private DateTime? _startFeeTime;
        public DateTime? StartFeeTime
        {
            get { return _startFeeTime; }
            set
            {
                _startFeeTime = value; RaisePropertyChanged("StartFeeTime");
            }
        }
        private DateTime? _endFeeTime;
        public DateTime? EndFeeTime
        {
            get { return _endFeeTime; }
            set
            {
                _endFeeTime = value; RaisePropertyChanged("EndFeeTime");
            }
        }
        /// <summary>
        /// Null means no status filter. Otherwise the value is compared with T.STATUS through a
        /// bound placeholder.
        /// </summary>
        private int? _paymentStatus;
        public int? PaymentStatus
        {
            get { return _paymentStatus; }
            set
            {
                _paymentStatus = value; RaisePropertyChanged("PaymentStatus");
            }
        }
        /// <summary>
        /// Both fields are rebuilt on every Query call. Each '?' in parameter must line up with the
        /// value at the same position in parameters: client name, depot code, the SKUs, then
        /// status.
        /// </summary>
        string parameter;
        List<object> parameters;

        /// <summary>
        /// Wires every command to its handler, checks the menu permission once for this instance,
        /// and fixes the SQL template and ordering used by all later queries.
        /// </summary>
        public WarehousingFeeManagePageViewModel()
        {
            ExportCommand = new DelegateCommand<System.Windows.Controls.DataGrid>(Export);
            this.LoadedCommand = new DelegateCommand(this.Loaded);
            this.ClientCommand = new DelegateCommand(this.Client);
            this.UnLoadedCommand = new DelegateCommand(this.UnLoaded);
            this.RefreshCommand = new DelegateCommand(this.Refresh);
            this.QueryCommand = new DelegateCommand<string>(this.Query);

            this.RowDoubleClickCommand = new DelegateCommand(RowDoubleClick);
            this.SearchAction = new Action<string>(Search);
            this.MenuCommand = new DelegateCommand<string>(this.Menu);
            this.RemoveSelectedItemCommand = new DelegateCommand(RemoveSelectedItem);
            this.KeepSelectedItemCommand = new DelegateCommand(KeepSelectedItem);
            this.SaveSelectedCommand = new DelegateCommand(SaveSelected);
            this.ReturnCommand = new DelegateCommand(Return);
            MenuInit();
            // Selects only fee rows with no bill id, so rows that have been billed drop out of
            // later queries. StorageAge is the whole number of days between the warehousing date
            // and the fee creation date: a gap of 9.9 days floors to 9. The depot code is returned
            // both as depot_code and as depot_name. The left join on inventory by goods yields one
            // result row per inventory row of the SKU.
            BaseSql = @"
                           SELECT T.ID, 
         T.SKU,
         T.QUANTITY,
         T.VOLUME, 
         T.WAREHOUSING_DATE,
         T.FEE,
         T.CREATE_USER,
         T.CREATE_DATE,
         T.MODIFY_USER,
         T.MODIFY_DATE,
         T.STATUS,
         T.MEMO,
         i.depot_code,
         floor(t.create_date-T.WAREHOUSING_DATE) StorageAge,
i.depot_code depot_name,
         c.name client_name,
         b.client_id
         FROM T_WAREHOUSING_FEE T 
          left join t_goods b
          on t.sku = b.sku
          left join T_INVENTORY i
          on b.id = i.goods_id
          --LEFT JOIN t_Depot d
          --on i.depot_code = d.code
          left join t_client c
          on b.client_id = c.id
       where   1=1 and T.BILL_WAREHOUSING_FEE_ID is null {0} {1}
                            ";
            // Newest fee rows come first, ordered by descending id.
            BaseSqlOrder = @"   order by t.id desc";
        }
        /// <summary>
        /// Opens the client picker modally and copies the chosen name only when the dialog returns
        /// true. Cancelling keeps the previous filter value.
        /// </summary>
        public void Client()
        {
            ClientSelectWindow win = new ClientSelectWindow();
            bool? isok = win.ShowDialog();
            if (isok == true)
            {
                ClientName = win.ClientName;
            }
        }
        private void Loaded()
        {
            
        }

        private void Export(System.Windows.Controls.DataGrid grid)
        {
            // Export needs a loaded table with columns. Otherwise the user gets a hint and no
            // window opens.
            if (DataList == null || DataList.Columns.Count == 0)
            {
                MessageBox.Show(Language.Get("Lang.Tips.DataRequired"));
                return;
            }
            // Looks up the columns saved for this grid's id in the serialized column settings.
            // With no settings, no id or no entry, Columns stays empty.
            string Id = (string)grid.GetValue(Ext.ColumnManager.IdProperty);
            ColumnSettingModel rs = SerializeUtils.Deserialize<ColumnSettingModel>();
            List<Column> Columns = new List<Column>();
            if (rs != null && Id != null && rs.Setting.ContainsKey(Id))
            {
                Columns = rs.Setting[Id];
            }
            List<Export.ExcelGridTextColumn> btnlist = new List<Export.ExcelGridTextColumn>();
            foreach (Column Column in Columns)
            {
                // A saved column whose header equals the localized State label is exported from
                // the STATUS field through a converter that maps the raw value to its
                // PaymentStatus text. Every other column keeps its saved header and path.
                if (Column.Header.Equals(Language.Get("Lang.State")))
                {
                    btnlist.Add(new Export.ExcelGridTextColumn(Language.Get("Lang.State"), "STATUS", new Export.ExcelGridConverter((value) => Utils.ResourceUtils.Status("PaymentStatus", value))));
                }
                else
                    btnlist.Add(new Export.ExcelGridTextColumn(Column.Header, Column.Path));
            }
            // If no saved layout produced any column, a fixed set of ten columns is exported
            // instead, with the same status conversion.
            if (btnlist.Count.Equals(0))
            {
                btnlist.Add(new Export.ExcelGridTextColumn(Language.Get("Lang.ClientName"), "CLIENT_NAME"));
                btnlist.Add(new Export.ExcelGridTextColumn(Language.Get("Lang.SKU"), "SKU"));
                btnlist.Add(new Export.ExcelGridTextColumn(Language.Get("Lang.Quantity"), "QUANTITY"));
                btnlist.Add(new Export.ExcelGridTextColumn(Language.Get("Lang.Volume"), "VOLUME"));
                btnlist.Add(new Export.ExcelGridTextColumn(Language.Get("Lang.WareHousingDate"), "WAREHOUSING_DATE"));
                btnlist.Add(new Export.ExcelGridTextColumn(Language.Get("Lang.WarehousingFee"), "FEE"));
                btnlist.Add(new Export.ExcelGridTextColumn(Language.Get("Lang.Depot"), "DEPOT_NAME"));
                btnlist.Add(new Export.ExcelGridTextColumn(Language.Get("Lang.StorageAge"), "STORAGEAGE"));
                btnlist.Add(new Export.ExcelGridTextColumn(Language.Get("Lang.State"), "STATUS", new Export.ExcelGridConverter((value) => Utils.ResourceUtils.Status("PaymentStatus", value))));
                btnlist.Add(new Export.ExcelGridTextColumn(Language.Get("Lang.Memo"), "MEMO"));
            }
            // The export window receives the whole DataList, not only what the grid shows. It
            // opens non-modally, so the page stays usable.
            Controls.ExportWindow win = new Controls.ExportWindow();
            (win.DataContext as Controls.ViewModels.ExportViewModel).DataSouce = DataList;
            (win.DataContext as Controls.ViewModels.ExportViewModel).Columns = btnlist;
            (win.DataContext as Controls.ViewModels.ExportViewModel).Name = Language.Get("Lang.WarehousingFeeManagement");
            win.Show();
        }

        /// <summary>
        /// The type "1" starts a fresh query that replaces DataList. The type "2" fetches the next
        /// window of rows and appends them. Any other value runs the query with the current paging
        /// bounds and keeps an existing DataList.
        /// </summary>
        private void Query(string type)
        {
            try
            {
                parameter = "";
                parameters = new List<object>();

                if (!string.IsNullOrEmpty(ClientName))
                {
                    // The client name is matched as a substring with Oracle string concatenation
                    // around the bound value, so "Ac" matches any name containing "Ac".
                    parameter += " and c.name like '%'||?||'%'";
                    parameters.Add(ClientName);
                }
                if (!string.IsNullOrEmpty(DepotCode))
                {
                    parameter += " and   i.depot_code = ?";
                    parameters.Add(DepotCode);
                }
                if (StartTime != null)
                {
                    // The date is formatted with the invariant culture as yyyy-MM-dd, so the text
                    // matches the 'yyyy-MM-dd' mask.
                    string str = StartTime.Value.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                    str = str.Replace("/", "-").Trim();
                    string sTime = "TO_DATE('" + str + "','yyyy-MM-dd')";
                    // Both sides are truncated to whole days and the bounds are inclusive, so rows
                    // from any time on the end date still match.
                    parameter += string.Format(" AND trunc(t.warehousing_date)>={0}", sTime);
                }
                if (EndTime != null)
                {
                    string str = EndTime.Value.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                    str = str.Replace("/", "-").Trim();
                    string eTime = "TO_DATE('" + str + "','yyyy-MM-dd')";
                    parameter += string.Format(" AND trunc(t.warehousing_date)<={0}", eTime);
                }
                if (StartFeeTime != null)
                {
                    string str = StartFeeTime.Value.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                    str = str.Replace("/", "-").Trim();
                    string sTime = "TO_DATE('" + str + "','yyyy-MM-dd')";
                    // Same inclusive whole-day filtering as above, but on the fee row's creation
                    // date.
                    parameter += string.Format(" AND trunc(t.CREATE_DATE)>={0}", sTime);
                }
                if (EndFeeTime != null)
                {
                    string str = EndFeeTime.Value.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                    str = str.Replace("/", "-").Trim();
                    string eTime = "TO_DATE('" + str + "','yyyy-MM-dd')";
                    parameter += string.Format(" AND trunc(t.CREATE_DATE)<={0}", eTime);
                }

                List<string> SkuList = new List<string>();
                // The SKU box accepts one SKU per line. Lines are split on CRLF or CR, trimmed,
                // upper-cased, and blank lines are dropped.
                if (!string.IsNullOrWhiteSpace(SKU))
                {
                    string[] skuArr = System.Text.RegularExpressions.Regex.Split(SKU, "\r\n|\r",
                        System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                    foreach (var item in skuArr)
                    {
                        if (!item.ToString().Trim().Equals(""))
                        {
                            string skuRow = item.ToString().Trim().ToUpper();
                            SkuList.Add(skuRow);
                        }
                    }
                    List<string> skuClauses = new List<string>();
                    // The SKUs are split into IN lists of at most 1000 placeholders joined by OR.
                    // For example, 2500 SKUs give lists of 1000, 1000 and 500, and their values
                    // are added to parameters in the same order.
                    for (int index = 0; index < SkuList.Count; index += 1000)
                    {
                        int count = Math.Min(1000, SkuList.Count - index);
                        skuClauses.Add(" upper(t.sku) in (" + string.Join(",", Enumerable.Repeat("?", count)) + ")");
                        parameters.AddRange(SkuList.GetRange(index, count));
                    }
                    // The SKU condition is wrapped in parentheses so the OR between IN lists
                    // cannot bind across the preceding AND filters.
                    parameter += string.Format("and ({0})", string.Join(" or ", skuClauses));
                }
                if (PaymentStatus != null)
                {
                    parameter += " and   t.status = ?";
                    parameters.Add(PaymentStatus);
                }
                // Paging bounds live in PageArgument. For example, if RowsStart is 5000 before a
                // "2" query, RowsEnd becomes 5000 and RowsStart becomes 10000. That moves the
                // window forward by 5000 rows.
                switch (type)
                {
                    case "1":
                        this.PageArgument.RowsStart = PageCount;
                        this.PageArgument.RowsEnd = 0;
                        break;
                    case "2":
                        this.PageArgument.RowsEnd = this.PageArgument.RowsStart;
                        this.PageArgument.RowsStart += 5000;
                        break;
                }
                // The filter and ordering are placed into the template first, and the paging
                // bounds are applied to the finished statement afterwards.
                QuerySql = string.Format(SqlUtils.ConvertSql(string.Format(BaseSql, parameter, BaseSqlOrder), this.PageArgument.RowsStart, this.PageArgument.RowsEnd));
                if (!string.IsNullOrEmpty(QuerySql))
                {
                    // The worker reads the QuerySql property and the parameters field when it
                    // runs, not copies of them. Both must still hold this call's values at that
                    // point.
                    BackgroundWorker worker = new System.ComponentModel.BackgroundWorker();
                    worker.DoWork += (sender, e) =>
                    {
                        try
                        {
                            if (type == "1")
                            {
                                // On a fresh query the current table is emptied on the UI
                                // dispatcher before loading, because the grid is bound to it.
                                Application.Current.Dispatcher.Invoke(new Action(() => DataList?.Clear()));
                            }

                            IsLoading = true;
                            // The query returns the table with its selection column, which is
                            // false for every row by default. The selection commands later parse
                            // that column.
                            DataTable dataTable = Core.Proxy.DataRequest.Query(QuerySql, parameters.ToArray(), DataColumnUtils.IsSelectedDefaultFalse, true);
                            e.Result = dataTable;
                        }
                        catch (Exception ex)
                        {
                            // When the query throws, e.Result stays null. The completed handler
                            // then leaves DataList as it is, which is already emptied for a "1"
                            // query.
                            MessageBox.Show(ex.Message);
                        }
                    };
                    worker.RunWorkerCompleted += (sender, e) =>
                    {
                        DataTable dataTable = (DataTable)e.Result;
                        if (dataTable != null)
                        {
                            // A fresh query, or the first load of any kind, replaces the table
                            // outright. A "2" query copies each new row's values into the existing
                            // table, which relies on both tables having the same column order.
                            if (type == "1" || DataList == null)
                            {
                                DataList = dataTable;
                            }
                            else if (type == "2")
                            {
                                foreach (DataRow row in dataTable.Rows)
                                {
                                    DataList.Rows.Add(row.ItemArray);
                                }
                            }
                            TotalCount = DataList.Rows.Count;
                            // The filter "true" matches every row, so each total covers all loaded
                            // rows, not only the selected ones.
                            Quantity = DataList.Compute("sum(QUANTITY)", "true").ToString();
                            Volume = DataList.Compute("sum(VOLUME)", "true").ToString();
                            WarehousingFee = DataList.Compute("sum(FEE)", "true").ToString();
                        }
                        // An empty result shows a toast instead of a dialog. This also fires after
                        // a failed fresh query, because that query cleared the table.
                        if (DataList == null || DataList.Rows.Count.Equals(0))
                        {
                            Utils.Toast.Show(Language.Get("Lang.Validate.NoData"));
                        }
                        IsLoading = false;
                    };
                    worker.RunWorkerAsync();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        //保留选中行
        private void KeepSelectedItem()
        {
            try
            {
                if (DataList == null)
                {
                    MessageBox.Show(Language.Get("Lang.PleaseCheckTheSata"));
                    return;
                }
                // Only rows whose IsSelected value parses as true are kept. A value that is not
                // "True" or "False" makes bool.Parse throw, and the catch below reports it.
                var selectedList = from i in DataList.AsEnumerable()
                                   where bool.Parse(i["IsSelected"].ToString()) == true
                                   select i;
                var list = selectedList.ToList<DataRow>();
                DataTable dt = new DataTable();
                // Clone copies only the schema. Each selected row's values are then added into the
                // new table, which replaces DataList.
                dt = DataList.Clone();
                foreach (DataRow row in list)
                {
                    dt.Rows.Add(row.ItemArray);

                }
                DataList = dt;

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        //移除选中行
        private void RemoveSelectedItem()
        {
            try
            {
                if (DataList == null)
                {
                    MessageBox.Show(Language.Get("Lang.PleaseCheckTheSata"));
                    return;
                }
                var selectedList = from i in DataList.AsEnumerable()
                                   where bool.Parse(i["IsSelected"].ToString()) == true
                                   select i;
                // The selection is materialized into a list before removing rows, because removing
                // rows while the query is still enumerating the table would break the enumeration.
                var list = selectedList.ToList<DataRow>();
                foreach (DataRow row in list)
                {
                    DataList.Rows.Remove(row);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        //保存选中
        public void SaveSelected()
        {
            try
            {
                if (DataList == null)
                {
                    MessageBox.Show(Language.Get("Lang.PleaseCheckTheSata"));
                    return;
                }
                var selectedList = from i in DataList.AsEnumerable()
                                   where bool.Parse(i["IsSelected"].ToString()) == true
                                   select i;
                var list = selectedList.ToList<DataRow>();
                // The selected rows are copied into a new table with the same schema and stored as
                // SaveData. DataList is left untouched. The copy shows the stash panel when it has
                // rows.
                DataTable dt = new DataTable();
                dt = DataList.Clone();
                foreach (DataRow row in list)
                {
                    dt.Rows.Add(row.ItemArray);
                }
                SaveData = dt;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        //恢复保留行
        public void Return()
        {
            try
            {
                // Puts the stashed table back as the grid's data, then collapses the stash panel.
                // A null stash leaves the grid with no table.
                DataList = SaveData;
                Visible = "Collapsed";
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Only the "GenerateBill" operation is handled. Other values do nothing.
        /// </summary>
        private void Menu(string aOperType)
        {
            if (aOperType.Equals("GenerateBill"))
            {
                try
                {
                    // A null DataList throws here and is reported by the outer catch.
                    var selectedList = from i in DataList.AsEnumerable()
                                       where bool.Parse(i["IsSelected"].ToString()) == true
                                       select i;
                    var list = selectedList.ToList<DataRow>();

                    if (list.Count() > 0)
                    {
                        if (MessageBox.Show(Language.Get("Lang.ConfirmCreateBillsSelected", "Lang.WarehousingFee"), Language.Get("Lang.Title.Hint"), MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK)
                        {
                            // Ids are joined with a trailing comma, for example "12,15,". A bill
                            // belongs to one client, so a selection of several clients is refused.
                            // An empty CLIENT_ID makes long.Parse throw before anything is posted.
                            string feeId = "";
                            long? clientId = null;
                            foreach (var row in list)
                            {
                                feeId += row["ID"].ToString() + ",";
                                var rowClientId = long.Parse(row["CLIENT_ID"].ToString());
                                if (clientId.HasValue && clientId.Value != rowClientId)
                                {
                                    MessageBox.Show(Language.Get("Lang.PleaseCheckTheOneUser"));
                                    return;
                                }
                                clientId = rowClientId;
                            }

                            var paramData = new { WarehousingFeeId = feeId, ClientId = clientId };
                            try
                            {
                                string _sPostData = JsonConvert.SerializeObject(paramData);
                                // The selected fee ids and the single client id are posted as
                                // JSON. The reply's Status text decides between success and
                                // failure.
                                var result = DataRequest.Post<int?>("/pay/warehouseBill", _sPostData, 300000, true);
                                if (result.Status == "success")
                                {
                                    // On success the billed rows are removed from the grid
                                    // locally, without re-querying.
                                    foreach (var row in list)
                                    {
                                        DataList.Rows.Remove(row);
                                    }
                                    MessageBox.Show(Language.Get("Lang.CreateBillSuccess"));
                                }
                                else
                                {
                                    // On failure the server message is passed through EH.Parse and
                                    // appended to the localized failure text.
                                    MessageBox.Show(Language.Get("Lang.CreateBillFailed") + " " + EH.Parse(result.Message));
                                }

                            }
                            catch (Exception ex)
                            {
                                MessageBox.Show(ex.Message);
                                return;
                            }
                        }
                    }
                    else
                    {
                        MessageBox.Show(Language.Get("Lang.PleaseCheckTheSata"));
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
            }
        }
        private string _querySql;
        /// <summary>
        /// Holds the last statement built by Query. The worker reads it when it runs.
        /// </summary>
        public string QuerySql
        {
            get { return _querySql; }
            set
            {
                _querySql = value;
                RaisePropertyChanged("QuerySql");
            }
        }
        private void UnLoaded()
        {

        }

        /// <summary>
        /// Refresh reruns the current filters as a fresh query that replaces the loaded rows.
        /// </summary>
        private void Refresh()
        {
            Query("1");
        }

        public void Search(string str)
        {
        }
        private void RowDoubleClick()
        {
        }
        /// <summary>
        /// Checks once whether the user holds the bill-adding permission. Without it the
        /// generate-bill entry stays collapsed.
        /// </summary>
        private void MenuInit()
        {
            if (Core.Proxy.UserPermition.HasPermition("BillWarehouseAdd"))
            {
                Permition.GenerateBillVisible = System.Windows.Visibility.Visible;
            }

        }
    }
}
