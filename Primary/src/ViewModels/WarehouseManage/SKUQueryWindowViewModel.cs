/*
 * Inventory lookup screen: it builds a filtered query over inventory rows joined to goods and
 * clients, runs it on a background worker, and binds the result to DataList. Query turns each
 * filled-in criterion into a "?" placeholder and adds its value to Parameters in the same order.
 * It sets a row window in PageArgument from its type argument ("1" starts over, "2" moves on by
 * 5000 rows and appends) and formats BaseSql. The context menu works on the rows whose IsSelected
 * cell is true. It either opens the stock-record window for one row's SKU or posts SKU/depot pairs
 * for sync.
 */
using System.Collections.Generic;
using System.Data;
using Core.Proxy;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Primary.Utils;
using System.ComponentModel;
using System.Windows.Controls;
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using System.Windows;
using Primary.Views.WIN;
using Microsoft.Win32;
using Newtonsoft.Json;
using Export;
using Primary.Views.WarehouseManage;
using System.Text.RegularExpressions;

namespace Primary.ViewModels.WarehouseManage
{
    /// <summary>
    /// 商品清单
    /// </summary>
    class SKUQueryWindowViewModel : NotificationObject
    {

        /// <summary>
        /// BaseSql is a format template: {0} takes the filter text built by Query and {1} takes
        /// BaseSqlOrder. Both are set once in the constructor.
        /// </summary>
        string BaseSql, BaseSqlOrder;


        #region  定义属性
        /// <summary>
        /// Query copies this value into PageArgument.RowsStart when it runs with type "1".
        /// </summary>
        private int _pageCount;
        /// <summary>
        /// 当前记录条数
        /// </summary>
        public int PageCount
        {
            get { return _pageCount; }
            set { _pageCount = value; RaisePropertyChanged("PageCount"); }
        }

        /// <summary>
        /// Set after each completed query to the number of rows held in DataList. After a type "2"
        /// append it counts every loaded row, not only the newest block.
        /// </summary>
        private int _totalCount;
        /// <summary>
        /// 总记录条数
        /// </summary>
        public int TotalCount
        {
            get { return _totalCount; }
            set { _totalCount = value; RaisePropertyChanged("TotalCount"); }
        }

        /// <summary>
        /// 加载中
        /// </summary>
        private Nullable<bool> _isLoading = false;

        /// <summary>
        /// 按钮权限
        /// </summary>
        private MenuPermition _permition = new MenuPermition();

        private DataTable _dataList;
        /// <summary>
        /// 列表
        /// </summary>
        public DataTable DataList
        {
            get { return _dataList; }
            set { _dataList = value; RaisePropertyChanged("DataList"); }
        }

        private DataRowView _row;
        /// <summary>
        /// 当前行
        /// </summary>
        public DataRowView Row
        {
            get { return _row; }
            set { _row = value; RaisePropertyChanged("Row"); }
        }

        private Nullable<int> _selectedIndex;
        /// <summary>
        /// 选中
        /// </summary>
        public Nullable<int> SelectedIndex
        {
            get { return _selectedIndex; }
            set { _selectedIndex = value; RaisePropertyChanged("SelectedIndex"); }
        }

        /// <summary>
        /// 加载中
        /// </summary>
        public Nullable<bool> IsLoading
        {
            get { return _isLoading; }
            set { _isLoading = value; RaisePropertyChanged("IsLoading"); }
        }

        /// <summary>
        /// 菜单权限
        /// </summary>
        public MenuPermition Permition
        {
            get { return _permition; }
            set { _permition = value; RaisePropertyChanged("Permition"); }
        }

        private string _clientName;
        /// <summary>
        /// 客户
        /// </summary>
        public string ClientName
        {
            get { return _clientName; }
            set { _clientName = value; RaisePropertyChanged("ClientName"); }
        }

        /// <summary>
        /// QuerySql
        /// </summary>
        private string _querySql;
        /// <summary>
        /// 查询语句
        /// </summary>
        public string QuerySql
        {
            get { return _querySql; }
            set { _querySql = value; RaisePropertyChanged("QuerySql"); }
        }

        private string _sKU;
        /// <summary>
        /// SKU
        /// </summary>
        public string SKU
        {
            get { return _sKU; }
            set { _sKU = value; RaisePropertyChanged("SKU"); }
        }

        private string _Depot;
        /// <summary>
        /// Depot
        /// </summary>
        public string Depot
        {
            get { return _Depot; }
            set { _Depot = value; RaisePropertyChanged("Depot"); }
        }

        /// <summary>
        /// Null means no status filter. Any value adds "g.STATUS = ?" to the query.
        /// </summary>
        private Nullable<int> _status = null;
        /// <summary>
        /// 状态
        /// </summary>
        public Nullable<int> Status
        {
            get { return _status; }
            set { _status = value; RaisePropertyChanged("Status"); }
        }

        private string _goodsName;
        /// <summary>
        /// 商品名称
        /// </summary>
        public string GoodsName
        {
            get { return _goodsName; }
            set { _goodsName = value; RaisePropertyChanged("GoodsName"); }
        }

        /// <summary>
        /// Loaded runs a query on its own only when this has been changed from "SELF" before the
        /// page loads.
        /// </summary>
        public string Parentframe = "SELF";
        #endregion

        #region  菜单权限 
        /// <summary>
        /// 菜单权限
        /// </summary>
        public class MenuPermition : NotificationObject
        {
            public MenuPermition() { }

            /// <summary>
            /// Controls the visibility of the stock-record menu entry. It holds Visibility.Visible,
            /// the enum default, until something assigns it.
            /// </summary>
            private Visibility _inventoryRecVisible;
            public Visibility InventoryRecVisible
            {
                get { return _inventoryRecVisible; }
                set { _inventoryRecVisible = value; RaisePropertyChanged("InventoryRecVisible"); }
            }
        }

        private void MenuInit() {
        }

        #endregion

        /// <summary>
        /// Wires each command to its handler and points SearchAction at Search before filling the
        /// SQL templates.
        /// </summary>
        public SKUQueryWindowViewModel()
        {
            LoadedCommand = new DelegateCommand<Page>(Loaded);
            UnLoadedCommand = new DelegateCommand(UnLoaded);
            RefreshCommand = new DelegateCommand(Refresh);
            ClientCommand = new DelegateCommand(Client);
            QueryCommand = new DelegateCommand<string>(Query);
            RowDoubleClickCommand = new DelegateCommand(RowDoubleClick);
            SearchAction = Search;
            MenuCommand = new DelegateCommand<string>(Menu);
            MenuInit();

            // The "WHERE 1 = 1" lets every filter fragment start with "and". ZT compares inbound
            // minus outbound with QUANTITY through decode. A null difference gives '', equality
            // gives 'NORMAL', and anything else gives 'ABNORMAL'. For example, inbound 10 and
            // outbound 3 give QTY 7, so QUANTITY 7 yields NORMAL and QUANTITY 6 yields ABNORMAL.
            BaseSql = @"
                        SELECT i.ID,
                               i.GOODS_ID,
                               i.DEPOT_CODE,
                               i.WEIGHT,
                               i.QUANTITY,
                               i.INFERIOR_QTY,
                               i.WARNING_UPPER,
                               i.WARNING_LOWER,
                               i.CREATE_USER,
                               i.CREATE_DATE,
                               i.MODIFY_USER,
                               i.MODIFY_DATE,
                               i.PRE_QUANTITY,
                               i.INBOUND_QTY,
                               i.OUTBOUND_QTY,
                               i.LENGTH,
                               i.WIDTH,
                               i.HEIGHT,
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
                               g.WEIGHT        G_WEIGHT,
                               g.CHARGED,
                               g.STATUS,
                               g.MEMO,
                               g.MARK,
                               g.PARAM,
                               g.CREATE_USER   G_CREATE_USER,
                               g.CREATE_DATE   G_CREATE_DATE,
                               g.MODIFY_USER   G_MODIFY_USER,
                               g.MODIFY_DATE   G_MODIFY_DATE,
                               g.LENGTH        G_LENGTH,
                               g.WIDTH         G_WIDTH,
                               g.HEIGHT        G_HEIGHT,
                               Cli.NAME C_NAME, 
                               decode((i.inbound_qty - i.outbound_qty),
                                      null,
                                      '',
                                      QUANTITY,
                                      'NORMAL',
                                      'ABNORMAL') ZT,
                               (inbound_qty - outbound_qty) QTY
                          FROM t_Inventory i
                          LEFT JOIN T_GOODS g
                            ON i.GOODS_ID = g.ID
                          LEFT JOIN t_Client cli
                            ON g.client_id = cli.id
                         WHERE 1 = 1 {0} {1}
                            ";

            // Fills the {1} slot of BaseSql. Rows are sorted by quantity, then inbound, then
            // outbound, all descending.
            BaseSqlOrder = @" ORDER BY i.QUANTITY DESC, i.INBOUND_QTY DESC, i.outbound_qty DESC";

        }

        /// <summary>
        /// 初始化
        /// </summary>
        public DelegateCommand<Page> LoadedCommand { get; set; }
        private void Loaded(Page page)
        {
            // With the default "SELF" nothing loads until the user triggers Refresh or the query
            // command.
            if (!Parentframe.Equals("SELF"))
            {
                Query("1");
            }
        }

        string Parameter;
        List<object> Parameters;

        /// <summary>
        /// 查询
        /// </summary>
        /// <param name="type"></param>
        private void Query(string type)
        {
            try
            {
                // 执行查询
                Parameter = "";
                // Positional "?" placeholders bind in list order, so each value must be added
                // right after its fragment is appended.
                Parameters = new List<object>();

                if (!string.IsNullOrEmpty(ClientName))
                {
                    // The value is bound as a parameter and wrapped in '%' on the database side,
                    // so this is a substring match on the client name.
                    Parameter += " and Cli.NAME like '%'||?||'%'";
                    Parameters.Add(ClientName);
                }
                if (!string.IsNullOrEmpty(GoodsName))
                {
                    Parameter += " and g.GOODS_CN_NAME like '%'||?||'%'";
                    Parameters.Add(GoodsName);
                }
                if (!string.IsNullOrEmpty(Depot))
                {
                    // Unlike the name filters, the depot must match exactly.
                    Parameter += " and i.DEPOT_CODE = ? ";
                    Parameters.Add(Depot);
                }
                // The SKU box takes one SKU per line. Each piece is trimmed and blank lines are
                // dropped. For example, "A1\r\n\r\nB2 " splits into "A1\r", "\r" and "B2 ", which
                // leaves "A1" and "B2". The whitespace check ensures at least one entry survives,
                // so the OR list below is never empty.
                if (!string.IsNullOrWhiteSpace(SKU))
                {
                    List<string> packageList = new List<string>();

                    foreach (var sku in Regex.Split(SKU, "\n", RegexOptions.IgnoreCase))
                    {

                        if (!sku.ToString().Trim().Equals(""))
                        {
                            string _sku = sku.ToString().Trim();
                            packageList.Add(_sku);
                        }
                    }

                    List<string> skuConditions = new List<string>();
                    // Splits the SKUs into IN lists of at most 1000 placeholders each, joined by
                    // OR, and adds the values in the same order. For example, 2500 SKUs give three
                    // lists of 1000, 1000 and 500.
                    for (int i = 0; i < packageList.Count; i += 1000)
                    {
                        List<string> chunk = packageList.Skip(i).Take(1000).ToList();
                        skuConditions.Add(" g.SKU in (" + string.Join(",", chunk.Select(s => "?")) + ")");
                        Parameters.AddRange(chunk);
                    }

                    Parameter += string.Format("and ({0})", string.Join(" or ", skuConditions));
                }
                if (Status != null)
                {
                    Parameter += " and g.STATUS =?";
                    Parameters.Add(Status);
                }

                // Type "1" sets RowsStart from PageCount and RowsEnd to 0. Type "2" slides the
                // window: the old start becomes the end and the start grows by 5000, so a start of
                // 5000 becomes end 5000 and start 10000. Any other value reuses the last window.
                switch (type)
                {
                    case "1":
                        PageArgument.RowsStart = PageCount;
                        PageArgument.RowsEnd = 0;
                        break;
                    case "2":
                        PageArgument.RowsEnd = PageArgument.RowsStart;
                        PageArgument.RowsStart = PageArgument.RowsStart + 5000;
                        break;
                    default:
                        break;
                }

                // The filters and order are formatted into BaseSql first. SqlUtils.ConvertSql then
                // receives that text together with the row window.
                QuerySql = string.Format(SqlUtils.ConvertSql(string.Format(BaseSql, Parameter, BaseSqlOrder), PageArgument.RowsStart, PageArgument.RowsEnd));

                if (!string.IsNullOrEmpty(QuerySql))
                {
                    BackgroundWorker worker = new BackgroundWorker();
                    worker.DoWork += (sender, e) =>
                    {
                        try
                        {
                            if (type == "1")
                            {
                                // The clear is passed to the UI thread; the IsLoading set runs on
                                // the worker thread.
                                Application.Current.Dispatcher.Invoke(() => DataList?.Clear());
                            }
                            IsLoading = true;
                            // Parameters is read here on the worker thread, when the worker runs,
                            // not at the time Query built it.
                            DataTable data = DataRequest.Query(QuerySql, Parameters.ToArray(), DataColumnUtils.IsSelectedDefaultFalse,true);
                            e.Result = data;
                        }
                        catch (Exception ex)
                        {
                            // After an error e.Result stays null, so the completed handler leaves
                            // DataList as it was.
                            MessageBox.Show(ex.Message);
                        }
                    };
                    worker.RunWorkerCompleted += (sender, e) =>
                    {
                        // RunWorkerCompleted is raised through the context captured when the
                        // worker started, so the bound properties below change on the UI thread
                        // when Query was called from it.
                        var result = (DataTable)e.Result;
                        if (result != null)
                        {
                            // A fresh load, or the first load of any kind, replaces the table. A
                            // type "2" load copies each row's values with ItemArray, because a
                            // DataRow that belongs to the result table cannot be added to DataList
                            // itself.
                            if (type == "1" || DataList == null)
                            {
                                DataList = result;
                            }
                            else if (type == "2")
                            {
                                foreach (DataRow dataRow in result.Rows)
                                {
                                    DataList.Rows.Add(dataRow.ItemArray);
                                }
                            }
                            TotalCount = DataList.Rows.Count;
                        }
                        // An empty result shows a toast rather than an error.
                        if (DataList == null || DataList.Rows.Count == 0)
                        {
                            // 无数据
                            Toast.Show(Language.Get("Lang.QueryEmpty"));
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

        /// <summary>
        /// 右键菜单
        /// </summary>
        /// <param name="aOperType"></param>
        private void Menu(string aOperType)
        {
            // Both menu actions read the IsSelected cell of each row with bool.Parse, so that
            // column must hold "True" or "False" text.
            if (aOperType.Equals("InventoryRec"))
            {
                // Exactly one row must be ticked. The history window opens for the ticked row.
                List<string> values = DataList?.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).Select(i => i["ID"].ToString()).ToList();
                if (values == null || values.Count != 1)
                {
                    MessageBox.Show(Language.TryGet("Lang.PleaseSelectedOne"));
                    return;
                }
                // The window's view model gets the SKU of the row whose ID equals the single
                // ticked ID before the modal dialog opens.
                InventoryRecWindow iw = new InventoryRecWindow();
                (iw.DataContext as InventoryRecWindowViewModel).SKU = DataList.AsEnumerable().First(i => i["ID"].ToString() == values[0])["SKU"].ToString();
                iw.ShowDialog();
            }

            // Sync sends every ticked row that has both a SKU and a depot code. Rows missing
            // either value are skipped silently.
            if (aOperType.Equals("Sync"))
            {
                BackgroundWorker worker = new BackgroundWorker();
                worker.DoWork += (sender, e) =>
                {
                    try
                    {
                        IsLoading = true;
                        var result = DataList?.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).ToList();
                        List<object> values = new List<object>();
                        foreach (var item in result)
                        {
                            if (!string.IsNullOrEmpty(item["SKU"].ToString()) && !string.IsNullOrEmpty(item["DEPOT_CODE"].ToString()))
                            {
                                Dictionary<string, object> v = new Dictionary<string, object>
                                {
                                    { "sku", item["SKU"].ToString() },
                                    { "depot", item["DEPOT_CODE"].ToString()}
                                };
                                values.Add(v);
                            }
                        }
                        // The body is a JSON array of objects, for example
                        // [{"sku":"A1","depot":"D1"}].
                        string param = JsonConvert.SerializeObject(values);
                        var res = DataRequest.Post<int?>("/inventory/sync", param, 300000, true);
                        // Only the status "success" counts as done. Any other status shows the
                        // server message passed through EH.Parse.
                        if (res.Status.Equals("success"))
                        {
                            MessageBox.Show(Language.Get("Lang.SyncSuccess"));
                        }
                        else
                        {
                            MessageBox.Show(Language.Get("Lang.SyncFailed") + ":" + EH.Parse(res.Message));
                        }
                
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("Exception:" + ex.Message);
                    }

                };
                // IsLoading is cleared whether the post succeeded, failed or threw.
                worker.RunWorkerCompleted += (sender, e) => {
                    IsLoading = false;
                };
                worker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// 客户选择
        /// </summary>
        public DelegateCommand ClientCommand { get; set; }
        /// <summary>
        /// The client name is taken only when the dialog returns true. Choosing it does not rerun
        /// the query.
        /// </summary>
        public void Client()
        {
            ClientSelectWindow clientSelect = new ClientSelectWindow();
            bool? b = clientSelect.ShowDialog();
            if (b == true)
            {
                ClientName = clientSelect.ClientName;
            }
        }

        public DelegateCommand UnLoadedCommand { get; set; }
        private void UnLoaded()
        {
        }

        /// <summary>
        /// 刷新
        /// </summary>
        public DelegateCommand RefreshCommand { get; set; }
        /// <summary>
        /// Always starts over with type "1", so the window is reset from PageCount and the old rows
        /// are cleared.
        /// </summary>
        private void Refresh()
        {
            Query("1");
        }

        /// <summary>
        /// 查询触发事件
        /// </summary>
        public DelegateCommand<string> QueryCommand { get; set; }

        /// <summary>
        /// 搜索框
        /// </summary>
        public Action<string> SearchAction { get; set; }
        public void Search(string str)
        {
            
        }

        /// <summary>
        /// 双击打开详情
        /// </summary>
        public DelegateCommand RowDoubleClickCommand { get; set; }

        /// <summary>
        /// Goes through the same menu path, so it opens the row that is ticked, not necessarily the
        /// row that was double-clicked, and it needs exactly one ticked row.
        /// </summary>
        private void RowDoubleClick()
        {
            Menu("InventoryRec");
        }

        /// <summary>
        /// 刷新当前行
        /// </summary>
        /// <param name="id"></param>
        private void RefreshRow(int? id)
        {
            if (!id.HasValue)
            {
                return;
            }
            // Wraps BaseSql as a subquery and keeps only the row with the given ID.
            string querySql = string.Format
                           (@"select * from
                                            ( {0} ) where id={1} ", BaseSql, id);

            DataTable dataTable = DataList.Clone();
            dataTable = DataRequest.Query(querySql, DataColumnUtils.IsSelectedDefaultTrue,true);
            // Only the first returned row is used.
            DataRow dRow = dataTable?.Rows[0];
            // Every DataList row with the same ID takes the fresh values through ItemArray, which
            // keeps the row objects bound to the grid in place.
            DataList.Select(string.Format("[ID] = {0}", id)).ToList()
                .ForEach(r => { r.ItemArray = dRow.ItemArray; });
        }

        /// <summary>
        /// 右击菜单
        /// </summary>
        public DelegateCommand<string> MenuCommand { get; set; }
    }
}
