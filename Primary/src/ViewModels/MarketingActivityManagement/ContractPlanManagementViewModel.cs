/*
 * A WPF view model for the client contract plan list. Query turns the filter properties into
 * positional "?" conditions, runs them through DataRequest.Query on a BackgroundWorker, and either
 * replaces DataList or appends to it. Rows are chosen through their "IsSelected" column.
 * KeepSelectedItem, RemoveSelectedItem and SaveSelected filter DataList by that column, and
 * SaveSelected also stores a copy in SaveData, which Return puts back. Menu dispatches on a string
 * to edit, detail and batch dialogs or to a delete request, and reloads with Query("1") after a
 * change. Export passes DataList and a fixed column map to an export window.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Core.Proxy;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Newtonsoft.Json;
using Controls;
using Controls.ViewModels;
using Primary.Data;
using Export;
using Primary.Utils;

using Primary.Views.WIN;

namespace Primary.ViewModels.MarketingActivityManagement
{
    /// <summary>
    /// 客户合同计划管理
    /// </summary>
    public class ContractPlanManagementViewModel : NotificationObject
    {
        #region Property

        /// <summary>
        /// 保存选中项
        /// </summary>
        public DelegateCommand SaveSelectedCommand { get; private set; }

        /// <summary>
        /// 客户单击事件
        /// </summary>
        public DelegateCommand ClientCommand { get; private set; }

        /// <summary>
        /// Lable单击事件
        /// </summary>
        public DelegateCommand TimeTextCommand { get; private set; }

        /// <summary>
        /// 回退
        /// </summary>
        public DelegateCommand ReturnCommand { get; private set; }

        /// <summary>
        /// 保留选中项
        /// </summary>
        public DelegateCommand KeepSelectedItemCommand { get; private set; }

        /// <summary>
        /// 移除选中项
        /// </summary>
        public DelegateCommand RemoveSelectedItemCommand { get; private set; }

        /// <summary>
        /// Backing field for TotalCount. The query completion handler sets it to the row count of
        /// the latest fetch only, so after a "load more" it shows the size of the new batch, not
        /// the number of rows in DataList.
        /// </summary>
        private string _totalCount;
        /// <summary>
        /// 列表总数提示栏
        /// </summary>
        public string TotalCount
        {
            set
            {
                _totalCount = value;
                this.RaisePropertyChanged("TotalCount");
            }
            get
            {
                return _totalCount;
            }
        }

        /// <summary>
        /// 导出Command
        /// </summary>
        public DelegateCommand ExportCommand { get; set; }

        /// <summary>
        /// 查询Command
        /// </summary>
        public DelegateCommand<string> QueryCommand { get; set; }

        /// <summary>
        /// 行双击
        /// </summary>
        public DelegateCommand RowDoubleClickCommand { get; set; }

        /// <summary>
        /// 菜单Command
        /// </summary>
        public DelegateCommand<string> MenuCommand { get; set; }

        private DateTime? _endTime;
        /// <summary>
        /// 结束时间
        /// </summary>
        public DateTime? EndTime
        {
            set
            {
                _endTime = value;
                this.RaisePropertyChanged("EndTime");
            }
            get
            {
                return _endTime;
            }
        }

        private DateTime? _startTime;
        /// <summary>
        /// 开始时间
        /// </summary>
        public DateTime? StartTime
        {
            set
            {
                _startTime = value;
                this.RaisePropertyChanged("StartTime");
            }
            get
            {
                return _startTime;
            }
        }

        /// <summary>
        /// Starts as the localized creation-time label. TimeTextClick switches it between the
        /// creation-time and effective-time labels. Query compares it to the creation-time label to
        /// pick CREATE_DATE; any other value filters on BEGIN_TIME.
        /// </summary>
        private string _timeText = Language.Get("Lang.CreationTime");
        /// <summary>
        /// 时间文本
        /// </summary>
        public string TimeText
        {
            get
            {
                return _timeText;
            }
            set
            {
                _timeText = value;
                this.RaisePropertyChanged("TimeText");
            }
        }

        /// <summary>
        /// Holds a Visibility name as a string. It starts as "Collapsed", becomes "Visible" once a
        /// non-empty snapshot is stored in SaveData, and Return sets it back to "Collapsed".
        /// </summary>
        private string _visible = "Collapsed";
        public string Visible
        {
            get
            {
                return _visible;
            }
            set
            {
                _visible = value;
                RaisePropertyChanged("Visible");
            }
        }

        // 基本SQL
        string BaseSql;

        // 基本排序SQL
        string BaseSqlOrder;

        /// <summary>
        /// The snapshot made by SaveSelected and restored by Return. Its rows are new rows built
        /// from copied ItemArray values, so later edits to DataList rows do not change them.
        /// </summary>
        private DataTable _saveData;
        /// <summary>
        /// 选中的数据集合
        /// </summary>
        public DataTable SaveData
        {
            set
            {
                _saveData = value;
                // Only a non-empty snapshot shows the return control. Assigning null or an empty
                // table leaves Visible as it was, and the setter writes the field directly and
                // then raises the change by hand.
                if (_saveData != null && _saveData.Rows.Count > 0)
                {
                    _visible = "Visible";
                    RaisePropertyChanged("Visible");
                }
                this.RaisePropertyChanged("SaveData");
            }
            get
            {
                return _saveData;
            }
        }

        private DataTable _dataList;
        /// <summary>
        /// 数据集合
        /// </summary>
        public DataTable DataList
        {
            set
            {
                _dataList = value;
                this.RaisePropertyChanged("DataList");
            }
            get
            {
                return _dataList;
            }
        }

        private DataRowView _row;
        /// <summary>
        /// 行数据
        /// </summary>
        public DataRowView Row
        {
            set
            {
                _row = value;
                this.RaisePropertyChanged("Row");
            }
            get
            {
                return _row;
            }
        }

        private int? _selectedIndex;
        /// <summary>
        /// 选中的行索引
        /// </summary>
        public int? SelectedIndex
        {
            set
            {
                _selectedIndex = value;
                this.RaisePropertyChanged("SelectedIndex");
            }
            get
            {
                return _selectedIndex;
            }
        }

        /// <summary>
        /// Set to true inside the worker just before the database call and back to false in the
        /// completion handler, which runs even when the fetch failed.
        /// </summary>
        private bool? _isLoading = false;
        /// <summary>
        /// 是否正在加载
        /// </summary>
        public bool? IsLoading
        {
            set
            {
                _isLoading = value;
                this.RaisePropertyChanged("IsLoading");
            }
            get
            {
                return _isLoading;
            }
        }

        private string _contractPlanName;
        /// <summary>
        /// 合同名称
        /// </summary>
        public string ContractPlanName
        {
            set
            {
                _contractPlanName = value;
                RaisePropertyChanged("ContractPlanName");
            }
            get
            {
                return _contractPlanName;
            }
        }

        private string _clientName;
        /// <summary>
        /// 客户名称
        /// </summary>
        public string ClientName
        {
            set
            {
                _clientName = value;
                RaisePropertyChanged("ClientName");
            }
            get
            {
                return _clientName;
            }
        }
        /// <summary>
        /// Set only together with ClientName, by Client. Query tests ClientName but binds this
        /// value, so the two must stay in step.
        /// </summary>
        private int? _clientId;
        /// <summary>
        /// 客户ID
        /// </summary>
        public int? ClientId
        {
            set
            {
                _clientId = value;
                RaisePropertyChanged("ClientId");
            }
            get
            {
                return _clientId;
            }
        }

        private string _handlePerson;
        /// <summary>
        /// 客户经办人
        /// </summary>
        public string HandlePerson
        {
            set
            {
                _handlePerson = value;
                RaisePropertyChanged("HandlePerson");
            }
            get
            {
                return _handlePerson;
            }
        }

        // 参数
        List<object> parameters;
        #endregion

        /// <summary>
        /// 构造
        /// </summary>
        public ContractPlanManagementViewModel()
        {
            // 绑定事件
            RemoveSelectedItemCommand = new DelegateCommand(RemoveSelectedItem);
            KeepSelectedItemCommand = new DelegateCommand(KeepSelectedItem);
            SaveSelectedCommand = new DelegateCommand(SaveSelected);
            ClientCommand = new DelegateCommand(Client);
            TimeTextCommand = new DelegateCommand(TimeTextClick);

            ReturnCommand = new DelegateCommand(Return);    
            ExportCommand = new DelegateCommand(Export);
            // The command parameter is the query type: "1" replaces the list and "2" appends the
            // fetched rows to it.
            QueryCommand = new DelegateCommand<string>(Query);
            RowDoubleClickCommand = new DelegateCommand(RowDoubleClick);
            //新建客户合同计划菜单事件
            MenuCommand = new DelegateCommand<string>(Menu);

            EnumProvider enumProvider = new EnumProvider();
            enumProvider.Optional = true;

            // A format template. Query puts its condition fragment, each part starting with "
            // and", into {0}. "where 1=1" lets every fragment be added the same way whether or not
            // other conditions come before it. The c.mobile_phone column is given the alias
            // TELEPHONE, which Export uses.
            BaseSql = "SELECT t.*, tc.name, c.name clientname, c.auth_id, c.mobile_phone TELEPHONE, c.manager_name"
                      + @" FROM t_client_contract t
                              left join t_client c
                                on t.client_id = c.id
                              left join t_contract tc
                                on t.contract_id = tc.id
                             where 1=1 {0} order by t.create_date";
        }

        /// <summary>
        /// 保留选中项
        /// </summary>
        private void KeepSelectedItem()
        {
            // Narrows the grid to the ticked rows by building a new table, so unticked rows vanish
            // from the view. If a row's IsSelected value is not "True" or "False", bool.Parse
            // throws and the message box shows the error. The local named SaveData is not the
            // SaveData property, so no snapshot is stored here.
            try
            {
                if (DataList == null)
                {
                    MessageBox.Show(Language.Get("Lang.PleaseCheckTheSata"));
                    return;
                }

                //取得选中项
                List<DataRow> SelectDataRow = DataList.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).ToList();
                DataTable SaveData = new DataTable();
                // Clone copies the column layout without any rows, which lets ItemArray values be
                // added position by position.
                SaveData = DataList.Clone();
                foreach (DataRow dr in SelectDataRow)
                {
                    SaveData.Rows.Add(dr.ItemArray);
                }
                // Assigning a new table through the property raises DataList change notification,
                // so the bound grid rebinds to the narrowed set.
                DataList = SaveData;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// 移除选中项
        /// </summary>
        private void RemoveSelectedItem()
        {
            // Unlike KeepSelectedItem, this removes the ticked rows from the existing table in
            // place and does not assign a new DataList.
            try
            {
                if (DataList == null)
                {
                    MessageBox.Show(Language.Get("Lang.PleaseCheckTheSata"));
                    return;
                }
                //取得选中项
                List<DataRow> SelectDataRow = DataList.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).ToList();

                // The selection was copied into a list with ToList first, so removing rows does
                // not change the sequence being looped over.
                foreach (DataRow dr in SelectDataRow)
                {
                    DataList.Rows.Remove(dr);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// 保存选中项
        /// </summary>
        public void SaveSelected()
        {
            // Copies the ticked rows into a new table with the same columns and stores it through
            // the SaveData property, which also shows the return control when the copy has rows.
            // DataList itself is left unchanged.
            try
            {
                if (DataList == null)
                {
                    MessageBox.Show(Language.Get("Lang.PleaseCheckTheSata"));
                    return;
                }

                //取得选中项
                List<DataRow> SelectDataRow = DataList.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).ToList();
                DataTable SaveData = new DataTable();
                SaveData = DataList.Clone();
                foreach (DataRow dr in SelectDataRow)
                {
                    SaveData.Rows.Add(dr.ItemArray);
                }
                // The "this." prefix matters: without it the assignment would target the local
                // variable of the same name and nothing would be saved.
                this.SaveData = SaveData;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// 回退
        /// </summary>
        public void Return()
        {
            // Restores the snapshot, or null if none was saved. DataList and SaveData then refer
            // to the same table, so a later in-place RemoveSelectedItem also removes those rows
            // from the snapshot.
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

        /// <summary>
        /// 导出
        /// </summary>
        private void Export()
        {
            // Export needs a table with columns. A table with columns but no rows still passes and
            // exports headers only.
            if (DataList == null || DataList.Columns.Count == 0)
            {
                MessageBox.Show(Language.Get("Lang.Tips.DataRequired"));
                return;
            }
            List<ExcelGridTextColumn> Columns = new List<ExcelGridTextColumn>();
            // Each entry pairs a localized header with a result column name. The names must match
            // the columns produced by BaseSql, such as the TELEPHONE and CLIENTNAME aliases and
            // NAME from the contract join.
            Columns.Add(new ExcelGridTextColumn(Language.Get("Lang.CreateTime"), "CREATE_DATE"));
            Columns.Add(new ExcelGridTextColumn(Language.Get("Lang.EntryIntoForceTime"), "BEGIN_TIME"));
            Columns.Add(new ExcelGridTextColumn(Language.Get("Lang.RechargeAmount"), "AMOUNT"));
            Columns.Add(new ExcelGridTextColumn(Language.Get("Lang.PrincipalPhone"), "TELEPHONE"));
            Columns.Add(new ExcelGridTextColumn(Language.Get("Lang.CliendId"), "AUTH_ID"));
            Columns.Add(new ExcelGridTextColumn(Language.Get("Lang.ClientName"), "CLIENTNAME"));
            Columns.Add(new ExcelGridTextColumn(Language.Get("Lang.HandlePerson"), "MANAGER_NAME"));
            Columns.Add(new ExcelGridTextColumn(Language.Get("Lang.ContractName"), "NAME"));
            Columns.Add(new ExcelGridTextColumn(Language.Get("Lang.InvalidDate"), "END_TIME"));

            // The export window is opened with Show rather than ShowDialog, so this method returns
            // as soon as the window is on screen.
            ExportWindow mExportWindow = new ExportWindow();
            (mExportWindow.DataContext as ExportViewModel).DataSouce = DataList;
            (mExportWindow.DataContext as ExportViewModel).Columns = Columns;
            (mExportWindow.DataContext as ExportViewModel).Name = Language.Get("Lang.ContractPlanManagement");
            mExportWindow.Show();
        }

        /// <summary>
        /// 文本点击,转换
        /// </summary>
        public void TimeTextClick()
        {
            // Compares against freshly looked-up labels each time. If TimeText holds any other
            // text, the click changes nothing.
            if (TimeText == Language.Get("Lang.CreationTime"))
            {
                TimeText = Language.Get("Lang.EntryIntoForceTime");
            }
            else if (TimeText == Language.Get("Lang.EntryIntoForceTime"))
            {
                TimeText = Language.Get("Lang.CreationTime");
            }
        }

        /// <summary>
        /// 选取客户窗口
        /// </summary>
        public void Client()
        {
            // Modal client picker. Only a true dialog result copies the name and ID, so cancelling
            // keeps the previous client filter.
            ClientSelectWindow cw = new ClientSelectWindow();
            bool? mCloseResult = cw.ShowDialog();
            if (mCloseResult == true)
            {
                ClientName = cw.ClientName;
                ClientId = cw.ClientId;
            }
        }

        /// <summary>
        /// 查询
        /// </summary>
        /// <param name="type">类型 1.常规查询 2.加载更多</param>
        private void Query(string type)
        {
            try
            {
                // Sql collects the condition fragment and parameters holds the values for its "?"
                // marks. Because the binding is positional, every Add must happen in the same
                // order as the matching "?" is appended. The field is rebuilt on each call, and
                // the worker reads it when it runs.
                string Sql = "";
                parameters = new List<object>();

                // 批量修改条件
                if (!string.IsNullOrEmpty(ClientName))
                {
                    // Filters on the chosen client's ID and is keyed on ClientName being
                    // non-empty.
                    Sql += " and c.id=?";
                    parameters.Add(ClientId);

                }

                if (!string.IsNullOrEmpty(ContractPlanName))
                {
                    Sql += " and tc.name like '%'||?||'%' ";
                    parameters.Add(ContractPlanName);
                }
                // Unlike the other text filters, this one is skipped only for null, so an empty
                // string still adds the condition and binds an empty value.
                if (HandlePerson != null)
                {
                    Sql += " and c.manager_name like '%'||?||'%' ";
                    parameters.Add(HandlePerson);
                }
                #region 时间搜索
                // With both ends set, the range is inclusive. Dates are compared as fixed-width
                // yyyy-MM-dd strings, whose text order matches date order. For example, a start on
                // day 05 and an end on day 09 of one month keep rows dated 05 to 09.
                if (StartTime != null && EndTime != null)
                {
                    if (TimeText == Language.Get("Lang.CreationTime"))
                    {
                        string StartTimeString = StartTime?.ToString("yyyy-MM-dd");
                        parameters.Add(StartTimeString);
                         // The value is added before its "?" is appended, but both happen in the
                         // same order, so the positions still line up.
                         Sql += " and to_char(t.CREATE_DATE,'yyyy-MM-dd') >= ?";
                        string EndTimeString = EndTime?.ToString("yyyy-MM-dd");
                        parameters.Add(EndTimeString);
                        Sql += " and to_char(t.CREATE_DATE,'yyyy-MM-dd') <= ?";
                    }
                    else
                    {
                        string StartTimeString = StartTime?.ToString("yyyy-MM-dd");
                        parameters.Add(StartTimeString);
                        Sql += " and to_char(t.BEGIN_TIME,'yyyy-MM-dd') >= ?";
                        string EndTimeString = EndTime?.ToString("yyyy-MM-dd");
                        parameters.Add(EndTimeString);
                        Sql += " and to_char(t.BEGIN_TIME,'yyyy-MM-dd') <= ?";
                    }
                }
                else if (EndTime != null || StartTime != null)
                {
                    // With only one end set, the filter matches that single day exactly instead of
                    // an open range.
                    if (TimeText == Language.Get("Lang.CreationTime"))
                    {
                        // If both were set this branch would not be reached, so this picks EndTime
                        // when it exists and otherwise StartTime.
                        string TimeString = EndTime != null ? EndTime?.ToString("yyyy-MM-dd") : StartTime?.ToString("yyyy-MM-dd");
                        parameters.Add(TimeString);
                        Sql += " and to_char(t.CREATE_DATE,'yyyy-MM-dd') = ? ";
                    }
                    else
                    {
                        string TimeString = EndTime != null ? EndTime?.ToString("yyyy-MM-dd") : StartTime?.ToString("yyyy-MM-dd");
                        parameters.Add(TimeString);
                        Sql += " and to_char(t.BEGIN_TIME,'yyyy-MM-dd') = ? ";
                    }
                }
                #endregion

                // Puts the fragment into {0}. For example, with a client and a contract name set,
                // the query becomes "... where 1=1 and c.id=? and tc.name like '%'||?||'%' order
                // by t.create_date" with parameters [ClientId, ContractPlanName].
                string mSql = string.Format(string.Format(BaseSql, Sql, BaseSqlOrder));
                if (!string.IsNullOrEmpty(mSql))
                {
                    // The fetch runs on a worker thread so the window stays responsive. The type
                    // argument decides in both handlers whether to clear and replace the list or
                    // to append to it.
                    BackgroundWorker bw = new BackgroundWorker();
                    bw.DoWork += new DoWorkEventHandler((object sender, DoWorkEventArgs e) =>
                    {
                        try
                        {
                            //判断常规查询还是加载更多
                            if (type == "1")
                            {
                                // The bound DataTable is cleared through the UI dispatcher because
                                // DoWork runs off the UI thread. For type "1" this happens before
                                // the fetch, so a failed fetch leaves the list empty.
                                Application.Current.Dispatcher.Invoke(new Action(() => DataList?.Clear()));
                            }
                            IsLoading = true;
                            // The parameter list is turned into an array in the order its values
                            // were added, matching the "?" marks in mSql.
                            DataTable mDataTable = DataRequest.Query(mSql, parameters.ToArray(), Primary.Utils.DataColumnUtils.IsSelectedDefaultFalse, true);
                            e.Result = mDataTable;
                        }
                        catch(Exception ex)
                        {
                            // A failed fetch leaves e.Result unset, so the completion handler sees
                            // null, keeps DataList as it is and only resets IsLoading.
                            MessageBox.Show(ex.Message);
                        }
                    });
                    bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler((object sender, RunWorkerCompletedEventArgs e) =>
                    {
                        // BackgroundWorker raises this on the thread that started it, here the UI
                        // thread, so DataList can be set directly.
                        DataTable mDataTable = (DataTable)e.Result;
                        if (mDataTable != null)
                        {
                            // When there is no list yet, even a "load more" takes the fetched
                            // table as the list. Any type other than "1" or "2" changes nothing
                            // once a list exists.
                            if (type == "1" || DataList == null)
                            {
                                DataList = mDataTable;
                            }
                            // When loading more, rows are copied in by ItemArray. This needs
                            // DataList to have the same column layout as the new table; with no
                            // DataList yet, the fetch above becomes the list.
                            else if (type == "2")
                            {
                                foreach (DataRow dr in mDataTable.Rows)
                                {
                                    DataList.Rows.Add(dr.ItemArray);
                                }
                            }
                            // Counts only this fetch. For example, appending 20 rows to 50
                            // existing ones shows 20.
                            TotalCount = mDataTable.Rows.Count.ToString();
                        }
                        // Runs whether or not the fetch succeeded, so a failed type "1" query also
                        // shows the empty-result toast.
                        if (DataList == null || DataList.Rows.Count == 0)
                        {
                            Toast.Show(Language.Get("Lang.QueryEmpty"));
                        }
                        IsLoading = false;
                    });
                    bw.RunWorkerAsync();
                }
            }
            catch(Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
           
        }

        /// <summary>
        /// 导出
        /// </summary>
        /// <param name="aOperType"></param>
        private void Export(string aOperType)
        {
        }

        /// <summary>
        /// 菜单点击
        /// </summary>
        /// <param name="aOperType">添加 批量 修改 导出 刷新</param>
        private void Menu(string aOperType)
        {

            // 添加 打开添加窗口
            if (aOperType.Equals("ContractManagement"))
            {
                // Opens the contract maintenance dialog modally. Any error is swallowed, and the
                // list is not reloaded afterwards.
                try
                {
                    ContractManagementWindow pContractManagementWindow =
                        new ContractManagementWindow();
                    pContractManagementWindow.ShowDialog();
                }
                catch (Exception ex)
                {

                }
            }

            //  删除  操作，提示是否确定删除
            if (aOperType.Equals("Delete"))
            {
                try
                {
                    // Collects the ID text of each ticked row, or null when there is no list. The
                    // outer catch silently handles an IsSelected value that bool.Parse cannot
                    // read.
                    List<string> pSelectedIdList = DataList?.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).Select(i => i["ID"].ToString())?.ToList();
                    if (pSelectedIdList != null && pSelectedIdList.Count > 0)
                    {
                        if (MessageBox.Show(Language.Get("Lang.Alert.ConfirmDeleteSelected", "Lang.User"), Language.Get("Lang.Title.Alert"), MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK)
                        {
                            //删除的客户合同ID的集合
                            List<Object> Dics = new List<Object>();

                            foreach (var item in pSelectedIdList)
                            {
                                // Each ID becomes an object with one "id" key. For example, IDs
                                // "7" and "12" serialize to [{"id":7},{"id":12}]. A non-numeric ID
                                // makes long.Parse throw, which the inner catch reports.
                                Dictionary<string, long> dic = new Dictionary<string, long>();
                                dic.Add("id", long.Parse(item.ToString()));
                                Dics.Add(dic);
                            }
                            try
                            {
                                string Data = JsonConvert.SerializeObject(Dics);
                                // Sends the ID list to the delete endpoint. Only a Status of
                                // "success" counts as done; any other status shows the server
                                // message.
                                Result<int?> result = DataRequest.Post<int?>("/contract/client/delete", Data, 300000, true);
                                if (result.Status == "success")
                                {
                                    Toast.Show(Language.Get("Lang.DeleteSuccess"));
                                    // Reloads from scratch so the deleted rows leave the grid.
                                    Query("1");
                                }
                                else
                                {
                                    MessageBox.Show(Language.Get("Lang.DeleteFailed") + " " + result.Message);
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
                        // Shown when no row is ticked or there is no list.
                        MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
                    }
                }
                catch (Exception ex)
                {

                }
            }

            // 批量新增操作，打开批量增加操作
            if (aOperType.Equals("BatchAdd"))
            {
                try
                {
                    ClinetContractBatchAddWindow pClinetContractBatchAddWindow =
                       new ClinetContractBatchAddWindow();
                    // The list is reloaded only when the batch dialog closes with a true result.
                    bool? mCloseResult = pClinetContractBatchAddWindow.ShowDialog();
                    if (mCloseResult == true)
                    {
                        Query("1");
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Exception:" + ex.Message);
                }
            }

            // 单选修改
            if (aOperType.Equals("Mod"))
            {
                try
                {
                    // Editing needs exactly one ticked row. Zero or several rows show the
                    // single-selection message.
                    List<string> pSelectedIdList = DataList?.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).Select(i => i["ID"].ToString())?.ToList();
                    if (pSelectedIdList != null && pSelectedIdList.Count == 1)
                    {
                        try
                        {
                            // The list holds exactly one ID here, so the loop runs once and break
                            // stops it after that dialog. A true dialog result reloads the list.
                            foreach (var item in pSelectedIdList)
                            {
                                AddGroupPurchaseWindow mAddGroupPurchaseWindow = new AddGroupPurchaseWindow();
                                (mAddGroupPurchaseWindow.DataContext as AddGroupPurchaseViewModel).Id = Converter.Convert<long?>(item.ToString());
                                (mAddGroupPurchaseWindow.DataContext as AddGroupPurchaseViewModel).Titile = "修改";
                                bool? DialogResult = mAddGroupPurchaseWindow.ShowDialog();
                                if (DialogResult == true)
                                {
                                    Query("1");
                                }
                                break;
                            }
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show("Exception:" + ex.Message);
                        }
                    }
                    else
                    {
                        MessageUtils.OnlyOneCanBeSelected();
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Exception:" + ex.Message);
                }

            }
            // 单选详情
            if (aOperType.Equals("Details"))
            {
                try
                {
                    // Same single-selection rule as "Mod", but it opens the detail window.
                    List<string> pSelectedIdList = DataList?.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).Select(i => i["ID"].ToString())?.ToList();
                    if (pSelectedIdList != null && pSelectedIdList.Count == 1)
                    {
                        try
                        {
                            foreach (var item in pSelectedIdList)
                            {
                                ClinetContractUpdateWindow mClinetContractUpdateWindow =
                                    new  ClinetContractUpdateWindow();
                                (mClinetContractUpdateWindow.DataContext as ClinetContractUpdateViewModel).Id = Converter.Convert<long?>(item.ToString());
                                // The dialog result is not acted on, so closing the detail window
                                // does not reload the list.
                                bool? DialogResult = mClinetContractUpdateWindow.ShowDialog();
                                break;
                            }
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show("Exception:" + ex.Message);
                        }
                    }
                    else
                    {
                        MessageUtils.OnlyOneCanBeSelected();
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Exception:" + ex.Message);
                }

            }
        }

        /// <summary>
        /// 刷新
        /// </summary>
        private void Refresh()
        {
            // Reloads with the replace-list type.
            Query("1");
        }

        /// <summary>
        /// 行双击
        /// </summary>
        private void RowDoubleClick()
        {
            // Opens details for the single ticked row, not for the row that was double-clicked.
            // Row and SelectedIndex are not read, so exactly one row must be ticked.
            Menu("Details");
        }
    }
}
