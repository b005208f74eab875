/*
 * Backs a WPF list screen of outbound main waybills. The constructor sets visibilities from
 * permissions and a server setting, loads the service type and provider lists used as filters,
 * wires the commands and stores a SQL template with a {0} slot for extra conditions. Query turns
 * the filter properties into condition text plus a matching list of positional parameters, applies
 * a row window from PageArgument and runs the query on a BackgroundWorker, either replacing
 * DataTable or appending to it. The other commands act on Row (the current row) or on rows whose
 * IsSelected column is checked: dialogs for tracking, bagging, editing, executing and details, and
 * server posts for transfer and batch delete. After a successful dialog most commands reload the
 * first page with Query("1"), while Update refreshes only the edited row.
 */
using Controls;
using Controls.ViewModels;
using BRIVABEX.Models.Settings;
using Core.Proxy;
using Export;
using Newtonsoft.Json;
using Primary.Data;
using Primary.Models;
using Primary.Models.Settings;
using Primary.Utils;
using Primary.Views.CS;
using Primary.Views.OM;
using Primary.Views.WIN;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Threading;
using Primary.ViewModels.OM;
using Primary.ViewModels.WIN;

namespace Primary.ViewModels
{
    /// <summary>
    /// Every property setter calls RaisePropertyChanged from the Prism NotificationObject base, so
    /// the view can bind to any filter or state property and see changes made from code.
    /// </summary>
    public class OrderCheckOutListViewModel : NotificationObject
    {
        private bool _isLoading = false;
        /// <summary>
        /// Query sets this to true inside the worker and back to false when the worker completes,
        /// so it tracks the time a query is running.
        /// </summary>
        public bool IsLoading
        {
            get { return _isLoading; }
            set { _isLoading = value; RaisePropertyChanged("IsLoading"); }
        }

        public OrderCheckOutListViewModel()
        {
            // Stored as the string "Visible" or "Collapsed", unlike DeleteVisibility, which holds
            // a Visibility value.
            if (UserPermition.HasPermition("W_Outbound"))
            {
                OutboundVisibility = "Visible";
            }
            else
            {
                OutboundVisibility = "Collapsed";
            }

            // Detail checks the same permission code again to decide whether the details dialog of
            // an executed main waybill shows its delete button.
            if (UserPermition.HasPermition("W_OrderCheckOutDetail"))
            {
                DeleteVisibility = Visibility.Visible;
            }
            else
            {
                DeleteVisibility = Visibility.Collapsed;
            }

            // IsVisi is collapsed only when the configured server.url equals this one fixed value
            // and is visible for any other value.
            if (Language.Get("server.url") == "http://203.0.113.10:8011")
            {
                IsVisi = Visibility.Collapsed;
            }
            else
            {
                IsVisi = Visibility.Visible;
            }

            SelectServiceTypeNameCommand = new DelegateCommand(SelectServiceTypeName);
            // Both properties start with the same list. SelectServiceTypeName always filters from
            // SaveServiceTypeData, so the full list stays available while ServiceTypeData shows
            // the matches.
            var dynamicData = new DynamicDataProvider() { Optional = true };
            ServiceTypeData = dynamicData.ServiceType;
            SaveServiceTypeData = dynamicData.ServiceType;

            QueryCommand = new DelegateCommand<string>(Query);
            AddCommand = new DelegateCommand(Add);
            DeleteCommand = new DelegateCommand(Delete);
            DetailCommand = new DelegateCommand(Detail);
            UpdateCommand = new DelegateCommand(Update);
            CarryOutCommand = new DelegateCommand(CarryOut);
            ExportCommand = new DelegateCommand(Export);
            TrackCommand = new DelegateCommand(Track);
            BagCommand = new DelegateCommand(Bag);
            TransferCommand = new DelegateCommand(Transfer);
            // Lets the view call Search with its search text without binding to a command.
            SearchAction = Search;

            var provider = new DynamicDataProvider() { Optional = true };
            ServiceProviderData = provider.ServiceProvider;

            // Main waybills with status 0 are left out. The (+) joins are outer joins, so a main
            // waybill still appears when it has no tracking, type, provider or items. row_number
            // ranks the tracking rows of each main waybill by newest time, and the condition on
            // rns keeps only rank 1, or null when there is no tracking row. For example, a main
            // waybill with three tracking rows shows only the latest one. Subquery b totals pieces
            // and weight and counts distinct waybills per main waybill, matching an item on either
            // its waybill_num or the order's transfer_num. The {0} slot takes the extra
            // conditions, each starting with "and".
            BaseSql = @"select a.status,
                                       a.id,
                                       a.mwb_num,
                                       a.out_date,
                                       s.name            service_type_name,
                                       p.name            service_provider_name,
                                       a.out_site,
                                       b.totalwaybillnum,
                                       b.totalweight,
                                       b.totalpieces,
                                       a.create_user,
                                       a.create_date,
                                       a.memo,
                                       t.*
                                  from t_main_waybill a,
                                       (select ot.mwb_id,
                                               ot.time,
                                               ot.location,
                                               ot.local_info,
                                               row_number() over(partition by ot.mwb_id order by ot.time desc) rns
                                          from t_main_waybill_tracking ot) t,
                                       t_service_type s,
                                       t_service_provider p,
                                       (select ss.mwb_id,
                                               sum(ss.pieces) totalpieces,
                                               sum(ss.scale_weight) totalweight,
                                               count(ss.waybill_num) totalwaybillnum
                                          from (select distinct m.waybill_num,
                                                                o.pieces,
                                                                o.scale_weight,
                                                                m.mwb_id
                                                  from t_main_waybill_item m, t_order o
                                                 where (m.waybill_num = o.waybill_num or m.waybill_num = o.transfer_num)) ss
                                         group by ss.mwb_id) b
                                 where a.id = b.mwb_id(+)
                                   and a.status != 0
                                   and a.id = t.mwb_id(+)
                                   and (t.rns is null or t.rns=1)
                                   and a.service_type_id = s.id(+)
                                   and a.service_provider_id = p.id(+) {0}
                                 order by a.modify_date desc";
        }

        #region command
        public DelegateCommand SelectServiceTypeNameCommand { get; private set; }
        public DelegateCommand<string> QueryCommand { get; private set; }
        public DelegateCommand AddCommand { get; private set; }
        public DelegateCommand DeleteCommand { get; private set; }
        public DelegateCommand DetailCommand { get; private set; }
        public DelegateCommand UpdateCommand { get; private set; }
        public DelegateCommand CarryOutCommand { get; private set; }
        public DelegateCommand ExportCommand { get; private set; }
        public DelegateCommand TrackCommand { get; private set; }
        public DelegateCommand BagCommand { get; private set; }
        public DelegateCommand TransferCommand { get; private set; }

        public Action<string> SearchAction
        {
            get;
            set;
        }
        #endregion

        /// <summary>
        /// Filled in with string.Format, so any literal brace added to this SQL would need
        /// doubling.
        /// </summary>
        private string BaseSql;

        #region filter
        private List<Models.ServiceProvider> _serviceProviderData;
        /// <summary>
        /// Each item carries an IsSelected flag. Query filters by the Name of the selected items
        /// and not by an id.
        /// </summary>
        public List<Models.ServiceProvider> ServiceProviderData
        {
            get { return _serviceProviderData; }
            set { _serviceProviderData = value; RaisePropertyChanged("ServiceProviderData"); }
        }
        //是否查询启运地 2019-10-23  
        private Visibility _isVisi;
        public Visibility IsVisi
        {
            get { return _isVisi; }
            set
            {
                _isVisi = value;
                RaisePropertyChanged("IsVisi");
            }
        }
        private bool _isDisplayM;
        /// <summary>
        /// Set only in Detail, from the W_OrderCheckOutDetail permission, and it keeps the result
        /// of the last check.
        /// </summary>
        public bool IsDisplayM
        {
            get { return _isDisplayM; }
            set
            {
                _isDisplayM = value;
                RaisePropertyChanged("IsDisplayM");
            }
        }

        private string _outboundVisibility;
        public string OutboundVisibility
        {
            get { return _outboundVisibility; }
            set { _outboundVisibility = value; RaisePropertyChanged("OutboundVisibility"); }
        }
        private Visibility _deleteVisibility;
        public Visibility DeleteVisibility
        {
            get { return _deleteVisibility; }
            set { _deleteVisibility = value; RaisePropertyChanged("DeleteVisibility"); }
        }
        private DataTable _dataTable;
        /// <summary>
        /// Query and Search load this through DataColumnUtils.IsSelectedDefaultFalse. IsSelectAll,
        /// Transfer and Delete read or write its IsSelected column, and the other commands read
        /// uppercase columns such as ID, MWB_NUM and STATUS.
        /// </summary>
        public DataTable DataTable
        {
            get { return _dataTable; }
            set { _dataTable = value; RaisePropertyChanged("DataTable"); }
        }
        private DataRowView _row;
        /// <summary>
        /// The current row. Track, Bag, Update, CarryOut and Detail act only on this row, while
        /// Transfer and Delete use the checked rows.
        /// </summary>
        public DataRowView Row
        {
            get { return _row; }
            set
            {
                _row = value;
                RaisePropertyChanged("Row");
            }
        }
        private bool? _IsSelectAll = false;
        /// <summary>
        /// Nullable so that a three-state checkbox can be bound to it. Null leaves every row's flag
        /// as it is, while true or false is written to the IsSelected column of every loaded row.
        /// </summary>
        public bool? IsSelectAll
        {
            get { return _IsSelectAll; }
            set
            {
                _IsSelectAll = value;
                if (_IsSelectAll.HasValue && DataTable != null)
                {
                    foreach (DataRow d in DataTable.Rows)
                    {
                        d["IsSelected"] = value;
                    }
                }
                RaisePropertyChanged("IsSelectAll");
            }
        }



        private string _totalOrderId;
        /// <summary>
        /// 主运单号
        /// </summary>
        public string TotalOrderId
        {
            get { return _totalOrderId; }
            set
            {
                _totalOrderId = value;
                RaisePropertyChanged("TotalOrderId");
            }
        }

        private int? _status;
        /// <summary>
        /// 状态
        /// </summary>
        public int? Status
        {
            get { return _status; }
            set
            {
                _status = value;
                RaisePropertyChanged("Status");
            }
        }

        private int? _serviceProviderId;
        /// <summary>
        /// 服务商
        /// </summary>
        public int? ServiceProviderId
        {
            get { return _serviceProviderId; }
            set
            {
                _serviceProviderId = value;
                RaisePropertyChanged("ServiceProviderId");
            }
        }

        private bool _isDropDownOpensTwo = false;
        /// <summary>
        /// Set to true by SelectServiceTypeName when the typed text is not blank, so the filtered
        /// list opens as the user types.
        /// </summary>
        public bool IsDropDownOpensTwo
        {
            get { return _isDropDownOpensTwo; }
            set
            {
                _isDropDownOpensTwo = value;
                RaisePropertyChanged("IsDropDownOpensTwo");
            }
        }
        private string _serviceTypeName;
        /// <summary>
        /// 服务类型
        /// </summary>
        public string ServiceTypeName
        {
            get { return _serviceTypeName; }
            set
            {
                _serviceTypeName = value;
                RaisePropertyChanged("ServiceTypeName");
            }
        }
        private List<ServiceType> _serviceTypeData;
        public List<ServiceType> ServiceTypeData
        {
            get { return _serviceTypeData; }
            set { _serviceTypeData = value; RaisePropertyChanged("ServiceTypeData"); }
        }

        private List<ServiceType> _saveServiceTypeData;
        /// <summary>
        /// The unfiltered service type list, used to restore or refilter ServiceTypeData.
        /// </summary>
        public List<ServiceType> SaveServiceTypeData
        {
            get { return _saveServiceTypeData; }
            set { _saveServiceTypeData = value; RaisePropertyChanged("SaveServiceTypeData"); }
        }

        private string _outSite;
        /// <summary>
        /// Added as an exact a.out_site condition unless it is empty or the literal "无".
        /// </summary>
        public string OutSite
        {
            get { return _outSite; }
            set
            {
                _outSite = value;
                RaisePropertyChanged("OutSite");
            }
        }


        private string _waybillNum;
        /// <summary>
        /// 运单单号
        /// </summary>
        public string WaybillNum
        {
            get { return _waybillNum; }
            set
            {
                _waybillNum = value;
                RaisePropertyChanged("WaybillNum");
            }
        }
        private string _packageNum;
        /// <summary>
        /// 包裹号
        /// </summary>
        public string PackageNum
        {
            get { return _packageNum; }
            set
            {
                _packageNum = value;
                RaisePropertyChanged("PackageNum");
            }
        }


        private DateTime? _startTime;
        /// <summary>
        /// Query compares only the date part of this and of EndTime, and both bounds are inclusive.
        /// </summary>
        public DateTime? StartTime
        {
            get { return _startTime; }
            set
            {
                _startTime = value;
                RaisePropertyChanged("StartTime");
            }
        }
        private DateTime? _endTime;
        public DateTime? EndTime
        {
            get { return _endTime; }
            set
            {
                _endTime = value;
                RaisePropertyChanged("EndTime");
            }
        }
        #endregion
        /// <summary>
        /// Reads the stored OrderInputPreSettingModel through SerializeUtils again on every access
        /// and does not cache it.
        /// </summary>
        private OrderInputPreSettingModel SettingValue
        {
            get
            {
                return SerializeUtils.Get<OrderInputPreSettingModel>();
            }
        }
        private int _totalCount = 0;
        /// <summary>
        /// Holds the number of rows loaded in DataTable after each query, not a total count from
        /// the server.
        /// </summary>
        public int TotalCount
        {
            get { return _totalCount; }
            set
            {
                _totalCount = value;
                RaisePropertyChanged("TotalCount");
            }
        }
        private int _pageCount = 5000;
        /// <summary>
        /// Query("1") uses this as the upper row bound of the first page. Query("2") moves the
        /// window by a fixed 5000 rows.
        /// </summary>
        public int PageCount
        {
            get { return _pageCount; }
            set
            {
                _pageCount = value;
                RaisePropertyChanged("PageCount");
            }
        }

        #region 功能
        //导出
        public void Export()
        {
            // A table with no columns is treated the same as having no data.
            if (DataTable == null || DataTable.Columns.Count == 0)
            {
                MessageBox.Show(Language.Get("Lang.Tips.DataRequired"));
                return;
            }
            // Each column pairs a localized header with an uppercase DataTable column name that
            // the SQL returns.
            List<ExcelGridTextColumn> ccs = new List<ExcelGridTextColumn>();

            ccs.Add(new ExcelGridTextColumn(Language.Get("Lang.MainWayBill"), "MWB_NUM"));
            // Status codes are turned into display text through the OrderCollection status
            // resource and not exported as raw numbers.
            ccs.Add(new ExcelGridTextColumn(Language.Get("Lang.State"), "STATUS",
              new ExcelGridConverter(value => ResourceUtils.Status("OrderCollection", value))));
            ccs.Add(new ExcelGridTextColumn(Language.Get("Lang.ServiceProvider"), "SERVICE_PROVIDER_NAME"));
            ccs.Add(new ExcelGridTextColumn(Language.Get("Lang.ServiceType"), "SERVICE_TYPE_NAME"));
            ccs.Add(new ExcelGridTextColumn(Language.Get("Lang.TotalWeight"), "TOTALWEIGHT"));
            ccs.Add(new ExcelGridTextColumn(Language.Get("Lang.TotalVotes"), "TOTALWAYBILLNUM"));
            ccs.Add(new ExcelGridTextColumn(Language.Get("Lang.TotalPieces"), "TOTALPIECES"));
            ccs.Add(new ExcelGridTextColumn(Language.Get("Lang.CheckOutOrg"), "OUT_SITE"));
            ccs.Add(new ExcelGridTextColumn(Language.Get("Lang.Memo"), "MEMO"));
            ccs.Add(new ExcelGridTextColumn(Language.Get("Lang.Created"), "CREATE_USER"));
            ccs.Add(new ExcelGridTextColumn(Language.Get("Lang.CreateTime"), "CREATE_DATE"));


            // Opened with Show and not ShowDialog, so this screen stays usable while the export
            // window is open.
            ExportWindow export = new ExportWindow();
            (export.DataContext as ExportViewModel).DataSouce = DataTable;
            (export.DataContext as ExportViewModel).Columns = ccs;
            (export.DataContext as ExportViewModel).Name = Language.Get("Lang.CheckOutMainWayBill");
            export.Show();
        }

        //追踪
        public void Track()
        {
            // Track also works with no row selected. The dialog then gets a null id and empty
            // strings.
            int? id = null; string mwbNum = ""; string server_Type = "";
            if (Row != null)
            {
                id = Converter.Convert<int?>(Row["ID"]);
                mwbNum = Converter.Convert<string>(Row["MWB_NUM"]);
                server_Type = Converter.Convert<string>(Row["SERVICE_TYPE_NAME"]);
            }

            var win = new TotalOrderTrackWindow();
            (win.DataContext as TotalOrderTrackViewModel).Id = id;
            (win.DataContext as TotalOrderTrackViewModel).MwbNum = mwbNum;
            (win.DataContext as TotalOrderTrackViewModel).Server_Type = server_Type;
            var result = win.ShowDialog();
            // Only a dialog result of true reloads the list. Closing the dialog or cancelling
            // leaves the table as it is.
            if (result == true)
            {
                Query("1");
            }
        }

        // 装袋
        public void Bag()
        {
            // Both checks show the same message. The row check is needed because Row["ID"] is read
            // next.
            if (DataTable == null)
            {
                MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
                return;
            }

            if (Row == null)
            {
                MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
                return;
            }
            int? mubId = Converter.Convert<int?>(Row["ID"]);

            BagWindow bag = new BagWindow();
            (bag.DataContext as Primary.ViewModels.OM.BagViewModel).MubId = mubId;
            // The dialog result is ignored, so bagging never reloads the list.
            bag.ShowDialog();
        }
        //转运
        public void Transfer()
        {
            if (DataTable == null)
            {
                MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
                return;
            }
            // bool.Parse reads the text of each IsSelected value, so a row is checked only when
            // the value prints as True. For example, checked rows A and C out of A, B and C give
            // ["A","C"].
            List<string> list = DataTable.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString()) == true).Select(i => i["MWB_NUM"].ToString()).ToList();
            if (list.Count > 0)
            {
                List<string> result = new List<string>();

                foreach (var item in list)
                {
                    result.Add(item.ToString());
                }

                // Posts the numbers as a JSON string array, for example ["A","C"], with the long
                // timeout used by the batch calls in this class.
                var jsonStr = JsonConvert.SerializeObject(result);
                var mubEntity = DataRequest.Post<object>("/mainwaybill/sendBagData", jsonStr, timeout: 300000);

                // A successful transfer only shows a toast. The table is not reloaded and the rows
                // stay checked.
                if (mubEntity.Status == "success")
                {
                    Primary.Utils.Toast.Show(Language.Get("Lang.TransferSuccess"));
                }
                else
                {
                    MessageBox.Show(Language.Get("Lang.TransferFailed") + " " + mubEntity.Message);
                }
            }
            else
            {
                MessageBox.Show(Language.Get("Lang.Tips.SelectedItemRequired"));
            }
        }


        //服务类型模糊查询
        public void SelectServiceTypeName()
        {
            try
            {
                // Blank text restores the full list without opening the dropdown.
                if (string.IsNullOrWhiteSpace(ServiceTypeName))
                {
                    ServiceTypeData = SaveServiceTypeData;
                }
                else
                {
                    // string.Contains is case-sensitive, so "Ex" matches "Express" but not
                    // "express". A null Name would throw, and the catch below shows that
                    // exception's message.
                    ServiceTypeData = SaveServiceTypeData.Where(p => p.Name.Contains(ServiceTypeName)).ToList();
                    IsDropDownOpensTwo = true;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// type "1" loads the first page and replaces the table, and type "2" loads the next page
        /// and appends to it. Any other value keeps the current row window, and the result is
        /// neither stored nor appended.
        /// </summary>
        public void Query(string type)
        {
            // Each condition adds its value here in the same order as its ? placeholder, because
            // the parameters are positional.
            List<Object> parameters = new List<object>();
            string sql = "";
            try
            {
                if (!string.IsNullOrEmpty(TotalOrderId))
                {
                    parameters.Add(TotalOrderId);
                    sql = sql + " and a.mwb_num = ?";
                }
                if (Status != null)
                {
                    parameters.Add(Status);
                    sql = sql + @" and a.status = ?";
                }

                if (ServiceProviderData != null)
                {
                    // Collects names and not ids, because the condition below compares them with
                    // p.name.
                    var providerIds = ServiceProviderData.Where(i => i.IsSelected).Select(i => i.Name).ToList();
                    if (providerIds.Count > 0)
                    {
                        // Selecting a null name or the localized "none" entry drops the provider
                        // condition entirely. Selecting "A" and "B" gives "and p.name in (?,?)"
                        // with A and B added as parameters.
                        if (!providerIds.Contains(null) && !providerIds.Contains(Language.Get("Lang.None")))
                        {
                            string addProviderIds = "";
                            foreach (var item in providerIds)
                            {
                                parameters.Add(item);
                                addProviderIds += ",?";
                            }
                            if (!addProviderIds.Contains(Language.Get("Lang.None")))
                            {
                                sql = sql + string.Format(@"and p.name in ({0}) ", addProviderIds.Substring(1));
                            }
                        }
                    }
                }

                // The literal "无" works like an empty value and adds no out-site condition.
                if (!string.IsNullOrEmpty(OutSite) && OutSite != "无")
                {
                    parameters.Add(OutSite);
                    sql = sql + " and a.out_site = ?";
                }
                if (!string.IsNullOrEmpty(ServiceTypeName) && ServiceTypeName != "无")
                {
                    parameters.Add(ServiceTypeName);
                    sql = sql + " and s.name = ?";
                }

                if (StartTime != null)
                {
                    // Formats the date part to match the 'yyyy-MM-dd' mask below, independent of
                    // the machine's date and time format.
                    string newStartTime = StartTime.Value.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                    parameters.Add(newStartTime);
                    // trunc removes the time of day from out_date, so with start and end set to
                    // the same day, every main waybill sent out on that day matches.
                    sql = sql + " and trunc(a.out_date)>=to_date(?,'yyyy-MM-dd')";
                }
                if (EndTime != null)
                {
                    string newEndTime = EndTime.Value.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                    parameters.Add(newEndTime);
                    sql = sql + " and trunc(a.out_date)<=to_date(?,'yyyy-MM-dd')";
                }

                if (!string.IsNullOrEmpty(WaybillNum))
                {
                    // When ReturnNo gives a non-empty value, it replaces the typed number, both
                    // for this query and in the bound property.
                    var No = WaybillNumberRule.ReturnNo(WaybillNum);
                    if (!string.IsNullOrEmpty(No))
                    {
                        WaybillNum = No;
                    }
                    parameters.Add(WaybillNum);
                    var childSql = "";
                    // Matches main waybills that contain an item with this waybill number, through
                    // t_main_waybill_item.
                    childSql = string.Format(" and a.id in  (select i.mwb_id from t_main_waybill_item i where i.waybill_num = ?)");
                    sql = sql + childSql;
                }
                if (!string.IsNullOrEmpty(PackageNum))
                {
                    parameters.Add(PackageNum);
                    var childSql = "";
                    // Matches main waybills that contain an item with this package number.
                    childSql = string.Format(@"and a.id in (select i.mwb_id from t_main_waybill_item i where i.package_num = ?)");
                    sql = sql + childSql;
                }
                // The window is kept as RowsStart (upper bound) and RowsEnd (lower bound). With
                // the default PageCount, type "1" gives (5000, 0), and each type "2" call moves it
                // to (10000, 5000), then (15000, 10000).
                if (type == "1")
                {
                    PageArgument.RowsStart = PageCount;
                    PageArgument.RowsEnd = 0;
                }
                if (type == "2")
                {
                    PageArgument.RowsEnd = PageArgument.RowsStart;
                    PageArgument.RowsStart = PageArgument.RowsStart + 5000;
                }
                // The filled template and the row window go to SqlUtils.ConvertSql. An empty
                // result skips the query and leaves IsLoading unchanged.
                var sqls = SqlUtils.ConvertSql(string.Format(BaseSql, sql), PageArgument.RowsStart, PageArgument.RowsEnd);
                if (!string.IsNullOrEmpty(sqls))
                {
                    // DoWork runs on a thread-pool thread. When the worker is started from the UI
                    // thread, RunWorkerCompleted is raised back on that thread, which is where
                    // DataTable is replaced.
                    BackgroundWorker work = new BackgroundWorker();
                    work.DoWork += (sender, e) =>
                    {
                        try
                        {
                            IsLoading = true;
                            // If the query throws, the message is shown and e.Result stays null,
                            // so the completion handler keeps the current table.
                            var data = DataRequest.Query(sqls, parameters.ToArray(), DataColumnUtils.IsSelectedDefaultFalse, strict: true);

                            e.Result = data;
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(ex.Message);
                        }
                    };
                    work.RunWorkerCompleted += (sender, e) =>
                    {
                        // A null result only resets IsLoading, so a failed or empty query keeps
                        // the rows already shown.
                        DataTable data = e.Result as DataTable;
                        if (data != null)
                        {
                            if (type == "1")
                            {
                                // The old table object is emptied before the new one replaces it,
                                // so anything else still holding the old table sees it with no
                                // rows.
                                DataTable?.Clear();
                                DataTable = data;
                            }
                            if (type == "2")
                            {
                                foreach (DataRow dr in data.Rows)
                                {
                                    // Appends by value through ItemArray, which needs the page to
                                    // have the same column order as the loaded table. It does,
                                    // because both come from BaseSql.
                                    DataTable.Rows.Add(dr.ItemArray);
                                }
                            }

                            // After an append this grows by the size of the page, for example 5000
                            // plus 1200 gives 6200.
                            TotalCount = DataTable.Rows.Count;
                        }
                        IsLoading = false;
                        IsLoading = false;
                    };
                    work.RunWorkerAsync();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return;
            }
        }

        /// <summary>
        /// 装箱管理
        /// </summary>
        public void Add()
        {
            try
            {
                var view = new OrderCheckOutAddWindow();

                // The add dialog is modal, and only a true result reloads the first page.
                var x = view.ShowDialog();
                if (x == true)
                {
                    Query("1");
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// 修改
        /// </summary>
        public void Update()
        {

            // After a successful edit, only the edited row is refreshed through UpdateRow and the
            // whole list is not reloaded, so the current page and scroll position stay.
            if (Row != null)
            {
                int? id = Converter.Convert<int?>(Row["ID"]);
                var window = new OrderCheckOutUpdateWindow();
                (window.DataContext as OrderCheckOutUpdateViewModel).Id = id;
                var x = window.ShowDialog();
                if (x == true)
                {
                    UpdateRow(id);
                }

            }
            else
            {
                MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
            }
        }

        /// <summary>
        /// Runs BaseSql again with a condition on the single id and a window of (10, 0), then
        /// copies the first returned row onto every loaded row with that ID. A null id does
        /// nothing.
        /// </summary>
        private void UpdateRow(int? id)
        {
            if (!id.HasValue)
            {
                return;
            }
            // The id is an int, and its value is written directly into the SQL text instead of
            // being passed as a parameter.
            var childSql = string.Format(@"and  a.id={0}", id);
            var sql = SqlUtils.ConvertSql(string.Format(BaseSql, childSql), 10, 0);
            var dtClone = DataTable.Clone();
            // The refreshed row comes back with IsSelected defaulting to false. At least one row is
            // expected, because Rows[0] is read next.
            dtClone = DataRequest.Query(sql, DataColumnUtils.IsSelectedDefaultFalse, strict: true);
            DataRow dRow = dtClone?.Rows[0];

            // Assigning ItemArray overwrites every column, including IsSelected, so a checked row
            // becomes unchecked after it is edited.
            DataTable.Select($"[ID] = {id}").ToList().ForEach(r =>
            {
                r.ItemArray = dRow.ItemArray;
            });
        }

        /// <summary>
        /// 执行
        /// </summary>
        public void CarryOut()
        {
            if (Row != null)
            {
                int? id = Converter.Convert<int?>(Row["ID"]);
                int? status = Converter.Convert<int?>(Row["STATUS"]);
                // A row with status 2 cannot be executed again and gets the completed-main-waybill
                // message instead of the dialog.
                if (status == 2)
                {
                    MessageBox.Show(Language.Get("Lang.Alert.CannotUpdate", "Lang.CompletedOrderMainWayBill"));
                }
                else
                {
                    var window = new CarryOutWindow();
                    (window.DataContext as CarryOutViewModel).Id = id;
                    (window.DataContext as CarryOutViewModel).Memo = Converter.Convert<string>(Row["MEMO"]);
                    var x = window.ShowDialog();
                    if (x == true)
                    {
                        // After a successful execution the list is reloaded, because the status
                        // and other columns of the row change.
                        Query("1");
                    }
                }
            }
            else
            {
                MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
            }
        }


        /// <summary>
        /// 查看详情
        /// </summary>
        public void Detail()
        {
            try
            {
                // Both checks show the same message and stop before Row is read.
                if (DataTable == null)
                {
                    MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
                    return;
                }

                if (Row == null)
                {
                    MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
                    return;
                }
                int? mubId = Converter.Convert<int?>(Row["ID"]);
                string mwbNum = Converter.Convert<string>(Row["MWB_NUM"]);

                TotalOrderDetailsWindow taoDetails = new TotalOrderDetailsWindow();
                (taoDetails.DataContext as TotalOrderDetailsViewModel).MubId = mubId;
                (taoDetails.DataContext as TotalOrderDetailsViewModel).MwbNum = mwbNum;
                int? status = Converter.Convert<int?>(Row["STATUS"]);
                // The delete button in the details dialog depends on the permission only for
                // status 2. For any other status it is always visible.
                if (status == 2)
                {
                    var code = "W_OrderCheckOutDetail";//2019-06-24执行后的明细是否显示删除按钮权限
                    IsDisplayM = UserPermition.HasPermition(code);
                    if (IsDisplayM)
                    {
                        (taoDetails.DataContext as TotalOrderDetailsViewModel).DeleteVisi = "Visible";
                    }
                    else
                    {
                        (taoDetails.DataContext as TotalOrderDetailsViewModel).DeleteVisi = "Collapsed";
                    }
                }
                else
                {
                    (taoDetails.DataContext as TotalOrderDetailsViewModel).DeleteVisi = "Visible";
                }

                // Modal, and its result is ignored, so changes made in the details dialog do not
                // reload this list.
                taoDetails.ShowDialog();


            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// 批量删除箱子
        /// </summary>
        public void Delete()
        {
            // Deletes all checked rows in one server call, after the user confirms.
            try
            {
                if (DataTable == null)
                {
                    MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
                    return;
                }
                var rows = DataTable.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString()) == true).ToList();
                if (rows.Count > 0)
                {
                    string strMsg = string.Empty;
                    List<DataRow> deleteRows = new List<DataRow>();
                    var result = MessageBox.Show(Language.Get("Lang.Alert.ConfirmDeleteSelected", "Lang.OrderCollection"), Language.Get("Lang.Title.Alert"), MessageBoxButton.OKCancel, MessageBoxImage.Question);
                    if (result == MessageBoxResult.OK)
                    {
                        List<dynamic> lsA = new List<dynamic>();
                        foreach (var item in rows)
                        {
                            // Any checked row with status 2 stops the loop and the whole batch.
                            // For example, with three checked rows where the second has status 2,
                            // the message is shown and nothing is posted.
                            if (item["STATUS"].ToString() == "2")
                            {
                                strMsg = Language.Get("Lang.Alert.CannotDelete", "Lang.CompletedOrderMainWayBill");
                                break;
                            }
                            else
                            {
                                // Each entry is serialized as an object with one id field, so the
                                // body looks like [{"id":12},{"id":15}]. long.Parse throws on an
                                // ID that is not a number, and the outer catch shows that
                                // exception's message.
                                Dictionary<string, long> dsA = new Dictionary<string, long>();
                                dsA.Add("id", long.Parse(item["ID"].ToString()));
                                lsA.Add(dsA);
                                deleteRows.Add(item);
                            }
                        }

                        if (!string.IsNullOrEmpty(strMsg))
                        {
                            MessageBox.Show(strMsg);
                            return;
                        }
                        try
                        {
                            var jsonStr = JsonConvert.SerializeObject(lsA);
                            var res = DataRequest.Post<int?>("/mainwaybill/delete", jsonStr, timeout: 300000);
                            if (res.Status == "success")
                            {
                                if (!string.IsNullOrEmpty(strMsg))
                                {
                                    MessageBox.Show(strMsg);
                                }
                                else
                                {
                                    Utils.Toast.Show(Language.Get("Lang.DeleteSuccess"));
                                    // After a successful delete the rows are removed locally
                                    // instead of reloading, so the current page stays.
                                    foreach (var deleteRow in deleteRows)
                                    {
                                        DataTable.Rows.Remove(deleteRow);
                                    }
                                    // DefaultView.ToTable builds a new table object, so the setter
                                    // raises a change notification and the grid rebinds to the
                                    // trimmed rows.
                                    DataTable = DataTable.DefaultView.ToTable();
                                }
                            }
                            else
                            {
                                // On failure the local rows are kept and the server message is
                                // shown.
                                MessageBox.Show(Language.Get("Lang.DeleteFailed") + " " + res.Message);
                            }
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(ex.Message); return;
                        }
                    }



                }
                else
                {
                    MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// 搜索格子中数据
        /// </summary>
        /// <param name="str"></param>
        public void Search(string str)
        {
            // With blank text no condition is added, so all main waybills in the current window
            // are loaded.
            var childSql = "";
            List<object> parameters = new List<object>();

            if (!string.IsNullOrEmpty(str))
            {
                parameters.Add(str.Trim());
                childSql = @"and a.mwb_num = ?";
            }
            try
            {
                // Reuses the current PageArgument window without resetting it, so after two "next
                // page" loads, the search covers rows (15000, 10000) and not the first page.
                var sqls = SqlUtils.ConvertSql(string.Format(BaseSql, childSql), PageArgument.RowsStart, PageArgument.RowsEnd);
                // Unlike Query, this is called without strict.
                DataTable = DataRequest.Query(sqls, parameters.ToArray(), DataColumnUtils.IsSelectedDefaultFalse);
                // Runs on the calling thread and replaces the whole table, so rows appended by
                // earlier pages are dropped.
                TotalCount = DataTable.Rows.Count;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        #endregion
    }
}
