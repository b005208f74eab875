/*
 * Backs a WPF screen for listing group-buying activities: it turns the filter properties into an
 * Oracle-style SQL query, runs it through DataRequest.Query on a BackgroundWorker, and binds the
 * resulting DataTable to DataList. The row commands (keep, remove, save) all work on the boolean
 * IsSelected column of DataList. SaveSelected copies the checked rows into SaveData, which also
 * switches the string-valued Visible flag on, and Return puts SaveData back into DataList and
 * collapses it again. Menu dispatches context-menu actions: Delete posts the chosen ids to a
 * service and reloads, Add and Mod open an editor dialog and reload when it returns true, and
 * Details opens a detail window. Query and RefreshRow both build on BaseSql and write the final
 * text to QuerySql, and Query also fills the shared parameters field that its background work then
 * reads.
 */
using Core.Proxy;
using Export;
using Primary.Utils;
using System;
using System.Collections.Generic;
using System.Data;
using System.Text.RegularExpressions;
using System.Windows;
using System.Linq;
using Primary.Data;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using System.ComponentModel;
using Newtonsoft.Json;

namespace Primary.ViewModels.MarketingActivityManagement
{
    /// <summary>
    /// 拼团活动管理界
    /// </summary>
    public class GroupBuyingActivityManagementViewModel : NotificationObject
    {
        #region 全局变量定义区

        #region 保存所修改的数据

        /// <summary>
        /// 保存修改后所录入数据
        /// </summary>
        public DelegateCommand SaveSelectedCommand { get; private set; }

        /// <summary>
        /// 返回
        /// </summary>
        public DelegateCommand ReturnCommand { get; private set; }

        /// <summary>
        /// 保持已经选中
        /// </summary>
        public DelegateCommand KeepSelectedItemCommand { get; private set; }

        /// <summary>
        /// 删除已经选中的
        /// </summary>
        public DelegateCommand RemoveSelectedItemCommand { get; private set; }

        #endregion

        #region Command 定义区

        /// <summary>
        ///  命令执行导出动作
        /// </summary>
        public DelegateCommand ExportCommand { get; set; }

        /// <summary>
        ///  命令执行查询动作
        /// </summary>
        public DelegateCommand<string> QueryCommand { get; set; }

        /// <summary>
        /// 命令双击行详情
        /// </summary>
        public DelegateCommand RowDoubleClickCommand { get; set; }

        /// <summary>
        /// 右键菜单操作
        /// </summary>
        public DelegateCommand<string> MenuCommand { get; set; }

        #endregion

        #region 查询条件

        private int _pageCount;
        public int PageCount
        {
            get => _pageCount;
            set
            {
                _pageCount = value;
                RaisePropertyChanged(nameof(PageCount));
            }
        }

        /// <summary>
        /// 拼团结束时间
        /// </summary>
        private DateTime? _endTime;
        /// <summary>
        /// Together with StartTime this picks the CREATE_DATE filter in Query: with both set the
        /// result is an inclusive range of days, and with only one set it matches that single day.
        /// It does not filter on the activity's own begin or end time.
        /// </summary>
        public DateTime? EndTime
        {
            get => _endTime;
            set
            {
                _endTime = value;
                RaisePropertyChanged(nameof(EndTime));
            }
        }

        /// <summary>
        /// 拼团开始时间
        /// </summary>
        private DateTime? _startTime;
        public DateTime? StartTime
        {
            get => _startTime;
            set
            {
                _startTime = value;
                RaisePropertyChanged(nameof(StartTime));
            }
        }

        private DataTable _goodsData;

        /// <summary>
        /// Matched as a substring against manager_name, which the query takes as the max
        /// participant manager name per activity.
        /// </summary>
        private string _groupBuyingManageName;
        /// <summary>
        /// 拼团创建人
        /// </summary>
        public string GroupBuyingManageName
        {
            get { return _groupBuyingManageName; }
            set { _groupBuyingManageName = value; RaisePropertyChanged(nameof(GroupBuyingManageName)); }
        }

        /// <summary>
        /// 拼团状态
        /// </summary>
        private int? _groupBuyingStatus;
        /// <summary>
        /// Compared numerically with t.status in Query. Menu also reads STATUS: rows with value 1
        /// may be deleted, and any checked row with value 2 blocks the whole deletion.
        /// </summary>
        public int? GroupBuyingStatus
        {
            get => _groupBuyingStatus;
            set
            {
                _groupBuyingStatus = value;
                RaisePropertyChanged(nameof(GroupBuyingStatus));
            }
        }

        /// <summary>
        /// 拼团状态
        /// </summary>
        private string _makeGroupStatus;
        /// <summary>
        /// Compared with the groupstatus text that BaseSql computes. Null or the literal "无" means
        /// no filter on it.
        /// </summary>
        public string MakeGroupStatus
        {
            get => _makeGroupStatus;
            set
            {
                _makeGroupStatus = value;
                RaisePropertyChanged(nameof(MakeGroupStatus));
            }
        }

        #endregion

        #region 数据相关部分

        /// <summary>
        /// 基础查询
        /// </summary>
        private string BaseSql;
        /// <summary>
        /// Placed into the {1} slot of BaseSql, after the WHERE clauses, so the newest activities
        /// come first.
        /// </summary>
        private string BaseSqlOrder;
        private string _visible = "Collapsed";

        /// <summary>
        /// Holds the strings "Visible" or "Collapsed". SaveData turns it to "Visible" and Return
        /// sets it back to "Collapsed".
        /// </summary>
        public string Visible
        {
            get { return _visible; }
            set { _visible = value; this.RaisePropertyChanged("Visible"); }
        }

        /// <summary>
        /// 保存的值
        /// </summary>
        private DataTable _saveData;

        /// <summary>
        /// Assigning a table with at least one row also shows the saved-data panel through
        /// _visible. An empty or null table leaves Visible as it was, so an earlier "Visible"
        /// stays.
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
                    RaisePropertyChanged(() => Visible);
                }
                RaisePropertyChanged(() => SaveData);
            }
        }

        /// <summary>
        /// 数据表格
        /// </summary>
        private DataTable _dataList;

        /// <summary>
        /// Either replaced or appended to by Query, and trimmed in place by the row commands. Every
        /// command that filters rows expects an IsSelected column whose text parses as a bool.
        /// </summary>
        public DataTable DataList
        {
            get { return _dataList; }
            set
            {
                _dataList = value;

                RaisePropertyChanged(() => DataList);
            }
        }

        /// <summary>
        /// 选中行
        /// </summary>
        private DataRowView _row;

        public DataRowView Row
        {
            get { return _row; }
            set
            {
                _row = value;
                RaisePropertyChanged(() => Row);
            }
        }

        /// <summary>
        /// 下拉框选中的Index
        /// </summary>
        private int? _selectedIndex;
        public int? SelectedIndex
        {
            get
            {
                return _selectedIndex;
            }
            set
            {
                _selectedIndex = value;
                RaisePropertyChanged(nameof(SelectedIndex));
            }
        }

        /// <summary>
        /// 是否正在加载
        /// </summary>
        private bool? _isLoading = false;

        /// <summary>
        /// Set to true from the worker thread inside Query and back to false in the completed
        /// handler, whether or not rows came back.
        /// </summary>
        public bool? IsLoading
        {
            get { return _isLoading; }
            set
            {
                _isLoading = value;
                RaisePropertyChanged(() => IsLoading);
            }
        }

        /// <summary>
        /// 拼团名称
        /// </summary>
        private string _groupBuyingName;

        /// <summary>
        /// Matched with a LIKE '%'||?||'%' pattern on GROUP_NAME, so any substring of the name
        /// matches.
        /// </summary>
        public string GroupBuyingName
        {
            get { return _groupBuyingName; }
            set { _groupBuyingName = value; RaisePropertyChanged(() => GroupBuyingName); }
        }

        /// <summary>
        /// 拼团编号
        /// </summary>
        private string _groupBuyingNum;

        /// <summary>
        /// Free text with one activity id per line, split in Query into parameterised IN lists on
        /// t.id.
        /// </summary>
        public string GroupBuyingNum
        {
            get { return _groupBuyingNum; }
            set { _groupBuyingNum = value; RaisePropertyChanged(() => GroupBuyingNum); }
        }

        //查询参数
        private List<object> parameters;

        #endregion

        #endregion

        #region 构造函数
        /// <summary>
        /// Wires every command to its handler and prepares the SQL templates. No query runs until
        /// QueryCommand or a Menu action calls Query.
        /// </summary>
        public GroupBuyingActivityManagementViewModel()
        {
            #region 事件初始化

            //移除选中项
            this.RemoveSelectedItemCommand = new DelegateCommand(RemoveSelectedItem);
            this.KeepSelectedItemCommand = new DelegateCommand(KeepSelectedItem);
            this.SaveSelectedCommand = new DelegateCommand(SaveSelected);
            this.ReturnCommand = new DelegateCommand(Return);
            //导出
            this.ExportCommand = new DelegateCommand(Export);
            //搜索
            this.QueryCommand = new DelegateCommand<string>(Query);
            //行双击详情
            this.RowDoubleClickCommand = new DelegateCommand(RowDoubleClick);
            this.MenuCommand = new DelegateCommand<string>(Menu);
            #endregion

            EnumProvider enumProvider = new EnumProvider()
            {
                Optional = true
            };

            // The inner query gives each activity its category names joined with wm_concat, its
            // count of distinct participations (null turned into 0 by decode), and useWeight, the
            // sum of weight times quantity over all its participation items. The outer CASE labels
            // it successful when weight_limit equals useWeight, failed when the current time is
            // past end_time, and in progress otherwise. {0} takes the extra WHERE clauses, each
            // starting with "and", after "where 1=1", and {1} takes the ORDER BY.
            BaseSql = @"
          SELECT t.* from (SELECT g.*,(case when g.weight_limit=g.useweight then '拼团成功'
           when to_char(sysdate,'yyyy-mm-dd hh24:mi:ss')>to_char(g.end_time,'yyyy-mm-dd hh24:mi:ss') then '拼团失败'
                else '拼团中' end) groupstatus FROM (SELECT t.*,
       (SELECT wm_concat(i.category_name)
          FROM t_group_activity_item i
         where t.id = i.group_activity_id) category_name,
        decode(pi.NumberOfGroupBuyers,null,0,pi.NumberOfGroupBuyers) NumberOfGroupBuyers,
       (SELECT sum(pi.weight * pi.quantity)
                                              FROM t_group_participate p 
                                              left join t_group_participate_item pi
                                                on p.id = pi.group_participate_id
                                              where p.group_activity_id = t.id
                                             ) useWeight,
       pi.manager_name
  FROM t_group_activity t
  left join (SELECT t.id,
                    count(distinct p.id) NumberOfGroupBuyers,
                    max(p.manager_name) manager_name
                FROM t_group_participate p 
               left join t_group_activity t
                 on t.id = p.group_activity_id
               left join t_group_participate_item pi
                 on p.id = pi.group_participate_id
              group by t.id) pi
    on t.id = pi.id
    ) g)t where 1=1 {0} {1}";

            BaseSqlOrder = "order by t.create_date DESC";
        }
        #endregion

        #region 私有方法

        /// <summary>
        /// 保持选中
        /// </summary>
        private void KeepSelectedItem()
        {
            try
            {
                // Each row command needs a loaded table. A null DataList only shows a prompt.
                if (this.DataList == null)
                {
                    MessageBox.Show(Core.Proxy.Language.Get("Lang.PleaseCheckTheSata"));
                    return;
                }
                // Picks the checked rows. A row whose IsSelected text is not "True" or "False"
                // throws here, and the catch below shows the message.
                List<DataRow> list = this.DataList.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).ToList();
                DataTable dataTable = new DataTable();
                // Clone copies only the schema, so the new table has the same columns in the same
                // order, and ItemArray can be added by position.
                dataTable = this.DataList.Clone();
                foreach (DataRow row in list)
                {
                    dataTable.Rows.Add(row.ItemArray);
                }
                // Assigning a new table, not editing the old one, fires DataList change
                // notification so the grid rebinds to the kept rows only.
                this.DataList = dataTable;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return;
            }
        }

        /// <summary>
        /// 移除选中项
        /// </summary>
        private void RemoveSelectedItem()
        {
            try
            {
                if (this.DataList == null)
                {
                    MessageBox.Show(Core.Proxy.Language.Get("Lang.PleaseCheckTheSata"));
                    return;
                }
                // ToList takes a snapshot first, so removing rows below does not change the
                // sequence while it is being walked.
                List<DataRow> list = this.DataList.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).ToList();
                foreach (DataRow item in list)
                {
                    this.DataList.Rows.Remove(item);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return;
            }
        }

        /// <summary>
        /// 保存选中项
        /// </summary>
        public void SaveSelected()
        {
            try
            {
                if (this.DataList == null)
                {
                    MessageBox.Show(Core.Proxy.Language.Get("Lang.PleaseCheckTheSata"));
                    return;
                }
                // Same selection and copy as KeepSelectedItem, but the copy goes to SaveData and
                // DataList is left untouched.
                List<DataRow> list = this.DataList.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).ToList();
                DataTable dataTable = new DataTable();
                dataTable = this.DataList.Clone();
                foreach (DataRow row in list)
                {
                    dataTable.Rows.Add(row.ItemArray);
                }
                // With an empty selection an empty table is stored, and the SaveData setter then
                // leaves Visible unchanged.
                this.SaveData = dataTable;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return;
            }
        }

        /// <summary>
        /// 数据返回
        /// </summary>
        public void Return()
        {
            try
            {
                // Makes the saved snapshot the grid's data. If nothing was saved, DataList becomes
                // null, and the later row commands then only show their prompt.
                this.DataList = SaveData;
                Visible = "Collapsed";
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return;
            }
        }

        /// <summary>
        /// 导出函数
        /// </summary>
        private void Export()
        {
            // A table with no columns counts the same as no data.
            if (DataList == null || DataList.Columns.Count == 0)
            {
                MessageBox.Show(Core.Proxy.Language.Get("Lang.Tips.DataRequired"));
                return;
            }
            ///设置导出的字段
            List<ExcelGridTextColumn> Columns = new List<ExcelGridTextColumn>();
            // Each export column pairs a localised header with a DataList column name. The names
            // are upper case because the unquoted column names from the query come back that way.
            Columns.Add(new ExcelGridTextColumn(Core.Proxy.Language.Get("Lang.GroupBuyingName"), "GROUP_NAME"));
            Columns.Add(new ExcelGridTextColumn(Core.Proxy.Language.Get("Lang.GroupBuyingNum"), "ID"));
            // STATUS values pass through ResourceUtils.Enum with the "InboundStatus" key to turn
            // them into display text.
            Columns.Add(new ExcelGridTextColumn(Core.Proxy.Language.Get("Lang.GroupBuyingStatus"), "STATUS", new ExcelGridConverter((v) =>
            {
                return ResourceUtils.Enum("InboundStatus", v);
            })));
            Columns.Add(new ExcelGridTextColumn(Core.Proxy.Language.Get("Lang.GroupBuyingCategory"), "CATEGORY_NAME"));
            Columns.Add(new ExcelGridTextColumn(Core.Proxy.Language.Get("Lang.GroupBuyingPrice"), "GROUP_PRICE"));
            Columns.Add(new ExcelGridTextColumn(Core.Proxy.Language.Get("Lang.NumberOfGroupBuying"), "NUMBEROFGROUPBUYERS"));
            Columns.Add(new ExcelGridTextColumn(Core.Proxy.Language.Get("Lang.GroupBuyingWeight"), "GROUPBUYINGWEIGHT"));
            Columns.Add(new ExcelGridTextColumn(Core.Proxy.Language.Get("Lang.ReferenceWeight"), "WEIGHT_LIMIT"));
            Columns.Add(new ExcelGridTextColumn(Core.Proxy.Language.Get("Lang.StartTime"), "BEGIN_TIME"));
            Columns.Add(new ExcelGridTextColumn(Core.Proxy.Language.Get("Lang.EndTime"), "END_TIME"));
            Columns.Add(new ExcelGridTextColumn(Core.Proxy.Language.Get("Lang.GroupBuyingManageName"), "MANAGER_NAME"));
            Columns.Add(new ExcelGridTextColumn(Core.Proxy.Language.Get("Lang.MakeGroupStatus"), "GROUPSTATUS"));
            // The export window reads DataList directly, so it exports whatever rows are currently
            // shown, including rows that have been kept, removed or appended.
            Controls.ExportWindow exportWindow = new Controls.ExportWindow();
            (exportWindow.DataContext as Controls.ViewModels.ExportViewModel).DataSouce = DataList;
            (exportWindow.DataContext as Controls.ViewModels.ExportViewModel).Columns = Columns;
            (exportWindow.DataContext as Controls.ViewModels.ExportViewModel).Name = Core.Proxy.Language.Get("Lang.GroupBuyingManagement");
            exportWindow.Show();
        }

        /// <summary>
        /// 搜索
        /// </summary>
        private void Query(string type)
        {
            try
            {
                // Every clause adds its "?" placeholders in the same order as its values go into
                // parameters. The positional binding in DataRequest.Query depends on that order
                // matching.
                string where = "";
                parameters = new List<object>();
                if (!string.IsNullOrEmpty(GroupBuyingName))
                {
                    where += " and t.GROUP_NAME like '%'||?||'%'";
                    parameters.Add(GroupBuyingName);
                }
                if (!string.IsNullOrEmpty(GroupBuyingManageName))
                {
                    where += " and t.manager_name like '%'||?||'%' ";
                    parameters.Add(GroupBuyingManageName);
                }
                if (GroupBuyingStatus != null)
                {
                    where += " and t.status = ? ";
                    parameters.Add(GroupBuyingStatus);
                }
                // "无" is treated the same as no selection for the computed group status.
                if (MakeGroupStatus != null&&MakeGroupStatus!="无")
                {
                    where += " and t.groupstatus=?";
                    parameters.Add(MakeGroupStatus);
                }
                // Dates become yyyy-MM-dd strings and are compared with to_char of CREATE_DATE.
                // Because the format is fixed-width, text order is the same as date order, and the
                // range includes both end days.
                if (StartTime != null && EndTime != null)
                {
                    parameters.Add(StartTime != null ? StartTime.Value.ToString("yyyy-MM-dd") : null);
                    where += " and to_char(t.CREATE_DATE,'yyyy-MM-dd') >= ?";
                    parameters.Add(EndTime != null ? EndTime.Value.ToString("yyyy-MM-dd") : null);
                    where += " and to_char(t.CREATE_DATE,'yyyy-MM-dd') <= ?";
                }
                else if ((EndTime ?? StartTime) != null)
                {
                    // Only one date is set here. EndTime wins over StartTime through ??, and rows
                    // created on that day match.
                    string Date = (EndTime ?? StartTime) != null ? (EndTime ?? StartTime).Value.ToString("yyyy-MM-dd") : null;
                    parameters.Add(Date);
                    where += " and to_char(t.CREATE_DATE,'yyyy-MM-dd') = ? ";
                }

                //拼团编号
                List<string> boxNumLists = new List<string>();
                if (!string.IsNullOrWhiteSpace(this.GroupBuyingNum))
                {
                    // Lines split on CR LF or a lone CR. Blank or whitespace-only lines are
                    // dropped, and each id is trimmed.
                    foreach (string item in Regex.Split(this.GroupBuyingNum, "\r\n|\r", RegexOptions.IgnoreCase))
                    {
                        if (!item.ToString().Trim().Equals(""))
                        {
                            string str = item.ToString().Trim();
                            boxNumLists.Add(str);
                        }
                    }
                    List<string> inParts = new List<string>();
                    // Ids go into IN lists of at most 1000 placeholders, joined with OR. For
                    // example, 2500 ids give three lists of 1000, 1000 and 500, joined as "t.id in
                    // (...) or t.id in (...) or t.id in (...)", and all 2500 ids are appended to
                    // parameters in the same order.
                    for (int k = 0; k < boxNumLists.Count; k += 1000)
                    {
                        List<string> chunk = boxNumLists.Skip(k).Take(1000).ToList();
                        inParts.Add(" t.id in (" + string.Join(",", chunk.Select(x => "?")) + ")");
                        parameters.AddRange(chunk);
                    }
                    where += string.Format("and ({0})", string.Join(" or ", inParts));
                }

                // The inner Format fills {0} with the WHERE text and {1} with the ORDER BY. The
                // result is kept in QuerySql, which the worker reads.
                QuerySql = String.Format(String.Format(BaseSql, where, BaseSqlOrder));
                if (!string.IsNullOrEmpty(QuerySql))
                {
                    // The database call runs off the UI thread. RunWorkerCompleted is raised back
                    // on the caller's context, which is why DataList can be assigned there
                    // directly.
                    BackgroundWorker bw = new BackgroundWorker();
                    bw.DoWork += (sender, e) =>
                    {
                        try
                        {
                            // Type "1" replaces the grid with fresh results and type "2" appends
                            // them. The clear happens on the UI thread, before the results
                            // arrive.
                            if (type == "1")
                            {
                                Application.Current.Dispatcher.Invoke(new Action(() => DataList?.Clear()));
                            }
                            //　是否正在加载
                            IsLoading = true;
                            // Rows come back with an IsSelected column that starts false, which
                            // the row commands and Menu rely on.
                            DataTable dt = DataRequest.Query(QuerySql, parameters.ToArray(), DataColumnUtils.IsSelectedDefaultFalse);
                            e.Result = dt;
                        }
                        catch (Exception ex)
                        {
                            // If the query throws, the message is shown and e.Result stays null,
                            // so the completed handler skips the merge.
                            MessageBox.Show(ex.Message);
                        }
                    };
                    bw.RunWorkerCompleted += (sender, e) =>
                    {
                        // dt is null when the work failed, and then DataList and TotalCount keep
                        // their earlier values.
                        DataTable dt = (DataTable)e.Result;
                        if (dt != null)
                        {
                            // A null DataList is always replaced, even in append mode, because
                            // there is no table to add rows to.
                            if (type == "1" || DataList == null)
                            {
                                DataList = dt;
                            }
                            else if (type == "2")
                            {
                                foreach (DataRow row in dt.Rows)
                                {
                                    // Appending copies values by position, so the incoming table
                                    // must have the same column order as DataList.
                                    DataList.Rows.Add(row.ItemArray);
                                }
                            }
                            // In append mode this is the number of rows in the batch just fetched,
                            // not the size of the whole list.
                            TotalCount = dt.Rows.Count;
                        }
                        // The empty toast also appears after a failed query when the grid was
                        // already cleared or empty.
                        if (DataList == null || DataList.Rows.Count == 0)
                        {
                            Toast.Show(Core.Proxy.Language.Get("Lang.QueryEmpty"));
                        }
                        IsLoading = false;
                    };
                    bw.RunWorkerAsync();
                }                        
            }
            catch (Exception ex)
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
        /// 右键菜单操作
        /// </summary>
        /// <param name="aOperType"></param>
        private void Menu(string aOperType)
        {
            // aOperType is compared with the exact strings Delete, Add, Mod and Details. Several
            // branches are checked one after another, not as an else chain.
            if (aOperType.Equals("Delete"))
            {
                try
                {
                    // Splits the checked rows by STATUS: 1 goes to the delete list and 2 goes to
                    // the blocking list. Checked rows with any other status are ignored.
                    List<string> cIdList = DataList?.AsEnumerable()
                        .Where(i => bool.Parse(i["IsSelected"].ToString()) && (int.Parse(i["STATUS"].ToString()) == 1))
                        .Select(i => i["ID"].ToString()).ToList();
                    List<string> onIdList = DataList?.AsEnumerable()
                        .Where(i => bool.Parse(i["IsSelected"].ToString()) && (int.Parse(i["STATUS"].ToString()) == 2))
                        .Select(i => i["ID"].ToString()).ToList();
                    // A single checked row with status 2 stops the whole deletion, even if other
                    // checked rows could be deleted.
                    if (onIdList.Count > 0)
                    {
                        MessageBox.Show(Core.Proxy.Language.Get("Lang.EnableNotDelete"));
                        return;
                    }
                    // Only rows with status 1 reach the confirmation. If none are checked, a
                    // prompt to check data is shown.
                    if (cIdList.Count > 0)
                    {
                        if (MessageBox.Show(Core.Proxy.Language.Get("Lang.Alert.ConfirmDeleteSelected", "Lang.User"), Core.Proxy.Language.Get("Lang.Title.Alert"), MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK)
                        {
                            // Builds a JSON array of objects shaped like {"id": n}, one per row.
                            // Int64.Parse throws on an ID that is not numeric, and the inner catch
                            // shows that message.
                            List<object> refundList = new List<object>();
                            foreach (var item in cIdList)
                            {
                                Dictionary<string, Int64> row = new Dictionary<string, long>();
                                row.Add("id", Int64.Parse(item));
                                refundList.Add(row);
                            }
                            try
                            {
                                string param = JsonConvert.SerializeObject(refundList);
                                // result.Status must equal "success" exactly. Otherwise the
                                // service's Message is appended to the failure text.
                                var result = DataRequest.Post<int?>("/group/activity/delete", param, 300000);
                                if (result.Status == "success")
                                {
                                    Toast.Show(Core.Proxy.Language.Get("Lang.DeleteSuccess"));
                                    // Reloads in replace mode so the deleted activities leave the
                                    // grid.
                                    Query("1");
                                }
                                else
                                {
                                    MessageBox.Show(Core.Proxy.Language.Get("Lang.DeleteFailed") + " " + result.Message);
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
                        MessageBox.Show(Core.Proxy.Language.Get("Lang.PleaseCheckTheData"));
                    }
                }

                catch(Exception)
                {
                    // Any exception in this Delete block outside the inner try ends the action
                    // with no message.
                    return;
                }
            }
            if (aOperType.Equals("Add"))
            {
                try
                {
                    // The editor is modal. The list is reloaded only when the dialog result is
                    // true.
                    AddGroupPurchaseWindow window = new AddGroupPurchaseWindow();
                    (window.DataContext as AddGroupPurchaseViewModel).Titile = "新增";
                    if (window.ShowDialog() == true)
                    {
                        Query("1");
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Exception:" + ex.Message);
                    return;
                }
            }
            if (aOperType.Equals("Mod"))
            {
                try
                {
                    // Editing needs exactly one checked row. The foreach runs at most once because
                    // of the break.
                    List<string> IdList = DataList?.AsEnumerable()
                     .Where(i => bool.Parse(i["IsSelected"].ToString()))
                     .Select(i => i["ID"].ToString()).ToList();
                    if (IdList != null && IdList.Count == 1)
                    {
                        foreach (var Id in IdList)
                        {
                            try
                            {
                                AddGroupPurchaseWindow window = new AddGroupPurchaseWindow();
                                (window.DataContext as AddGroupPurchaseViewModel).Id = Core.Proxy.Converter.Convert<long?>(Id.ToString());
                                (window.DataContext as AddGroupPurchaseViewModel).Titile = "修改";
                                if (window.ShowDialog() == true)
                                {
                                    Query("1");
                                }
                                break;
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
                        MessageUtils.OnlyOneCanBeSelected();
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Exception:" + ex.Message);
                    return;
                }
            }
            if (aOperType.Equals("Details"))
            {
                try
                {
                    // Details uses the same single-checked-row rule as Mod. It does not reload
                    // afterwards, because the window only displays data.
                    List<string> IdList = DataList?.AsEnumerable()
                     .Where(i => bool.Parse(i["IsSelected"].ToString()))
                     .Select(i => i["ID"].ToString()).ToList();
                    if (IdList != null && IdList.Count == 1)
                    {
                        foreach (var Id in IdList)
                        {
                            try
                            {
                                GroupPurchaseDetailsWidow window = new GroupPurchaseDetailsWidow();
                                (window.DataContext as GroupPurchaseDetailsViewModel).Id = Core.Proxy.Converter.Convert<long?>(Id.ToString());
                                window.ShowDialog();
                                break;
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
                        MessageUtils.OnlyOneCanBeSelected();
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Exception:" + ex.Message);
                    return;
                }
            }
        }

        /// <summary>
        /// 刷新
        /// </summary>
        private void Refresh()
        {
            // Reload in replace mode using the current filters.
            Query("1");
        }

        /// <summary>
        /// 双击行
        /// </summary>
        private void RowDoubleClick()
        {
            // A double click opens details for the single checked row, not for the row under the
            // pointer, because Details reads IsSelected and not Row.
            Menu("Details");
        }

        /// <summary>
        /// 刷新Row
        /// </summary>
        /// <param name="id"></param>
        private void RefreshRow(int? id)
        {
            // A null id leaves the grid as it is.
            if (id == null)
            {
                return;
            }
            // The id is formatted straight into the SQL text, not bound as a parameter, and the
            // query runs with no parameter list.
            string where = string.Format(" and t.id={0} ", id);
            DataTable Data = this.DataList.Clone();
            QuerySql = string.Format(String.Format(BaseSql, where, BaseSqlOrder));
            // This runs synchronously on the calling thread, and its rows start with IsSelected
            // true.
            Data = DataRequest.Query(QuerySql, DataColumnUtils.IsSelectedDefaultTrue);
            // Takes the first row returned for the id, and its values are copied over every
            // DataList row whose ID matches.
            DataRow dRow = Data?.Rows[0];
            DataList.Select(string.Format("[ID] = {0}", id)).ToList().ForEach(r => {
                // Setting ItemArray copies by position, so the re-queried table must keep the same
                // column order as DataList.
                r.ItemArray = dRow.ItemArray;
            });
        }
        #endregion

        #region 数据绑定属性

        private int _totalCount;
        public int TotalCount
        {
            get => _totalCount;
            set
            {
                _totalCount = value;
                RaisePropertyChanged(nameof(TotalCount));
            }
        }

        private string _querySql;
        /// <summary>
        /// Holds the last SQL text built by Query or RefreshRow. It is bindable, so the view can
        /// show it.
        /// </summary>
        public string QuerySql
        {
            get => _querySql;
            set
            {
                _querySql = value;
                RaisePropertyChanged(nameof(QuerySql));
            }
        }
        /// <summary>
        /// Visibility flags for three context-menu entries. Each starts collapsed and raises change
        /// notification when it is set.
        /// </summary>
        public class MenuPermition : NotificationObject
        {
            private Visibility _modPackVisible = Visibility.Collapsed;
            private Visibility _forwardToVisible = Visibility.Collapsed;
            private Visibility _modVisibility = Visibility.Collapsed;
            public Visibility ModPackVisible
            {
                get => _modPackVisible; set
                {
                    _modPackVisible = value;
                    RaisePropertyChanged(nameof(ModPackVisible));
                }
            }
            public Visibility ForwardToVisible
            {
                get => _forwardToVisible; set
                {
                    _forwardToVisible = value;
                    RaisePropertyChanged(nameof(ForwardToVisible));
                }
            }
            public Visibility ModVisible
            {
                get => _modVisibility; set
                {
                    _modVisibility = value;
                    RaisePropertyChanged(nameof(ModVisible));
                }
            }

            public MenuPermition() { }
        }
        #endregion
    }
}
