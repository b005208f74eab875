/*
 * Drives a paged search screen over package records and the SKU lines inside each package. Query
 * turns the filter properties and the user's permission flags into one Oracle WHERE fragment with
 * '?' placeholders. It runs a count-and-weight query on the calling thread, derives TotalPage,
 * then fetches only the current page on a BackgroundWorker and, when that finishes, loads the
 * details of the first row. The paging commands only move CurrentPage and call Query again, so
 * CurrentPage and PageSize are the state every fetch reads. Delete and Export both work on the
 * rows held in PackageDataTable, which is one page, not the whole result.
 */
using Core.Proxy;
using Export;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Newtonsoft.Json;
using Primary.Models;
using Primary.Utils;
using Primary.Views.WIN;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Windows;

namespace Primary.ViewModels.Operate
{
    /// <summary>
    /// Exposes filter, paging, totals and grid-selection properties that raise PropertyChanged for
    /// binding; each command is wired in the constructor to a method of this class.
    /// </summary>
    internal class BaggingQueryPageViewModel : NotificationObject
    {
        public DelegateCommand ClientCommand { get; private set; }
        public DelegateCommand DeleteCommand { get; private set; }
        public DelegateCommand QueryCommand { get; private set; }
        public DelegateCommand PrintLabelCommand { get; private set; }
        public DelegateCommand PackageItemClickCommand { get; private set; }
        public DelegateCommand ExportCommand { get; private set; }
        public DelegateCommand MouseDoubleClickModifyCommand { get; private set; }
        public DelegateCommand FirstPageCommand { get; private set; }
        public DelegateCommand PreviousPageCommand { get; private set; }
        public DelegateCommand NextPageCommand { get; private set; }
        public DelegateCommand LastPageCommand { get; private set; }
        public DelegateCommand SelectPageSizeCommand { get; private set; }

        private string _selectionFormat;
        private decimal? _totalWeight;
        private decimal? _totalFee;
        /// <summary>
        /// Rows per page. It is both the divisor for TotalPage and the multiplier in the ROWNUM
        /// window of the page query, so it must not be zero, or the division in Query throws and
        /// the error only appears in a message box.
        /// </summary>
        private int _pageSize = 5000;
        /// <summary>
        /// One-based page number; the constructor starts it at 1, and Query clamps it down to
        /// TotalPage after each count.
        /// </summary>
        private int _currentPage;
        /// <summary>
        /// Stays 0 until the first count in Query succeeds, which is why LastPageAction does
        /// nothing and NextPageAction skips its upper clamp before any search.
        /// </summary>
        private int _totalPage;
        private int _totalCount;

        /// <summary>
        /// These two hold VisibilityModel values for binding to the Delete and Export buttons,
        /// rather than booleans.
        /// </summary>
        private string _isHiddenDeleteCommand;
        private string _isHiddenExportCommand;

        public BaggingQueryPageViewModel()
        {
            // Both buttons start collapsed and are made visible only if the matching permission is
            // held; the export button is tied to the query-package permission.
            IsHiddenDeleteCommand = VisibilityModel.COLLAPSED;
            IsHiddenExportCommand = VisibilityModel.COLLAPSED;
            if (UserPermition.HasPermition(Language.TryGet("Lang.RolePermissionsSetting.DeletePackage")))
            {
                IsHiddenDeleteCommand = VisibilityModel.VISIBLE;
            }
            if (UserPermition.HasPermition(Language.TryGet("Lang.RolePermissionsSetting.QueryPackage")))
            {
                IsHiddenExportCommand = VisibilityModel.VISIBLE;
            }
            PackageDataTable = new DataTable();
            ClientCommand = new DelegateCommand(Client);
            QueryCommand = new DelegateCommand(Query);
            PackageItemClickCommand = new DelegateCommand(PackageItemClick);
            DeleteCommand = new DelegateCommand(Delete);
            ExportCommand = new DelegateCommand(Export);
            // Double-click reuses the single-click handler, so both just reload the detail grid
            // for PackageRow.
            MouseDoubleClickModifyCommand = new DelegateCommand(PackageItemClick);
            FirstPageCommand = new DelegateCommand(FirstPageAction);
            PreviousPageCommand = new DelegateCommand(PreviousPageAction);
            NextPageCommand = new DelegateCommand(NextPageAction);
            LastPageCommand = new DelegateCommand(LastPageAction);
            SelectPageSizeCommand = new DelegateCommand(SelectPageSizeAction);
            // Set through the field, so no PropertyChanged is raised for the initial page.
            _currentPage = 1; 
        }

        public string SelectionFormat
        {
            get
            {
                return _selectionFormat;
            }
            set
            {
                _selectionFormat = value;
                RaisePropertyChanged("SelectionFormat");
            }
        }

        /// <summary>
        /// Filled from sum(weight) over the whole filtered result, not just the current page.
        /// </summary>
        public decimal? TotalWeight
        {
            get { return _totalWeight; }
            set
            {
                if (_totalWeight != value)
                {
                    _totalWeight = value;
                    RaisePropertyChanged("TotalWeight");
                }
            }
        }

        public decimal? TotalFee
        {
            get { return _totalFee; }
            set
            {
                if (_totalFee != value)
                {
                    _totalFee = value;
                    RaisePropertyChanged("TotalFee");
                }
            }
        }

        public int PageSize
        {
            get { return _pageSize; }
            set
            {
                if (_pageSize != value)
                {
                    _pageSize = value;
                    RaisePropertyChanged("PageSize");
                }
            }
        }

        public int CurrentPage
        {
            get { return _currentPage; }
            set
            {
                if (_currentPage != value)
                {
                    _currentPage = value;
                    RaisePropertyChanged("CurrentPage");
                }
            }
        }

        public int TotalPage
        {
            get { return _totalPage; }
            set
            {
                if (_totalPage != value)
                {
                    _totalPage = value;
                    RaisePropertyChanged("TotalPage");
                }
            }
        }

        public int TotalCount
        {
            get { return _totalCount; }
            set
            {
                if (_totalCount != value)
                {
                    _totalCount = value;
                    RaisePropertyChanged("TotalCount");
                }
            }
        }


        public string IsHiddenDeleteCommand
        {
            get
            {
                return _isHiddenDeleteCommand;
            }
            set
            {
                _isHiddenDeleteCommand = value;
                RaisePropertyChanged("IsHiddenDeleteCommand");
            }
        }
        public string IsHiddenExportCommand
        {
            get
            {
                return _isHiddenExportCommand;
            }
            set
            {
                _isHiddenExportCommand = value;
                RaisePropertyChanged("IsHiddenExportCommand");
            }
        }

        #region 分页

        /// <summary>
        /// Each paging action changes CurrentPage and then re-runs the full Query, including the
        /// count, so totals and TotalPage are refreshed on every page turn.
        /// </summary>
        private void FirstPageAction()
        {
            CurrentPage = 1;
            Query();
        }

        private void PreviousPageAction()
        {
            // Stepping back from page 1 gives 0, which is pulled back to 1; so pressing previous
            // on page 1 re-queries page 1.
            CurrentPage--;
            if (CurrentPage == 0)
            {
                CurrentPage = 1;
            }
            Query();
        }

        private void NextPageAction()
        {
            // The clamp applies only once TotalPage is known (greater than 0); with TotalPage 3,
            // pressing next on page 3 stays on page 3 but still re-runs the query.
            CurrentPage++;
            if (TotalPage > 0 && CurrentPage > TotalPage)
            {
                CurrentPage = TotalPage;
            }
            Query();
        }

        private void LastPageAction()
        {
            if (TotalPage > 0)
            {
                CurrentPage = TotalPage;
                Query();
            }
        }

        /// <summary>
        /// Changing page size goes back to page 1 before querying, because the old page number may
        /// lie past the new last page; the new PageSize must already be bound when this runs.
        /// </summary>
        private void SelectPageSizeAction()
        {
            this.FirstPageAction();
        }

        #endregion

        #region 查询条件

        private bool _isLoading;

        public bool IsLoading
        {
            get { return _isLoading; }
            set
            {
                _isLoading = value;
                RaisePropertyChanged("IsLoading");
            }
        }

        private long? _packageId;
        public long? PackageId
        {
            get { return _packageId; }
            set
            {
                _packageId = value;
                RaisePropertyChanged("PackageId");
            }
        }

        /// <summary>
        /// Set only by the client picker; Query filters on the ClientName text and does not read
        /// this value.
        /// </summary>
        private int? _clientId;

        /// <summary>
        /// 客户ID
        /// </summary>
        public int? ClientId
        {
            get { return _clientId; }
            set
            {
                _clientId = value;
                RaisePropertyChanged("ClientId");
            }
        }

        private string _clientName;

        /// <summary>
        /// 客户名称
        /// </summary>
        public string ClientName
        {
            get { return _clientName; }
            set
            {
                _clientName = value;
                RaisePropertyChanged("ClientName");
            }
        }

        private string _waybillNumber;

        /// <summary>
        /// 运单号
        /// </summary>
        public string WaybillNumber
        {
            get { return _waybillNumber; }
            set
            {
                _waybillNumber = value;
                RaisePropertyChanged("WaybillNumber");
            }
        }
        private string _boxNum;

        /// <summary>
        /// 箱号
        /// </summary>
        public string BoxNum
        {
            get { return _boxNum; }
            set
            {
                _boxNum = value;
                RaisePropertyChanged("BoxNum");
            }
        }
        private string _bagNumber;

        /// <summary>
        /// 袋号
        /// </summary>
        public string BagNumber
        {
            get { return _bagNumber; }
            set
            {
                _bagNumber = value;
                RaisePropertyChanged("BagNumber");
            }
        }

        private DateTime? _beginDateOfBagging;

        /// <summary>
        /// 打包日期（起）
        /// </summary>
        public DateTime? BeginDateOfBagging
        {
            get { return _beginDateOfBagging; }
            set
            {
                _beginDateOfBagging = value;
                RaisePropertyChanged("BeginDateOfBagging");
            }
        }

        private DateTime? _endDateOfBagging;

        /// <summary>
        /// 打包日期（止）
        /// </summary>
        public DateTime? EndDateOfBagging
        {
            get { return _endDateOfBagging; }
            set
            {
                _endDateOfBagging = value;
                RaisePropertyChanged("EndDateOfBagging");
            }
        }

        #endregion 查询条件

        #region 绑定字段

        private DataTable _packageDataTable;

        public DataTable PackageDataTable
        {
            get { return _packageDataTable; }
            set
            {
                _packageDataTable = value;
                RaisePropertyChanged("PackageDataTable");
            }
        }

        private DataRowView _packageRow;

        public DataRowView PackageRow
        {
            get { return _packageRow; }
            set
            {
                _packageRow = value;
                RaisePropertyChanged("PackageRow");
            }
        }

        private DataTable _packageDetailDataTable;

        public DataTable PackageDetailDataTable
        {
            get { return _packageDetailDataTable; }
            set
            {
                _packageDetailDataTable = value;
                RaisePropertyChanged("PackageDetailDataTable");
            }
        }

        private DataRowView _packageDetailRow;

        public DataRowView PackageDetailRow
        {
            get { return _packageDetailRow; }
            set
            {
                _packageDetailRow = value;
                RaisePropertyChanged("PackageDetailRow");
            }
        }

        #endregion 绑定字段

        #region 客户选择弹窗

        public void Client()
        {
            try
            {
                ClientSelectWindow win = new ClientSelectWindow();
                if (win.ShowDialog() == true)
                {
                    // Only a dialog result of true updates the fields, so cancelling keeps the
                    // previously chosen client.
                    ClientId = Converter.Convert<int?>(win.ClientId);
                    ClientName = win.ClientName;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        #endregion 客户选择弹窗

        #region 查询

        public void Query()
        {
            // Details are cleared first so the lower grid does not keep showing lines from a
            // package that may not be on the new page.
            PackageDetailDataTable = new DataTable();
            try
            {
                // parameters must be filled in the same order as the '?' placeholders appear in
                // sqlWhere. Both SQL statements below append the same fragment and pass this same
                // array positionally.
                var parameters = new List<object>();
                var sqlWhere = "";
                // With Q_Order the search is limited to clients whose manager_name equals
                // Environmental.Name.
                if (UserPermition.HasPermition("Q_Order"))
                {
                    parameters.Add(Environmental.Name);
                    sqlWhere += " and ( c.manager_name = ? )";
                }
                // This is an if/else, so a user holding both Q_FBA and Q_Overseas_warehouse gets
                // only the TYPE = 1 restriction; with neither permission, channel type is not
                // filtered.
                if (UserPermition.HasPermition("Q_FBA"))
                {
                    sqlWhere += " and ( PC.TYPE = 1 )";
                }
                else if (UserPermition.HasPermition("Q_Overseas_warehouse"))
                {
                    sqlWhere += " and ( PC.TYPE != 1 )";
                }
                if (!string.IsNullOrEmpty(ClientName))
                {
                    parameters.Add(ClientName);
                    // Text filters are substring matches. Oracle '||' wraps the bound value in '%'
                    // wildcards, so the value stays a bound parameter instead of being pasted into
                    // the SQL.
                    sqlWhere += " and c.name like '%' || ? ||'%' ";
                }
                if (!string.IsNullOrEmpty(WaybillNumber))
                {
                    parameters.Add(WaybillNumber);
                    sqlWhere += " and o.waybill_num like '%' || ? ||'%' ";
                }
                if (!string.IsNullOrEmpty(BoxNum))
                {
                    parameters.Add(BoxNum);
                    sqlWhere += " and p.boxes like '%' || ? ||'%' ";
                }
                if (!string.IsNullOrEmpty(BagNumber))
                {
                    parameters.Add(BagNumber);
                    sqlWhere += " and p.package_no like '%' || ? ||'%' ";
                }

                // Both date bounds are formatted with the invariant culture in a pattern with two
                // spaces between date and time, matching the to_date mask exactly. trunc drops the
                // time of create_date, but the bound value keeps whatever time the picker holds.
                if (BeginDateOfBagging.HasValue)
                {
                    var date = BeginDateOfBagging.Value.ToString("yyyy-MM-dd  HH:mm:ss", CultureInfo.InvariantCulture);
                    parameters.Add(date);
                    sqlWhere += "  and trunc(p.create_date)>=to_date(?,'yyyy-MM-dd  HH24:MI:SS')  ";
                }
                if (EndDateOfBagging.HasValue)
                {
                    var date = EndDateOfBagging.Value.ToString("yyyy-MM-dd  HH:mm:ss", CultureInfo.InvariantCulture);
                    parameters.Add(date);
                    sqlWhere += "AND trunc(p.create_date) <= to_date(?,'yyyy-MM-dd  HH24:MI:SS') ";
                }

                // Runs synchronously before the page fetch. count(*) and sum(weight) use the same
                // joins and WHERE as the page query, so the totals describe the whole filtered
                // result, not the current page.
                var i = DataRequest.QueryDictionary($@"
                               select count(*) as total_Count ,sum(p.weight) as total_weight  from t_package p
                                                left join t_order o on o.id = p.order_id
                                                left join t_client c on c.id = o.client_id
                                                left join t_product_channel pc on pc.code=o.express_model_code
                                                where 1=1 {sqlWhere}
                         ", parameters.ToArray(), true);

                // A null aggregate is replaced by "0" before conversion; sum(weight) is null when
                // no row matches.
                TotalCount = Converter.Convert<int>(i["TOTAL_COUNT"] == null ? "0" : i["TOTAL_COUNT"]);
                TotalWeight = Converter.Convert<decimal?>(i["TOTAL_WEIGHT"] == null ? "0" : i["TOTAL_WEIGHT"]);
                // Integer division plus one: 12000 rows with PageSize 5000 gives 12000/5000 + 1 =
                // 3 pages, and 0 rows gives 1, so TotalPage is at least 1 after any successful
                // count.
                TotalPage = TotalCount / PageSize + 1;
                //总共页数小于当前选定的页数 
                if (CurrentPage > TotalPage)
                {
                    // For example, a user on page 3 who narrows the filter down to 1 page is moved
                    // back to page 1 before the fetch.
                    CurrentPage = TotalPage;
                }

                // Oracle ROWNUM paging: the inner query sorts newest ID first, the middle level
                // keeps rows up to PageSize*CurrentPage, and the outer level drops the earlier
                // pages. With PageSize 5000 and CurrentPage 2 it returns RN 5001 to 10000.
                // PageSize and CurrentPage are integers written directly into the text, while the
                // filter values stay in parameters.
                var sql = $@"SELECT * FROM(SELECT AA.*,ROWNUM AS RN   FROM (SELECT
                                                P.ID,
                                                P.ORDER_ID,
                                                P.PACKAGE_NO,
                                                P.BOXES,
                                                P.WEIGHT,
                                                P.LENGTH,
                                                P.WIDTH,
                                                P.HEIGHT,
                                                NVL(P.LENGTH,0) || '*' || NVL(P.WIDTH,0) || '*' || NVL(P.HEIGHT,0) AS VOLUME,
                                                P.STATUS,
                                                P.MEMO,
                                                P.CREATE_USER,
                                                 TO_CHAR(P.CREATE_DATE,'YYYY-MM-DD HH24:MI') AS CREATE_DATE,
                                                P.MODIFY_USER,
                                                P.MODIFY_DATE,
                                                O.WAYBILL_NUM,
                                                C.ID AS CLIENT_ID,
                                                C.NAME AS CLIENT_NAME,
                                                (SELECT WMSYS.WM_CONCAT(PD.SKU || '=' || NVL(PD.SEND_QTY, 0)) FROM T_PACKAGE_DETAIL PD WHERE PD.PACKAGE_ID= P.ID) AS SKU_SEND_QTY_LIST
                                                FROM T_PACKAGE P
                                                LEFT JOIN T_ORDER O ON O.ID = P.ORDER_ID
                                                LEFT JOIN T_PRODUCT_CHANNEL PC ON PC.CODE=O.EXPRESS_MODEL_CODE
                                                LEFT JOIN T_CLIENT C ON C.ID = O.CLIENT_ID
                                                WHERE 1=1 {sqlWhere}  ORDER BY P.ID DESC)
                                                AA WHERE ROWNUM<=({PageSize}*{CurrentPage})) WHERE RN >{PageSize}*({CurrentPage}-1)
                                                ";

                if (!string.IsNullOrEmpty(sql))
                {
                    //异步委托
                    var worker = new BackgroundWorker();
                    // DoWork runs off the UI thread. It clears the grid and raises IsLoading
                    // before the page query, and any query error is shown from here and leaves
                    // e.Result null.
                    worker.DoWork += (object sender, DoWorkEventArgs e) =>
                    {
                        try
                        {
                            PackageDataTable = null;
                            IsLoading = true;
                            var dt = DataRequest.Query(sql, parameters.ToArray(), DataColumnUtils.IsSelectedDefaultFalse, true);
                            e.Result = dt;
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(ex.Message);
                        }
                    };
                    // RunWorkerCompleted is raised back on the thread that started the worker,
                    // here the UI thread. A null result after an error leaves the grid empty and
                    // falls into the else branch.
                    worker.RunWorkerCompleted += (object sender, RunWorkerCompletedEventArgs e) =>
                    {
                        PackageDataTable = (DataTable)e.Result;
                        IsLoading = false;
                        // Auto-selects the first row's package for the detail grid; with no rows,
                        // PackageId becomes 0 and the detail query runs for id 0.
                        if (PackageDataTable != null && PackageDataTable.Rows.Count > 0)
                        {
                            PackageId = Converter.Convert<long?>(PackageDataTable.Rows[0]["ID"]);
                            QuerySkuItem(PackageId);
                        }
                        else
                        {
                            PackageId = 0;
                            QuerySkuItem(PackageId);
                        }
                    };
                    //开始工作
                    worker.RunWorkerAsync();
                }
            }
            catch (Exception ex)
            {
                // Only the synchronous part of Query reaches this handler, that is, building the
                // SQL and the count query; page-fetch errors are handled inside DoWork.
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Loads the SKU lines of one package synchronously on the caller's thread. The cargo table
        /// is first grouped by sku, taking the min name and alias, so each detail line joins to at
        /// most one cargo row. The comma join is an inner join, so detail lines whose sku has no
        /// cargo row are left out. The id is written into the SQL text, not bound.
        /// </summary>
        private void QuerySkuItem(long? id)
        {
            var sql = $@"select
                                                pd.id as package_detail_id,
                                                pd.package_id,
                                                pd.sku,
                                                pd.send_qty,
                                                pd.receive_qty,
                                                pd.memo,
                                                pd.create_user,
                                                pd.create_date,
                                                pd.modify_user,
                                                pd.modify_date,
                                                pd.status,
												c.name
                                                from t_package_detail pd,(select c.sku,min(c.name) as name,min(c.ALIAS) as alias from T_CARGO c group by c.sku) c
                                                where pd.sku=c.sku and package_id= {id}
                                                ";
            // The result replaces PackageDetailDataTable wholesale, raising PropertyChanged for
            // the detail grid.
            PackageDetailDataTable = DataRequest.Query(sql, DataColumnUtils.IsSelectedDefaultFalse);
        }

        #endregion 查询

        #region Item点击

        /// <summary>
        /// Returns early when no row is selected or the row's ID converts to null, leaving the
        /// current detail grid as it is.
        /// </summary>
        public void PackageItemClick()
        {
            if (PackageRow == null)
            {
                return;
            }
            PackageId = Converter.Convert<long?>(PackageRow.Row["ID"]);
            if (!PackageId.HasValue)
            {
                return;
            }
            QuerySkuItem(PackageId);
        }

        #endregion Item点击

        #region 删除

        public void Delete()
        {
            try
            {
                // Only rows whose IsSelected value parses as true are taken, and their ID column
                // is collected as text.
                var list = PackageDataTable.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).Select(i => i["ID"].ToString()).ToList();
                if (list.Count > 0)
                {
                    // Nothing is sent unless the user confirms with OK; with no checked rows, the
                    // else branch only shows a prompt.
                    if (MessageBox.Show(Language.Get("Lang.ConfirmDeleteSelected", "Lang.Order"), Language.Get("Lang.Title.Hint"), MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK)
                    {
                        var param = new List<object>() { };
                        foreach (var obj in list)
                        {
                            // IDs are parsed to long, so the body is a JSON array of numbers such
                            // as [12,7] rather than an array of strings.
                            param.Add(long.Parse(obj.ToString()));
                        }
                        var jsonStr = JsonConvert.SerializeObject(param);
                        var response = DataRequest.Post<int?>("/package/deleteById", jsonStr, 300000, true);
                        // The call counts as successful only when Status equals "success" exactly.
                        // On success the list is re-queried at the current page, which refreshes
                        // the totals and TotalPage.
                        if (response.Status == "success")
                        {
                            MessageBox.Show(Language.Get("Lang.DeleteSuccess"));
                            Query();
                        }
                        else
                        {
                            MessageBox.Show(Language.Get("Lang.DeleteFailed") + " " + response.Message);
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

        #endregion 删除

        #region 导出

        public void Export()
        {
            // The guard checks for a loaded schema, not for rows, so an empty page with columns
            // still opens the export window.
            if (PackageDataTable == null || PackageDataTable.Columns.Count == 0)
            {
                MessageBox.Show(Language.Get("Lang.QueryEmpty"));
                return;
            }

            // Each entry pairs a localized header with a column of the page query. VOLUME arrives
            // as length*width*height text with nulls shown as 0, for example "40*0*25".
            // SKU_SEND_QTY_LIST joins each package's detail lines as sku=qty through WM_CONCAT.
            var columns = new List<ExcelGridTextColumn>
            {
                                        new ExcelGridTextColumn(Language.Get("Lang.CreationTime"),"CREATE_DATE"),
                                        new ExcelGridTextColumn(Language.Get("Lang.ClientName"), "CLIENT_NAME"),
                                        new ExcelGridTextColumn(Language.Get("Lang.BagNumber"), "PACKAGE_NO"),
                                        new ExcelGridTextColumn(Language.Get("Lang.WaybillNumber"), "WAYBILL_NUM"),
                                        new ExcelGridTextColumn(Language.Get("Lang.BoxNum"), "BOXES"),
                                        new ExcelGridTextColumn(Language.Get("Lang.Weight"), "WEIGHT"),
                                        new ExcelGridTextColumn(Language.Get("Lang.Length"), "LENGTH"),
                                        new ExcelGridTextColumn(Language.Get("Lang.Width"), "WIDTH"),
                                        new ExcelGridTextColumn(Language.Get("Lang.Height"), "HEIGHT"),
                                        new ExcelGridTextColumn(Language.Get("Lang.LWH2"), "VOLUME"),
                                        new ExcelGridTextColumn(Language.Get("Lang.Memo"), "MEMO"),
                                        new ExcelGridTextColumn(Language.Get("Lang.SkuAndNum"), "SKU_SEND_QTY_LIST"),
            };

            // The window receives the table itself, which holds only the current page, plus the
            // column map and a localized name. It is shown modeless, so this screen stays usable.
            var exportWindow = new Controls.ExportWindow();
            (exportWindow.DataContext as Controls.ViewModels.ExportViewModel).DataSouce = PackageDataTable;
            (exportWindow.DataContext as Controls.ViewModels.ExportViewModel).Columns = columns;
            (exportWindow.DataContext as Controls.ViewModels.ExportViewModel).Name = Language.Get("Lang.Bagging");
            exportWindow.Show();
        }

        #endregion 导出
    }
}
