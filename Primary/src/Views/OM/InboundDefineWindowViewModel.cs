/*
 * Backs a dialog for entering a new inbound record. Header fields live in the Data dictionary,
 * item lines live in the editable DataList table, and Save posts both as one JSON body to
 * /inbound/add. The constructor wires the commands to private handlers. It also seeds Data with
 * seven empty keys and DataList with CODE, QUANTITY, MEMO and a selection column, so the dialog
 * opens with an empty grid. BatchNumberClick and Client fill header fields, and Menu adds or
 * removes grid rows. Save or Cancel close the window through its DialogResult, while Query,
 * Refresh and RefreshRow reload DataList from the server using ParaRow's ID and the BaseSql
 * template.
 */
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.ComponentModel;
using System.Windows.Controls;
using Primary.Views.WIN;
using Core.Proxy;
using Primary.Utils;
using Newtonsoft.Json;

namespace Primary.Views.OM
{
    /// <summary>
    /// Derives from Prism's NotificationObject, so each setter's RaisePropertyChanged call makes
    /// bound controls re-read that property.
    /// </summary>
    class InboundDefineWindowViewModel : NotificationObject
    {
        /// <summary>
        /// Starts Collapsed, and nothing in this class assigns Show, so it changes only if the view
        /// or a caller sets it.
        /// </summary>
        private Visibility _show = Visibility.Collapsed;


        #region 基础属性


        public DelegateCommand LoadedCommand { get; set; }

        public DelegateCommand BatchNumberClickCommand { get; set; }

        public DelegateCommand UnLoadedCommand { get; set; }

        public DelegateCommand RefreshCommand { get; set; }

        public DelegateCommand<string> QueryCommand { get; set; }
       

        public DelegateCommand ClientCommand { get; private set; }

        public DelegateCommand RowDoubleClickCommand { get; set; }
        
        /// <summary>
        /// A plain delegate rather than a command, pointed at Search in the constructor; callers
        /// invoke it directly with the search text.
        /// </summary>
        public Action<string> SearchAction { get; set; }

        public DelegateCommand<string> MenuCommand { get; set; }

        public DelegateCommand DeleteCommand { get; set; }

        public DelegateCommand DetailCommand { get; set; }

        public DelegateCommand<Window> SaveCommand { get; set; }

        public DelegateCommand<Window> CancelCommand { get; set; }
        #endregion

        #region 页面属性
        /// <summary>
        /// Show，显示
        /// </summary>
        public Visibility Show
        {
            get { return _show; }
            set { _show = value; RaisePropertyChanged("Show"); }
        }

        private DataTable _dataList = null;
        /// <summary>
        /// 主表
        /// </summary>
        public DataTable DataList
        {
            get { return _dataList; }
            set { _dataList = value; RaisePropertyChanged("DataList"); }
        }

        /// <summary>
        /// Holds the header inputs by key. The setter raises no notification, and changing an entry
        /// does not call it, so code that edits entries raises "Data" itself, as BatchNumberClick
        /// does.
        /// </summary>
        private Dictionary<string, object> _data = new Dictionary<string, object>();
        /// <summary>
        /// 输入项
        /// </summary>
        public Dictionary<string, object> Data
        {
            get { return _data; }
            set { _data = value; }
        }

        private DataRowView _row = null;
        /// <summary>
        /// 选中的一行数据
        /// </summary>
        public DataRowView Row
        {
            get { return _row; }
            set { _row = value; RaisePropertyChanged("Row"); }
        }


        private int? _selectedIndex = null;
        /// <summary>
        /// 行号
        /// </summary>
        public int? SelectedIndex
        {
            get { return _selectedIndex; }
            set { _selectedIndex = value; RaisePropertyChanged("SelectedIndex"); }
        }


        private bool? _isLoading = false;
        /// <summary>
        /// 加载中。。。
        /// </summary>
        public bool? IsLoading
        {
            get { return _isLoading; }
            set { _isLoading = value; RaisePropertyChanged("IsLoading"); }
        }

        /// <summary>
        /// Query("1") uses this as the first page's RowsStart, but Query("2") steps by the literal
        /// 5000, so changing it affects only the first page window.
        /// </summary>
        private int _pageCount = 5000;
        /// <summary>
        /// 分页大小：最多5000
        /// </summary>
        public int PageCount
        {
            get { return _pageCount; }
            set { _pageCount = value; RaisePropertyChanged("PageCount"); }
        }

        /// <summary>
        /// Set from the row count of the last completed load, not from a server-side total, so it
        /// never exceeds the page size.
        /// </summary>
        private int _totalCount;
        /// <summary>
        /// 记录数合计;
        /// </summary>
        public int TotalCount
        {
            get { return _totalCount; }
            set { _totalCount = value; RaisePropertyChanged("TotalCount"); }
        }



        /// <summary>
        /// Holds the paged SQL built by Query; the background worker reads it when it runs.
        /// </summary>
        private string _querySql;
        /// <summary>
        /// 查询SQL语句
        /// </summary>
        public string QuerySql
        {
            get { return _querySql; }
            set { _querySql = value; RaisePropertyChanged("QuerySql"); }
        }

        /// <summary>
        /// Must be set before Query runs, because Query reads its ID column for the inbound_id
        /// parameter. When it is null, the lookup throws inside Query's try and the message is
        /// shown.
        /// </summary>
        private DataRowView _paraRow;
        /// <summary>
        /// 主表的查询参数
        /// </summary>
        public DataRowView ParaRow
        {
            get { return _paraRow; }
            set { _paraRow = value; RaisePropertyChanged("ParaRow"); }
        }

        /// <summary>
        /// Mirrors the name picked in Client so the view can show it; Data["Client"] receives the
        /// same value.
        /// </summary>
        private string _clientName;

        public string ClientName
        {
            get
            {
                return _clientName;
            }
            set
            {
                _clientName = value;
                RaisePropertyChanged("ClientName");
            }
        }
        #endregion 页面属性




        #region 页面变量


        #region Query

        /// <summary>
        /// 查询基础SQL
        /// </summary>
        private String BaseSql;

        /// <summary>
        /// 排序语句
        /// </summary>
        private String BaseSqlOrder;

        /// <summary>
        /// 拼接主表查询语句的参数
        /// </summary>
        private String parameter;

        /// <summary>
        /// 查询参数
        /// </summary>
        private List<object> Parameters;

        #endregion

        #region Save

        #endregion


        #region 页面交互















        #endregion



        #endregion

        /// <summary>
        /// 构造方法
        /// </summary>
        public InboundDefineWindowViewModel()
        {


            LoadedCommand = new DelegateCommand(Loaded);

            BatchNumberClickCommand = new DelegateCommand(BatchNumberClick);

            ClientCommand = new DelegateCommand(Client);

            UnLoadedCommand = new DelegateCommand(UnLoaded);

            RefreshCommand = new DelegateCommand(Refresh);

            QueryCommand = new DelegateCommand<string>(Query);

            RowDoubleClickCommand = new DelegateCommand(RowDoubleClick);

            SearchAction = new Action<string>(Search);

            MenuCommand = new DelegateCommand<string>(Menu);

            SaveCommand = new DelegateCommand<Window>(Save);
            CancelCommand = new DelegateCommand<Window>(Cancel);

            // Seeds every key that Save reads, so its indexer lookups never throw
            // KeyNotFoundException; each value starts as an empty string.
            Data = new Dictionary<string, object>();
            Data.Add("Client", "");
            Data.Add("ClientId", "");
            Data.Add("BatchNumber", "");
            Data.Add("InboundWay", "");
            Data.Add("PkgNo", "");
            Data.Add("StorageType", "");
            Data.Add("Memo", "");

            // Column names match what Save reads from each row. The selection column comes from
            // DataColumnUtils and is not sent by Save.
            DataList = new DataTable();
            DataList.Columns.Add("CODE", typeof(String));
            DataList.Columns.Add("QUANTITY", typeof(int));
            DataList.Columns.Add("MEMO", typeof(String));
            DataList.Columns.Add(DataColumnUtils.IsSelectedDefaultFalse);
        }

        private void BatchNumberClick()
        {
            // Counts whole seconds from the epoch DateTime built here to the local clock's
            // DateTime.Now. Convert.ToInt64 rounds the fraction, so 1500000000.6 seconds gives
            // "1500000000".
            var timestamp = DateTime.Now - new DateTime(1970, 1, 1, 0, 0, 0, 0);
            this.Data["BatchNumber"] = Convert.ToInt64(timestamp.TotalSeconds).ToString();
            // Editing an entry does not run the Data setter, so this raises the change by hand to
            // make bindings re-read the dictionary.
            this.RaisePropertyChanged("Data");
        }
        public void Client()
        {
            // Opens the client picker modally. Only a true result copies its id and name, so
            // closing it any other way keeps the current client.
            var win = new ClientSelectWindow();
            bool? dr = win.ShowDialog();
            if (dr == true)
            {
                Data["ClientId"] = (win.ClientId);
                Data["Client"] = (win.ClientName);
                ClientName = win.ClientName;
            }
        }


        public void Save(Window win)
        {
            
            // Each grid row becomes a code, quantity and memo item, and the items are wrapped with
            // the header fields in one JSON object and posted. Any exception while building or
            // posting is shown, and the window stays open.
            try
            {
                var rowlist = new List<Object>();
                // Includes rows added and left blank. Their empty cells are DBNull, whose ToString
                // is an empty string.
                foreach (DataRow row in DataList.Rows)
                {
                    var item = new
                    {
                        code = row["CODE"].ToString(),
                        quantity = Converter.Convert<int?>(row["QUANTITY"].ToString()),
                        memo = row["MEMO"].ToString(), 
                    };
                    rowlist.Add(item);
                }

                // These property names become the JSON field names the endpoint receives; a null
                // entry gives null through ?.ToString() and is serialised as null.
                string data = Newtonsoft.Json.JsonConvert.SerializeObject(new
                {
                    clientId = Converter.Convert<int?>(Data["ClientId"]?.ToString()),
                    pkgNo = Data["PkgNo"]?.ToString(),
                    batchNumber = Data["BatchNumber"]?.ToString(),
                    storageType = Data["StorageType"]?.ToString(),
                    inboundWay = Data["InboundWay"]?.ToString(),
                    memo = Data["Memo"]?.ToString(),
                    items = rowlist
                });
                Result<Object> result = DataRequest.Post<Object>("/inbound/add",data);
                if (result.Status == "success")
                {
                    MessageBox.Show(Language.Get("Lang.SaveSuccess"));
                    // Setting DialogResult on a window shown with ShowDialog closes it and hands
                    // true back to the caller.
                    win.DialogResult = true;
                }
                else
                {
                    // On any status other than "success", the server's message is appended and the
                    // dialog stays open for another try.
                    MessageBox.Show(Language.Get("Lang.SaveFailed") +" "+ result.Message);
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }
        private void Cancel(Window win)
        {
            // Closes the dialog and returns false from ShowDialog, so the caller can tell a cancel
            // from a save.
            win.DialogResult = false;
        }
        #region mothed
        private void Loaded()
        {

            // Nothing is queried on load, so the grid starts with no rows for data entry.
            MenuInit();
        }

        

        /// <summary>
        /// 查询方法
        /// </summary>
        private void Query(string type)
        {
            // Fills {0} of BaseSql with the inbound_id filter and {1} with BaseSqlOrder, binds
            // ParaRow's ID as the only ? parameter, then loads on a BackgroundWorker. Type "1"
            // resets to the first page (RowsStart = PageCount, RowsEnd = 0). Type "2" moves one
            // page on, so 5000/0 becomes 10000/5000. Any other type reuses the current
            // PageArgument window.
            try
            {
                //拼接sql
                parameter = "";

                Parameters = new List<Object>();

              

                // The ID goes through Parameters rather than into the SQL text, and placeholder
                // order must match the order of Parameters.
                parameter += " and i.inbound_id =? ";
                Parameters.Add(ParaRow["ID"].ToString());
                

                if (type == "1")
                {
                    // PageArgument's row window is shared state that SqlUtils.ConvertSql reads
                    // below.
                    PageArgument.RowsStart = PageCount;
                    PageArgument.RowsEnd = 0;
                }
                if (type == "2")
                {

                    PageArgument.RowsEnd = PageArgument.RowsStart;
                    PageArgument.RowsStart = PageArgument.RowsStart + 5000;
                }
                //查询数据不为空时,执行查询
                QuerySql = SqlUtils.ConvertSql(string.Format(BaseSql, parameter, BaseSqlOrder), PageArgument.RowsStart, PageArgument.RowsEnd);
                if (!string.IsNullOrEmpty(QuerySql))
                {
                    // Empties the grid at once; the worker's result then replaces the table as a
                    // whole.
                    DataList?.Clear();
                    var worker = new BackgroundWorker();
                    worker.DoWork += delegate (object sender, DoWorkEventArgs e)
                    {
                        try
                        {
                            // Raised from the worker thread; WPF bindings marshal PropertyChanged
                            // for scalar properties to the UI thread.
                            this.IsLoading = true;
                            DataTable result = DataRequest.Query(QuerySql, Parameters.ToArray(), DataColumnUtils.IsSelectedDefaultFalse, true);
                            e.Result = result;
                        }catch(Exception c)
                        {
                            // A failure leaves e.Result null, so the completed handler sets
                            // DataList to null and shows the empty-result toast.
                            MessageBox.Show(c.Message);
                        }

                    };
                    // Runs on the thread that called RunWorkerAsync, here the UI thread, so
                    // replacing DataList updates bindings there.
                    worker.RunWorkerCompleted += delegate (object sender, RunWorkerCompletedEventArgs e)
                    {
                       
                        
                        DataList = (DataTable)e.Result;
                        
                        if (DataList == null || DataList.Rows.Count == 0)
                        {
                            Toast.Show(Language.Get("Lang.QueryEmpty"));
                        }

                        if (DataList != null)
                        {
                            // Only assigned when a table came back, so after a failed load
                            // TotalCount keeps its previous value.
                            TotalCount = DataList.Rows.Count;
                        }
                        this.IsLoading = false;
                    };
                    worker.RunWorkerAsync();
                    
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        private void Menu(string aOperType)
        {
            
            // "addrow" appends a blank row and "delrow" removes the selected one; other values do
            // nothing, and a null aOperType throws because Equals is called on it.
            if (aOperType.Equals("addrow"))
            {
                try
                {
                    DataRow dataRow = DataList.NewRow();
                    DataList.Rows.Add(dataRow);

                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
            }
            if (aOperType.Equals("delrow"))
            {
                try
                {
                    // With no selection Row?.Row is null and Remove rejects it with an exception,
                    // which the empty catch swallows, so the command does nothing.
                    DataList.Rows.Remove(Row?.Row);

                }
                catch (Exception)
                {
                }
            }
        }
        private void UnLoaded()
        {

}
        private void Refresh()
        {
            // Reloads from the first page window.
            Query("1");
        }
        /// <summary>
        /// 搜索查询
        /// </summary>
        /// <param name="str"></param>
        public void Search(string str)
        {

        }

        private void RowDoubleClick()
        {
           


        }
        /// <summary>
        /// 刷新行
        /// </summary>
        /// <param name="id"></param>
        private void RefreshRow(int? id)
        {

            // Reloads one row by ID. The greedy regex strips the text from the first { to the last
            // } on a line, so "{0} {1}" goes in one match. The rest is wrapped as a subquery
            // filtered on ID, and the returned values are copied over each DataList row with that
            // ID. A missing id returns at once.
            if (!id.HasValue)
            {
                return;
            }
            DataTable rt = DataRequest.Query(String.Format(@"select 0 RN,t.* from
                                            ( {0} ) t where t.ID={1} ", Regex.Replace(BaseSql, @"\{.*\}", ""), id), DataColumnUtils.IsSelectedDefaultTrue);
            // rt?.Rows[0] is null only when no table came back; an empty table throws here
            // instead. The copy below relies on both tables having the same column order.
            DataRow dRow = rt?.Rows[0];
            DataList.Select(string.Format("[ID] = {0}", id)).ToList().ForEach(r => r.ItemArray = dRow.ItemArray);

        }

        /// <summary>
        /// 菜单权限
        /// </summary>
        private void MenuInit()
        {
        }
        #endregion


        #region 菜单权限类

        /// <summary>
        /// Each Visibility starts at the enum default, Visible, because MenuInit sets nothing.
        /// </summary>
        private MenuPermition _permition = new MenuPermition();
        /// <summary>
        /// 菜单权限
        /// </summary>
        public MenuPermition Permition
        {
            get { return _permition; }
            set { _permition = value; RaisePropertyChanged("Permition"); }
        }

        /// <summary>
        /// Holds one Visibility per button, and each one raises its own change so the view can show
        /// or hide that button alone.
        /// </summary>
        public class MenuPermition : NotificationObject
        {

            private Visibility _addVisibleVisibility;
            private Visibility _modVisibleVisibility;
            private Visibility _delVisibleVisibility;
            /// <summary>
            /// 新增按钮权限
            /// </summary>
            public Visibility AddVisible
            {
                get { return _addVisibleVisibility; }
                set { _addVisibleVisibility = value; RaisePropertyChanged("AddVisible"); }
            }
            /// <summary>
            /// 修改按钮权限
            /// </summary>
            public Visibility ModVisible
            {
                get { return _modVisibleVisibility; }
                set { _modVisibleVisibility = value; RaisePropertyChanged("ModVisible"); }
            }
            /// <summary>
            /// 删除菜单权限
            /// </summary>
            public Visibility DelVisible
            {
                get { return _delVisibleVisibility; }
                set { _delVisibleVisibility = value; RaisePropertyChanged("DelVisible"); }
            }
        }
        #endregion



    }
}
