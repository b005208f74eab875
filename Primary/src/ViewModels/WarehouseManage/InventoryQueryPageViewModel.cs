/*
 * Backs an inventory query page. Query builds a filter from the search properties, runs the
 * combined statement on a BackgroundWorker and loads the rows into DataList for the grid. Each
 * loaded row carries an IsSelected flag, which the keep, remove, save and context-menu actions
 * read to find checked rows. SaveSelected snapshots checked rows into SaveData, and Return
 * restores them. The filter text and its positional value list are shared fields rebuilt on every
 * query. BuildInClause appends to that same list, so values must be added in the same order as
 * their "?" placeholders appear in the SQL.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Primary.Utils;
using Primary.Ext;
using Core;
using Core.Proxy;
using System.Linq;
using Microsoft.Practices.Prism.ViewModel;
using Controls;

using Primary.Models.Settings;
using Primary.Models;
using Primary.Views.WarehouseManage;
using Primary.Views;
using Microsoft.Practices.Prism.Commands;
using System.ComponentModel;
using Export;
using Primary.Views.WIN;
using System.Text.RegularExpressions;
using Controls.ViewModels;
using Newtonsoft.Json;
using System.Windows.Controls;
using System.Windows;

using System.Text;
using BRIVABEX.Models.Settings;
using Column = BRIVABEX.Models.Column;
namespace Primary.ViewModels.WarehouseManage
{
    class InventoryQueryPageViewModel : NotificationObject
    {
        /// <summary>
        /// BaseSql is the full inventory statement with two format slots: {0} takes the WHERE
        /// filter built in Query and {1} takes BaseSqlOrder.
        /// </summary>
        string
            BaseSql,
            BaseSqlOrder;
        /// <summary>
        /// Filter text appended after the fixed join conditions; every piece starts with "and", so
        /// it can simply be concatenated.
        /// </summary>
        string parameter;
        /// <summary>
        /// Positional values for the "?" placeholders in the filter, in the same order they appear
        /// in the text.
        /// </summary>
        List<object> parameters;
        public DelegateCommand<DataGrid> ExportCommand { get; private set; }
        public DelegateCommand ModifySKUUInventoryCommand { get; private set; }
        public DelegateCommand SaveSelectedCommand { get; private set; }
        public DelegateCommand ReturnCommand { get; private set; }
        public DelegateCommand KeepSelectedItemCommand { get; private set; }
        public DelegateCommand RemoveSelectedItemCommand { get; private set; }
        public DelegateCommand LoadedCommand { get; set; }
        public DelegateCommand UnLoadedCommand { get; set; }
        public DelegateCommand RefreshCommand { get; set; }
        public DelegateCommand<string> QueryCommand { get; set; }
        public DelegateCommand ClientCommand { get; set; }
        public DelegateCommand RowDoubleClickCommand { get; set; }
        public Action<string> SearchAction { get; set; }
        public DelegateCommand<string> MenuCommand { get; set; }


        /// <summary>
        /// Bound text for the grid's selection display; nothing in this class sets it.
        /// </summary>
        string _selectionFormat;
        public string SelectionFormat
        {
            get { return _selectionFormat; }
            set
            {
                _selectionFormat = value;
                this.RaisePropertyChanged("SelectionFormat");
            }
        }
        /// <summary>
        /// Holds the strings "Collapsed" or "Visible" for the view to bind against. SaveData sets
        /// it to "Visible" once a non-empty snapshot exists, and Return sets it back.
        /// </summary>
        string _visible = "Collapsed";
        public string Visible
        {
            get { return _visible; }
            set
            {
                _visible = value;
                this.RaisePropertyChanged("Visible");
            }

        }

        /// <summary>
        /// Snapshot of the checked rows made by SaveSelected, kept so Return can put it back into
        /// DataList.
        /// </summary>
        DataTable _saveData;
        public DataTable SaveData
        {
            get { return _saveData; }
            set
            {
                _saveData = value;
                // Only a snapshot with at least one row shows the return control; an empty or null
                // snapshot leaves Visible as it was. The backing field is written directly, so the
                // notification is raised by hand.
                if (_saveData != null && _saveData.Rows.Count > 0)
                {
                    _visible = "Visible";
                    this.RaisePropertyChanged("Visible");
                }
                this.RaisePropertyChanged("SaveData");
            }
        }

        /// <summary>
        /// Starting row bound for a fresh query: Query copies it into PageArgument.RowsStart when
        /// type is "1".
        /// </summary>
        int _pageCount;
        public int PageCount
        {
            get { return _pageCount; }
            set
            {
                _pageCount = value;
                this.RaisePropertyChanged("PageCount");
            }
        }
        DateTime? _endTime;

        public DateTime? EndTime
        {
            get { return _endTime; }
            set
            {
                _endTime = value;
                RaisePropertyChanged("EndTime");
            }
        }
        DateTime? _startTime;

        public DateTime? StartTime
        {
            get { return _startTime; }
            set
            {
                _startTime = value;
                RaisePropertyChanged("StartTime");
            }
        }



        /// <summary>
        /// Number of rows currently held in DataList after a load or append, not a server-side
        /// total.
        /// </summary>
        int _totalCount;
        public int TotalCount
        {
            get { return _totalCount; }
            set
            {
                _totalCount = value;
                this.RaisePropertyChanged("TotalCount");
            }
        }


        /// <summary>
        /// Grid source; it is replaced, cleared or appended to by Query and the selection actions.
        /// </summary>
        private DataTable _dataList;
        public DataTable DataList
        {
            get { return _dataList; }
            set
            {
                _dataList = value;
                this.RaisePropertyChanged("DataList");
            }
        }

        /// <summary>
        /// The grid's current row, distinct from checked rows. ModifySKUUInventory and the SyncSKU
        /// menu read this, while other menu actions read IsSelected.
        /// </summary>
        private DataRowView _row;
        public DataRowView Row
        {
            get { return _row; }
            set
            {
                _row = value;
                this.RaisePropertyChanged("Row");
            }
        }

        int? _selectedIndex;
        public int? SelectedIndex
        {
            get { return _selectedIndex; }
            set
            {
                _selectedIndex = value;
                this.RaisePropertyChanged("SelectedIndex");
            }
        }

        /// <summary>
        /// Set true while a background query or sync runs and false when it finishes.
        /// </summary>
        bool? _isLoading = false;
        public bool? IsLoading
        {
            get { return _isLoading; }
            set
            {
                _isLoading = value;
                this.RaisePropertyChanged("IsLoading");
            }
        }

        MenuPermition _permition = new MenuPermition();
        public MenuPermition Permition
        {
            get { return _permition; }
            set
            {
                _permition = value;
                this.RaisePropertyChanged("Permition");
            }
        }

        /// <summary>
        /// Visibility switches for context-menu entries, set once by MenuInit from the user's
        /// permissions.
        /// </summary>
        public class MenuPermition : NotificationObject
        {
            Visibility _syncVisible = Visibility.Collapsed;
            public Visibility SyncVisible
            {
                get { return _syncVisible; }
                set
                {
                    _syncVisible = value;
                    this.RaisePropertyChanged("SyncVisible");
                }
            }

            Visibility _handSyncVisible = Visibility.Collapsed;
            public Visibility HandSyncVisible
            {
                get { return _handSyncVisible; }
                set
                {
                    _handSyncVisible = value;
                    this.RaisePropertyChanged("HandSyncVisible");
                }
            }

            Visibility _inventoryRecordVisible = Visibility.Collapsed;
            public Visibility InventoryRecordVisible
            {
                get { return _inventoryRecordVisible; }
                set
                {
                    _inventoryRecordVisible = value;
                    this.RaisePropertyChanged("InventoryRecordVisible");
                }
            }
        }

        #region 高级搜索查询条件
        /// <summary>
        /// Matched as a substring of the client name in Query; an empty value adds no condition.
        /// </summary>
        string _ClientName;
        public string ClientName
        {
            get { return _ClientName; }
            set
            {
                _ClientName = value;
                RaisePropertyChanged("ClientName");
            }
        }

        /// <summary>
        /// May hold several SKUs, one per line; Query turns them into an upper-cased IN list.
        /// </summary>
        string _SKU;
        public string SKU
        {
            get { return _SKU; }
            set
            {
                _SKU = value;
                RaisePropertyChanged("SKU");
            }
        }
        /// <summary>
        /// One waybill number per line; a row matches when any of its inventory history records
        /// carries one of them.
        /// </summary>
        string _wayBillNum;
        public string WayBillNum
        {
            get { return _wayBillNum; }
            set
            {
                _wayBillNum = value;
                RaisePropertyChanged("WayBillNum");
            }
        }

        /// <summary>
        /// Exact depot code match when not empty.
        /// </summary>
        string _Depot;
        public string Depot
        {
            get { return _Depot; }
            set
            {
                _Depot = value;
                RaisePropertyChanged("Depot");
            }
        }
        #endregion


        /// <summary>
        /// Wires each command to its handler, sets menu visibility and prepares the query text; no
        /// data is loaded here.
        /// </summary>
        public InventoryQueryPageViewModel()
        {
            ExportCommand = new DelegateCommand<DataGrid>(Export);
            RemoveSelectedItemCommand = new DelegateCommand(RemoveSelectedItem);
            KeepSelectedItemCommand = new DelegateCommand(KeepSelectedItem);
            SaveSelectedCommand = new DelegateCommand(SaveSelected);
            ReturnCommand = new DelegateCommand(Return);
            ModifySKUUInventoryCommand = new DelegateCommand(ModifySKUUInventory);
            LoadedCommand = new DelegateCommand(Loaded);
            UnLoadedCommand = new DelegateCommand(UnLoaded);
            RefreshCommand = new DelegateCommand(Refresh);
            QueryCommand = new DelegateCommand<string>(Query);
            RowDoubleClickCommand = new DelegateCommand(RowDoubleClick);
            ClientCommand = new DelegateCommand(Client);
            SearchAction = Search;
            MenuCommand = new DelegateCommand<string>(Menu);

            MenuInit();

            // Available_quantity subtracts the quantity on send-out orders with status 1 or 2 for
            // the same goods and depot; with no such orders the outer join gives null and nvl
            // falls back to the full quantity. THEWAY sums scanned send-in detail quantities for
            // scans with status 1 on orders with status 2, 3, 5 or 6. ZT is 1 when inbound minus
            // outbound history equals the current QUANTITY, otherwise 0. For example, 30 in, 10
            // out and QUANTITY 20 gives 1. DIR joins three category levels with spaces.
            BaseSql = @"
                  SELECT 
                         i.ID i_ID,
                         i.GOODS_ID,
                         th.THEWAY,
                         i.DEPOT_CODE,
                         i.WEIGHT I_WEIGHT,
                         i.QUANTITY,
                         nvl((i.quantity - ss.quantity),i.quantity) Available_quantity,
                         i.INFERIOR_QTY,
                         i.WARNING_UPPER,
                         i.WARNING_LOWER,
                         i.CREATE_USER I_CREATE_USER,
                         i.CREATE_DATE I_CREATE_DATE,
                         i.MODIFY_USER I_MODIFY_USER,
                         i.MODIFY_DATE I_MODIFY_DATE,
                         i.INBOUND_QTY,
                         i.OUTBOUND_QTY,
                         i.LENGTH        G_LENGTH,
                         i.WIDTH         I_WIDTH,
                         i.HEIGHT        I_HEIGHT,
                         g.ID            G_ID,
                         g.CLIENT_ID,
                         g.GROUP_ID,
                         g.GOODS_CN_NAME,
                         g.GOODS_EN_NAME,
                         g.GOODS_IMG,
                         g.GOODS_URL,
                         g.GOODS_DIR,
                         g.HS_CODE,
                         g.SKU,
                         g.DECLARE_VALUE,
                         g.WEIGHT,
                         g.CHARGED,
                         g.STATUS,
                         g.MEMO          G_MEMO,
                         g.MARK,
                         g.PARAM,
                         g.CREATE_USER,
                         g.CREATE_DATE,
                         g.MODIFY_USER,
                         g.MODIFY_DATE,
                         g.LENGTH,
                         g.WIDTH,
                         g.HEIGHT,
                         g.CLI_NAME,
                         g.CLI_ID,
                         g.service_user_name,
                         g.dir,
                         decode(((select nvl(sum(IN_QTY), 0) - nvl(sum(OUT_QTY), 0)
                                    from t_inventory_history ih
                                   where ih.inventory_id = i.id) - i.QUANTITY),
                                0,
                                1,
                                0) ZT
                          from t_inventory i,
                               (select st.depot_code, ti.goods_id, nvl(sum(ti.quantity), 0) quantity
                                  from t_sendout_item ti, t_sendout_order st
                                 where ti.sendout_order_id = st.id(+)
                                   and st.status in(1,2)
                                 group by ti.goods_id, st.depot_code) ss,
                               (select s.*, c.name CLI_NAME, c.id CLI_ID,c.MANAGER_NAME,
                                 c.service_user_name,(ca1.category_cnname||' '||ca2.category_cnname||' '||ca3.category_cnname) dir from t_goods s join t_client c
                                 on s.client_id = c.id
                                 left join t_goods_group gr
                                 on s.group_id = gr.id
                                 left join T_CATEGORY ca1
                                 on gr.category_id = ca1.category_id 
                                 left join  T_CATEGORY ca2
                                 on ca1.parent_id=ca2.category_id
                                 left join T_CATEGORY ca3
                                 on ca2.parent_id=ca3.category_id
                                 ) g,(SELECT NVL (SUM(SD. QUANTITY)， 0) AS THEWAY, sd.GOODS_ID
                           FROM T_SENDIN_SCAN_LIST SI, T_SENDIN_ORDER SIO, t_Sendin_Scan_Detail sd
                           WHERE SI.SENDIN_ORDER_ID = SIO.ID
                           and sd. sendin_scan_id = si.id
                           AND SI. STATUS = 1
                           AND SIO. STATUS IN (2，3，5，6)
                           GROUP BY SD. GOODS_ID) th
                         where i.goods_id = ss.goods_id(+)
                           and i.depot_code = ss.depot_code(+)
                           and i.goods_id = g.id(+)
                           and i.goods_id=th.GOODS_ID(+)
                            {0} {1} ";
            // Newest inventory ids first; this is appended into slot {1} after the filter.
            BaseSqlOrder = @" ORDER BY i.ID  DESC";
        }

        /// <summary>
        /// Opens a modal client picker. The chosen name is only copied when the dialog returns
        /// true, so cancelling keeps the previous filter.
        /// </summary>
        public void Client()
        {
            ClientSelectWindow win = new ClientSelectWindow();
            if (win.ShowDialog() == true)
            {
                ClientName = win.ClientName;
            }
        }

        /// <summary>
        /// Narrows the grid to checked rows by copying them into an empty clone of the schema and
        /// swapping it in. With nothing checked, the grid becomes empty.
        /// </summary>
        void KeepSelectedItem()
        {
            try
            {
                if (DataList == null)
                {
                    MessageBox.Show(Language.Get("Lang.PleaseCheckTheSata"));
                    return;
                }
                // bool.Parse needs the text "True" or "False"; any other value in IsSelected
                // throws, and the catch below reports it.
                var items = DataList.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).ToList();
                System.Data.DataTable data = new System.Data.DataTable();
                data = DataList.Clone();
                foreach (var item in items)
                {
                    data.Rows.Add(item.ItemArray);
                }
                DataList = data;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }



        /// <summary>
        /// Exports all of DataList, checked or not, using the column layout saved for this grid
        /// when one exists, otherwise a fixed default layout.
        /// </summary>
        void Export(DataGrid grid)
        {
            if (DataList == null || DataList.Columns.Count == 0)
            {
                MessageBox.Show(Language.Get("Lang.Tips.DataRequired"));
                return;
            }
            // The grid's ColumnManager id is the key into the saved column settings; a grid
            // without an id or with no saved entry falls through to the defaults.
            var groupid = grid.GetValue(ColumnManager.IdProperty) as String;
            var model = SerializeUtils.Deserialize<ColumnSettingModel>();
            var colums = new List<Column>();
            if (model != null && groupid != null && model.Setting.ContainsKey(groupid))
            {
                colums = model.Setting[groupid];
            }
            var excelcolumns = new List<ExcelGridTextColumn>();
            foreach (var temp in colums)
            {
                excelcolumns.Add(new ExcelGridTextColumn(temp.Header, temp.Path));
            }
            // The default column list applies when no saved layout was found or the saved list was
            // empty.
            if (excelcolumns.Count.Equals(0))
            {
                excelcolumns.Add(new ExcelGridTextColumn(Language.Get("Lang.ClientName"), "CLI_NAME"));

                excelcolumns.Add(new ExcelGridTextColumn(Language.Get("Lang.Depot"), "DEPOT_CODE"));
                excelcolumns.Add(new ExcelGridTextColumn(Language.Get("Lang.CustomerService1"), "SERVICE_USER_NAME"));
                excelcolumns.Add(new ExcelGridTextColumn(Language.Get("Lang.SKU"), "SKU"));
                excelcolumns.Add(new ExcelGridTextColumn(Language.Get("Lang.Weight"), "I_WEIGHT"));
                excelcolumns.Add(new ExcelGridTextColumn(Language.Get("Lang.QUANTITY"), "QUANTITY"));
                excelcolumns.Add(new ExcelGridTextColumn(Language.Get("Lang.AVAILABLE_QUANTITY"), "AVAILABLE_QUANTITY"));
                excelcolumns.Add(new ExcelGridTextColumn(Language.Get("Lang.InferiorQty"), "INFERIOR_QTY"));
                excelcolumns.Add(new ExcelGridTextColumn(Language.Get("Lang.UpperLimitWarning"), "WARNING_UPPER"));
                excelcolumns.Add(new ExcelGridTextColumn(Language.Get("Lang.LowerLimitWarning"), "WARNING_LOWER"));
                excelcolumns.Add(new ExcelGridTextColumn(Language.Get("Lang.CREATE_USER"), "I_CREATE_USER"));
                excelcolumns.Add(new ExcelGridTextColumn(Language.Get("Lang.CreationDate"), "I_CREATE_DATE"));
                excelcolumns.Add(new ExcelGridTextColumn(Language.Get("Lang.Modifier"), "I_MODIFY_USER"));
                excelcolumns.Add(new ExcelGridTextColumn(Language.Get("Lang.MODIFY_DATE"), "I_MODIFY_DATE"));
                excelcolumns.Add(new ExcelGridTextColumn(Language.Get("Lang.INBOUND_QTY"), "INBOUND_QTY"));
                excelcolumns.Add(new ExcelGridTextColumn(Language.Get("Lang.OUTBOUND_QTY"), "OUTBOUND_QTY"));
                excelcolumns.Add(new ExcelGridTextColumn(Language.Get("Lang.ProductLength"), "G_LENGTH"));
                excelcolumns.Add(new ExcelGridTextColumn(Language.Get("Lang.ProductWidth"), "I_WIDTH"));
                excelcolumns.Add(new ExcelGridTextColumn(Language.Get("Lang.ProductHeight"), "I_HEIGHT"));
                excelcolumns.Add(new ExcelGridTextColumn(Language.Get("Lang.GOODS_CN_NAME"), "GOODS_CN_NAME"));
                excelcolumns.Add(new ExcelGridTextColumn(Language.Get("Lang.GoodsDir"), "DIR"));
                excelcolumns.Add(new ExcelGridTextColumn(Language.Get("Lang.GoodsEnName"), "GOODS_EN_NAME"));
            }
            // The export window is shown modelessly and receives the live DataList, not a copy.
            var win = new ExportWindow();
            (win.DataContext as ExportViewModel).DataSouce = DataList;
            (win.DataContext as ExportViewModel).Columns = excelcolumns;
            (win.DataContext as ExportViewModel).Name = Language.Get("Lang.InventoryQuery");
            win.Show();
        }

        /// <summary>
        /// Removes checked rows in place instead of copying the remaining rows into a new table.
        /// </summary>
        void RemoveSelectedItem()
        {
            try
            {
                if (DataList == null)
                {
                    MessageBox.Show(Language.Get("Lang.PleaseCheckTheSata"));
                    return;
                }
                // Rows are gathered into a list first, because removing from DataList.Rows while
                // enumerating it would invalidate the enumeration.
                var items = DataList.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).ToList();
                foreach (var item in items)
                {
                    DataList.Rows.Remove(item);
                }
                // Assigning the same table back raises DataList's change notification so the bound
                // grid refreshes.
                DataList = DataList;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        #region 保存选择项

        /// <summary>
        /// Copies checked rows into a new table with DataList's schema and stores it in SaveData,
        /// which also shows the return control when the copy is non-empty. DataList itself is left
        /// unchanged.
        /// </summary>
        public void SaveSelected()
        {
            try
            {
                if (DataList == null)
                {
                    MessageBox.Show(Language.Get("Lang.PleaseCheckTheSata"));
                    return;
                }
                var items = DataList.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).ToList();
                System.Data.DataTable data = new System.Data.DataTable();
                data = DataList.Clone();
                foreach (var item in items)
                {
                    data.Rows.Add(item.ItemArray);
                }

                SaveData = data;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }
        /// <summary>
        /// Puts the SaveData snapshot back as the grid source and hides the return control. If
        /// nothing was saved, DataList becomes null.
        /// </summary>
        public void Return()
        {
            try
            {
                DataList = SaveData;
                Visible = "Collapsed";
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        #endregion
        /// <summary>
        /// Edits the quantity of the grid's current row in a modal window. Nothing happens when no
        /// row is current.
        /// </summary>
        public void ModifySKUUInventory()
        {
            if (Row != null)
            {
                ModifySKUUInventoryWindow win = new ModifySKUUInventoryWindow();
                int? Id = Converter.Convert<int>(Row["i_ID"]);
                (win.DataContext as ModifySKUUInventoryViewModel).Id = Converter.Convert<int>(Row["i_ID"]);
                (win.DataContext as ModifySKUUInventoryViewModel).Depot = Row["DEPOT_CODE"].ToString();
                (win.DataContext as ModifySKUUInventoryViewModel).CurrentInventory = Row["QUANTITY"].ToString();
                (win.DataContext as ModifySKUUInventoryViewModel).SKU = Row["SKU"].ToString();
                // On a true result, only the local QUANTITY cell of rows with the same inventory
                // id is updated; the grid is not re-queried.
                bool? result = win.ShowDialog();
                if (result == true)
                {
                    foreach (DataRow row in DataList.Rows)
                    {
                        if (Converter.Convert<int>(row["I_ID"]) == Id)
                        {
                            row["QUANTITY"] = win.Inventory;
                        }
                    }
                }
            }
        }



        /// <summary>
        /// Last generated statement, kept as a property so the worker thread reads the same text
        /// that was built here.
        /// </summary>
        string _querySql;
        public string QuerySql
        {
            get { return _querySql; }
            set
            {
                _querySql = value;
                RaisePropertyChanged("QuerySql");
            }
        }


        void Loaded()
        {

        }


        /// <summary>
        /// Type "1" starts a fresh query from PageCount and replaces the grid; type "2" fetches the
        /// next window and appends its rows. Any other value reuses the current bounds.
        /// </summary>
        void Query(string type)
        {
            try
            {

                // Filter text and values are reset on every call, so a previous query's conditions
                // never carry over.
                parameter = "";
                parameters = new List<object> { };
                // Users with the InventoryData permission only see goods whose client manager name
                // equals their own login name.
                if (UserPermition.HasPermition("InventoryData"))
                {
                    parameter += " and g.MANAGER_NAME = ? ";
                    parameters.Add(Environmental.Name);
                }
                if (!string.IsNullOrEmpty(ClientName))
                {
                    parameter += " and g.CLI_NAME like '%'||?||'%'";
                    parameters.Add(ClientName);
                }
                // Dates are compared as yyyy-MM-dd strings, which sort the same way as the dates.
                // With both ends set, the range includes both days.
                if (StartTime != null && EndTime != null)
                {
                    parameters.Add(StartTime?.ToString("yyyy-MM-dd"));
                    parameter += " and to_char(i.CREATE_DATE,'yyyy-MM-dd') >= ?";
                    parameters.Add(EndTime?.ToString("yyyy-MM-dd"));
                    parameter += " and to_char(i.CREATE_DATE,'yyyy-MM-dd') <= ?";
                }
                else if ((EndTime ?? StartTime) != null)
                {
                    // With only one end set, the condition matches that single day, whichever end
                    // was given.
                    parameters.Add((EndTime ?? StartTime)?.ToString("yyyy-MM-dd"));

                    parameter += " and to_char(i.CREATE_DATE,'yyyy-MM-dd') = ? ";
                }

                List<string> list1 = new List<string>();
                if (!string.IsNullOrWhiteSpace(SKU))
                {
                    // Lines are split on CRLF or CR, trimmed, upper-cased and blank lines dropped.
                    // Comparing against upper(g.SKU) makes the match case-insensitive; for
                    // example, "ab1\r\n\r\nAB2" yields AB1 and AB2.
                    foreach (string s1 in Regex.Split(SKU, @"\r\n|\r", RegexOptions.IgnoreCase))
                    {
                        if (!s1.ToString().Trim().Equals(""))
                        {
                            string str = s1.ToString().Trim().ToUpper();
                            list1.Add(str);
                        }

                    }
                    // BuildInClause adds the SKU values to parameters at this point, after the
                    // date values and before the waybill and depot values, matching the
                    // placeholder order.
                    parameter += string.Format("and ({0})", BuildInClause(list1, " upper(g.SKU) "));


                }
                List<string> list2 = new List<string>();
                if (!string.IsNullOrWhiteSpace(WayBillNum))
                {
                    // Waybill lines are trimmed but not upper-cased, so they must match the
                    // history records exactly.
                    foreach (string s1 in Regex.Split(WayBillNum, @"\r\n|\r", RegexOptions.IgnoreCase))
                    {
                        if (!s1.ToString().Trim().Equals(""))
                        {
                            string str = s1.ToString().Trim();
                            list2.Add(str);
                        }

                    }
                    parameter += string.Format(@"and exists(
                      SELECT null FROM T_INVENTORY_HISTORY ih where  ih.inventory_id = i.id
                      and ({0})
                      )", BuildInClause(list2, " ih.WAYBILL_NUM "));
                }



                if (!string.IsNullOrEmpty(Depot))
                {
                    parameter += " and i.DEPOT_CODE = ? ";
                    parameters.Add(Depot);
                }


                // Example: with PageCount 0 a fresh query sets RowsStart 0 and RowsEnd 0. Each "2"
                // call then sets RowsEnd to the previous start and raises RowsStart by 5000, e.g.
                // 0/0 becomes 5000/0, then 10000/5000.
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
                // The filtered statement with its ORDER BY, together with the two row bounds, goes
                // to SqlUtils.ConvertSql, and the result is stored in QuerySql for the worker.
                QuerySql = string.Format(SqlUtils.ConvertSql(string.Format(BaseSql, parameter, BaseSqlOrder), PageArgument.RowsStart, PageArgument.RowsEnd));
                if (!String.IsNullOrEmpty(QuerySql))
                {
                    // A fresh query empties the grid before the background load starts, so stale
                    // rows are not shown while it runs.
                    if (type == "1")
                        DataList?.Clear();
                    BackgroundWorker worker = new BackgroundWorker();
                    worker.DoWork += (sender, e) =>
                    {
                        try
                        {


                            IsLoading = true;
                            // The IsSelected column is added with every value false so the
                            // selection actions can parse it.
                            DataTable result = DataRequest.Query(QuerySql, parameters.ToArray(), DataColumnUtils.IsSelectedDefaultFalse, true);
                            e.Result = result;
                        }
                        catch (Exception ex)
                        {
                            // The query runs off the UI thread, so the error window is opened
                            // through the application dispatcher. e.Result stays null, and the
                            // completion handler skips merging.
                            Application.Current.Dispatcher.Invoke(new Action(() => new TextWindow { Text = ex.Message }.ShowDialog()));
                        }
                    };
                    worker.RunWorkerCompleted += (sender, e) =>
                    {
                        DataTable result = (DataTable)e.Result;
                        if (result != null)
                        {
                            // A null DataList is replaced even on type "2", so the first append
                            // also works when no fresh query ran before it.
                            if (type == "1" || DataList == null)
                            {
                                DataList = result;
                            }
                            else if (type == "2")
                            {
                                foreach (DataRow row in result.Rows)
                                {
                                    // Values are copied through ItemArray, because a DataRow
                                    // already owned by the result table cannot be added to another
                                    // table.
                                    DataList.Rows.Add(row.ItemArray);
                                }
                            }
                            TotalCount = DataList.Rows.Count;


                        }
                        // The empty-result toast also appears after a failed query when the grid
                        // holds no rows.
                        if (DataList == null || DataList.Rows.Count == 0)
                        {
                            Toast.Show(Language.Get("Lang.QueryEmpty"));
                        }
                        IsLoading = false;
                    };
                    worker.RunWorkerAsync();
                }
            }
            catch (Exception ex)
            {
                new TextWindow { Text = ex.Message }.ShowDialog();
            }
        }

        #region 右键菜单

        /// <summary>
        /// Runs the context-menu action named by aOperType. Most actions work on checked rows;
        /// SyncSKU uses the current row instead.
        /// </summary>
        void Menu(string aOperType)
        {

            // The inventory-record window needs exactly one checked row, and it reads its SKU and
            // depot from that checked row.
            if (aOperType.Equals("InventoryRecord"))
            {
                var items = DataList?.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).ToList();
                if (items == null || items.Count != 1)
                {
                    MessageBox.Show(Language.TryGet("Lang.PleaseSelectedOne"));
                    return;
                }
                var win = new InventoryRecWindow();
                (win.DataContext as InventoryRecWindowViewModel).SKU = items[0]["SKU"].ToString();
                (win.DataContext as InventoryRecWindowViewModel).Depot = items[0]["DEPOT_CODE"].ToString();
                (win.DataContext as InventoryRecWindowViewModel).Caller = "OTHER";
                win.ShowDialog();
            }
            if (aOperType.Equals("8EInventoryRecord"))
            {
                var items = DataList?.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).ToList();
                if (items == null || items.Count != 1)
                {
                    MessageBox.Show(Language.TryGet("Lang.PleaseSelectedOne"));
                    return;
                }
                // Opens the external storage page for the checked row's SKU in the default
                // browser.
                System.Diagnostics.Process.Start("http://logistics-portal.example/ru/cabinet/storage?storage_item=" + items[0]["SKU"].ToString());

            }
            if (aOperType.Equals("Mod"))
            {
                var items = DataList?.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).Select(i => i["I_ID"].ToString()).ToList();
                if (items == null || items.Count != 1)
                {
                    MessageBox.Show(Language.TryGet("Lang.PleaseSelectedOne"));
                    return;
                }
            }
            if (aOperType.Equals("Del"))
            {
                // Deletion needs at least one checked row and a confirmed prompt. The server call
                // receives a JSON array of id objects, e.g. ids 7 and 9 become
                // [{"id":7},{"id":9}].
                var items = DataList.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).ToList();
                if (items != null && items.Count > 0)
                {
                    if (MessageBox.Show(Language.Get("Lang.Tips.ConfirmDelete"), Language.Get("Lang.Title.Alert"), MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK)
                    {
                        try
                        {
                            List<object> keys = new List<object>();
                            foreach (var item in items)
                            {
                                Dictionary<string, int> key = new Dictionary<string, int>();
                                key.Add("id", int.Parse(item["I_ID"].ToString()));
                                keys.Add(key);
                            }
                            var param = JsonConvert.SerializeObject(keys);
                            var result = DataRequest.Post<int?>("/XX/XX/XX", param, 300 * 1000, true);
                            // Rows are removed from the grid only when the server reports
                            // "success"; on failure they stay and the server message is shown.
                            if (result.Status == "success")
                            {
                                MessageBox.Show(Language.Get("Lang.DeleteSuccess"));
                                foreach (var item in items)
                                {
                                    DataList.Rows.Remove(item);
                                }
                            }
                            else
                            {
                                MessageBox.Show(Language.Get("Lang.DeleteFailed") + " " + result.Message);
                            }
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show("Exception:" + ex.Message);
                            return;
                        }
                    }
                }
                else
                {
                    MessageBox.Show(Language.Get("Lang.PleaseCheckTheSata"));
                }
            }

            if (aOperType.Equals("Sync"))
            {
                var items = DataList?.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).ToList();
                if (items == null || items.Count < 1)
                {
                    MessageBox.Show(Language.TryGet("Lang.PleaseSelectedOne"));
                    return;
                }
                // The sync request runs on a background worker, and its completion handler always
                // clears IsLoading.
                BackgroundWorker worker = new BackgroundWorker();
                worker.DoWork += (sender, e) =>
                {
                    try
                    {
                        IsLoading = true;
                        List<object> list = new List<object>();
                        foreach (var item in items)
                        {

                            // Checked rows with an empty SKU are left out of the payload, which
                            // holds one sku/depot object per remaining row.
                            if (!string.IsNullOrEmpty(item["SKU"].ToString()))
                            {
                                Dictionary<string, object> dic = new Dictionary<string, object>();
                                dic.Add("sku", item["SKU"].ToString());
                                dic.Add("depot", item["DEPOT_CODE"].ToString());
                                list.Add(dic);
                            }

                        }
                        var param = JsonConvert.SerializeObject(list);

                        var result = DataRequest.Post<int?>("/inventory/sync", param, 300 * 1000, true);

                        if (result.Status.Equals("success"))
                        {
                            MessageBox.Show(Language.Get("Lang.SyncSuccess"));
                        }
                        else
                        {
                            MessageBox.Show(Language.Get("Lang.SyncFailed") + ":" + EH.Parse(result.Message));
                        }


                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("Exception:" + ex.Message);
                        IsLoading = false;
                    }
                };
                worker.RunWorkerCompleted += (sender, e) =>
                {
                    IsLoading = false;
                };
                worker.RunWorkerAsync();
            }
            // Opens the SKU sync dialog, prefilled with the current row's depot and SKU when a row
            // is current, otherwise empty.
            if (aOperType.Equals("SyncSKU"))
            {
                SynchronousSKU tb = new SynchronousSKU();
                if (Row != null)
                {
                    (tb.DataContext as SynchronousSKUViewModel).Depot = Row["DEPOT_CODE"].ToString();
                    (tb.DataContext as SynchronousSKUViewModel).Skus = Row["SKU"].ToString();
                }
                tb.ShowDialog();
            }

        }
        #endregion
        void UnLoaded()
        {
        }

        /// <summary>
        /// Refresh restarts from the PageCount window and replaces the grid.
        /// </summary>
        void Refresh()
        {
            Query("1");
        }

        public void Search(string str)
        {

        }

        /// <summary>
        /// Double-clicking goes through the InventoryRecord menu path, so exactly one row must be
        /// checked; the double-clicked row itself is not used.
        /// </summary>
        void RowDoubleClick()
        {
            Menu("InventoryRecord");
        }

        /// <summary>
        /// Re-reads a single inventory row by id and copies the first returned row's values over
        /// every DataList row with a matching ID. A null id returns before any query.
        /// </summary>
        void RefreshRow(int? id)
        {

            if (!id.HasValue) return;

            string querySql = string.Format(@"select * from
                                            ( {0} ) where id={1} ", BaseSql, id);
            DataTable table = DataList.Clone();
            table = DataRequest.Query(querySql, DataColumnUtils.IsSelectedDefaultTrue, true);
            DataRow dRow = table?.Rows[0];

            DataList.Select(string.Format("[ID] = {0}", id)).ToList().ForEach(r =>
           {
               r.ItemArray = dRow.ItemArray;
           });
        }

        /// <summary>
        /// Builds an OR of IN lists with at most 1000 placeholders each, the most Oracle accepts in
        /// one list. For example, 2500 values give three groups of 1000, 1000 and 500. Values are
        /// appended to parameters in the same order as the placeholders.
        /// </summary>
        private string BuildInClause(List<string> values, string column)
        {
            var groups = new List<string>();
            for (int i = 0; i < values.Count; i += 1000)
            {
                var chunk = values.Skip(i).Take(1000).ToList();
                groups.Add(column + " in (" + string.Join(",", chunk.Select(v => "?")) + ")");
                parameters.AddRange(chunk);
            }
            return string.Join(" or ", groups);
        }

        /// <summary>
        /// Sync and inventory-record entries are always shown; the hand-sync entry appears only for
        /// users with the HandSync permission.
        /// </summary>
        private void MenuInit()
        {
            Permition.SyncVisible = Visibility.Visible;
            Permition.InventoryRecordVisible = Visibility.Visible;
            if (UserPermition.HasPermition("HandSync"))
            {
                Permition.HandSyncVisible = Visibility.Visible;
            }
        }
    }
}
