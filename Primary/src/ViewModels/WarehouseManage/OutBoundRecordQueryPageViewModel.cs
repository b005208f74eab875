/*
 * Backs an outbound-order query page: it builds an Oracle query over sendout orders from the
 * filter properties, runs it on a BackgroundWorker and exposes the result as DataList, whose
 * setter keeps the money, weight and order totals in step with the table. Query appends each
 * filter to a condition string and, in the same order, adds its values to the shared parameters
 * list, so every ? placeholder lines up with one value; BuildInCondition writes to that same list.
 * The keep, remove and save helpers, Export and every Menu action work on the rows whose
 * IsSelected column parses as true. SaveSelected stores a snapshot of the checked rows in
 * SaveData, and Return puts that snapshot back into DataList. Menu actions post the checked
 * waybill numbers to server endpoints or open edit windows, and the Mod edit reloads its one row
 * through RefreshRow.
 */
using Controls;
using Controls.ViewModels;
using Export;
using Newtonsoft.Json;
using Primary.Data;
using Primary.Models;
using Primary.Utils;
using Primary.Views;
using Primary.Views.WarehouseManage;
using Primary.Views.WIN;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using Core.Proxy;
using Primary.ViewModels.FinanceManage;
using Primary.Ext;
using System.ComponentModel;
using BRIVABEX.Models.Settings;
using PageArgument = Primary.Utils.PageArgument;
using Column = BRIVABEX.Models.Column;

namespace Primary.ViewModels.WarehouseManage
{
    /// <summary>
    /// Derives from Prism's NotificationObject. Each setter stores its field and raises
    /// PropertyChanged with a literal name string, so renaming a property also means changing that
    /// string.
    /// </summary>
    class OutBoundRecordQueryPageViewModel : NotificationObject
    {       
        /// <summary>
        /// Query template with two format slots. Slot {0} receives the conditions built by Query or
        /// RefreshRow, and slot {1} receives the ORDER BY clause, so every condition text has to
        /// bring its own AND.
        /// </summary>
        private string BaseSql;
        /// <summary>
        /// Fills slot {1} of BaseSql, so the newest order ids come first.
        /// </summary>
        private string BaseSqlOrder;
        /// <summary>
        /// ExportsCommand takes the DataGrid as its parameter so Export can read the grid's
        /// column-layout id. QueryCommand takes the query type and MenuCommand takes the action
        /// name; the other commands take no parameter.
        /// </summary>
        public DelegateCommand<DataGrid> ExportsCommand { get; private set; }
        public DelegateCommand NumCommand { get; private set; }
        public DelegateCommand TimeTextClickCommad { get; private set; }
        public DelegateCommand ForwardingHistoryCommand { get; private set; }
        public DelegateCommand SaveSelectedCommand { get; private set; }
        public DelegateCommand ReturnCommand { get; private set; }
        public DelegateCommand KeepSelectedItemCommand { get; private set; }
        public DelegateCommand RemoveSelectedItemCommand { get; private set; }
        public DelegateCommand LoadedCommand { get; set; }
        public DelegateCommand ClientCommand { get; set; }
        public DelegateCommand UnLoadedCommand { get; set; }
        public DelegateCommand RefreshCommand { get; set; }
        public DelegateCommand<string> QueryCommand { get; set; }
        public DelegateCommand ClearCommand { get; set; }
        public DelegateCommand RowDoubleClickCommand { get; set; }
        public Action<string> SearchAction { get; set; }
        public DelegateCommand<string> MenuCommand { get; set; }

        /// <summary>
        /// Wires every command to its handler, loads the status and channel pick lists with
        /// Optional set, applies menu permissions and then sets the SQL templates. Nothing is
        /// queried until QueryCommand or RefreshCommand runs.
        /// </summary>
        public OutBoundRecordQueryPageViewModel()
        {
            ExportsCommand = new DelegateCommand<DataGrid>(Export);
            RemoveSelectedItemCommand = new DelegateCommand(RemoveSelectedItem);
            KeepSelectedItemCommand = new DelegateCommand(KeepSelectedItem);
            TimeTextClickCommad = new DelegateCommand(TimeTexCilck);
            ForwardingHistoryCommand = new DelegateCommand(ForwardingHistory);
            SaveSelectedCommand = new DelegateCommand(SaveSelected);
            ReturnCommand = new DelegateCommand(Return);
            NumCommand = new DelegateCommand(NumTextClick);
            LoadedCommand = new DelegateCommand(Loaded);
            this.ClientCommand = new DelegateCommand(Client);
            this.UnLoadedCommand = new DelegateCommand(UnLoaded);
            this.RefreshCommand = new DelegateCommand(Refresh);
            this.QueryCommand = new DelegateCommand<string>(Query);
            this.ClearCommand = new DelegateCommand(Clear);
            this.RowDoubleClickCommand = new DelegateCommand(RowDoubleClick);
            this.SearchAction = Search;
            MenuCommand = new DelegateCommand<string>(Menu);

            // DataStatus and ChannelList feed the multi-select filters; Query reads the IsSelected
            // and Value of each entry.
            this.DataStatus = new EnumProvider() { Optional = true }.OutboundStatus;
            this.ChannelList = new DynamicDataProvider() { Optional = true }.ChannelList;
            // MenuInit runs only here, so permissions are read once, when the view model is
            // created.
            MenuInit();

            // The Oracle (+) marks outer-join client, model, bill, forward and detail, so an order
            // still appears when any of them is missing. Subquery f keeps one forward record per
            // client_number, the one with the highest id (rn = 1). Subquery detail sums only items
            // with status 1 for each order: quantity, weight times quantity as all_weight, and a
            // wm_concat list of sku=quantity pairs. Subquery bill turns bill status and payment
            // status codes into text labels for bill items whose type is not 2. The amount column
            // falls back to 0 through nvl.
            BaseSql = @"
                            select t.id,
                                   t.waybill_num,
                                   t.client_id,
                                   t.depot_code,
                                   t.sku,
                                   detail.quantity,
                                   nvl(t.amount, 0) amount,
                                   t.ship_fee,
                                   t.insurance,
                                   t.other_fee,
                                   t.base_fee,
                                   t.pick_fee,
                                   t.pack_fee,
                                   t.check_fee,
                                   t.remote_fee,
                                   t.tariff_fee,
                                   t.non_standard_fee,
                                   t.fuel_fee,
                                   t.refer_no,
                                   t.memo,
                                   t.oper_memo,
                                   t.create_user,
                                   t.create_date,
                                   t.out_date,
                                   t.sign_date,
                                   t.modify_user,
                                   t.modify_date,
                                   t.status,
                                   t.memo1,
                                   t.memo2,
                                   t.memo3,
                                   t.memo4,
                                   t.memo5,
                                   t.receiver_name,
                                   t.receiver_addr,
                                   t.receiver_city,
                                   t.receiver_postcode,
                                   t.receiver_province,
                                   t.receiver_country,
                                   t.receiver_phone,
                                   t.receiver_sms,
                                   t.receiver_idnumber,
                                   t.receiver_taxnumber,
                                   t.insuraned,
                                   t.model_code,
                                   t.source,
                                   --t.order_id,
                                   t.transfer_num,
                                   t.status_payment,
                                   cli.name              cli_name,
                                   t.manager_name,
                                   cli.service_user_name,
                                   cli.settler_name,
                                   cli.id                cli_id,
                                   m.id                  m_id,
                                   m.code,
                                   m.name,
                                   m.depot_code          m_depot_code,
                                   m.service_type_id,
                                   m.tracking_network,
                                   m.price_list_id,
                                   m.published,
                                   m.position,
                                   m.status              m_status,
                                   m.memo                m_memo,
                                   m.create_user         m_create_user,
                                   m.create_date         m_create_date,
                                   m.modify_user         m_modify_user,
                                   m.modify_date         m_modify_date,
                                   f.status              forwardstatus,
                                   f.memo                forwardmemo,
                                   detail.all_weight,
                                   detail.skuinfo,
                                   bill.poststatus,
                                   bill.payment_status,
                                   t.distribute_provider,
                                   t.distribute_number
                              from t_sendout_order t,
                                   t_client cli,
                                   t_express_model m,
                                   (select *
                                      from (select ss.status,
                                                   ss.client_number,
                                                   ss.memo,
                                                   row_number() over(partition by ss.client_number order by ss.id desc) rn
                                              from t_order_forward ss
                                             where 1 = 1)
                                     where rn = '1') f,
                                   (select i.sendout_order_id,
                                           sum(i.quantity) quantity,
                                           sum(i.weight * i.quantity) all_weight,
                                           wm_concat(i.sku || '=' || i.quantity) skuinfo
                                      from t_sendout_item i
                                     where i.status = 1
                                     group by i.sendout_order_id) detail,
                                   (select bi.waybill_num waybill_num,
                                           case b.status
                                             when 0 then
                                              '删除'
                                             when 1 then
                                              '新建'
                                             when 2 then
                                              '已发布'
                                             else
                                              null
                                           end poststatus,
                                           case b.payment_status
                                             when 0 then
                                              '未支付'
                                             when 1 then
                                              '已支付'
                                           end payment_status
                                      from t_client_bill_item bi, t_client_bill b
                                     where bi.bill_id = b.id
                                       and bi.type <> 2) bill
                             where t.client_id = cli.id(+)
                               and t.model_code = m.code(+)
                               and t.waybill_num = bill.waybill_num(+)
                               and t.waybill_num = f.client_number(+)
                               and t.id = detail.sendout_order_id(+) {0} {1} ";
            BaseSqlOrder = " ORDER BY T.ID DESC";
        }

        /// <summary>
        /// Resets the text, date, status, delivery and distribution filters and confirms with a
        /// toast. PaymentStatus and the IsSelected flags in ChannelList and DataStatus are not
        /// touched, so those filters are still in force after a clear.
        /// </summary>
        private void Clear()
        {
            ClientName = "";
            WaybillNumber = "";
            StartTime = null;
            EndTime = null;
            Depot = "";
            Channel = "";
            Status = null;
            HandlePerson = "";
            SKU = "";
            IsDelivered = null;
            DistributeNumber = null;
            DistributeProvider = null;
            Toast.Show(Language.Get("Lang.DoneClear"));
        }
        /// <summary>
        /// Opens the client picker modally. ClientName changes only when the dialog returns true,
        /// so cancelling keeps the previous filter.
        /// </summary>
        public void Client()
        {
            ClientSelectWindow cs = new ClientSelectWindow();
            if (cs.ShowDialog() == true)
            {
                ClientName = cs.ClientName;
            }
        }
        void Loaded()
        {
        }

        string _selectionFormat;
        /// <summary>
        /// Label for the number-filter mode. NumTextClick cycles it, and Query compares it with
        /// localized labels to decide which number columns each WaybillNumber line is searched in.
        /// </summary>
        string text = Language.Get("Lang.WaybillNumber");
        /// <summary>
        /// Visibility of the saved-selection view, kept as text. The SaveData setter writes
        /// "Visible" here and Return sets "Collapsed".
        /// </summary>
        string _visible = "Collapsed";
        int _totalCount;
        /// <summary>
        /// Query reads PageCount as the starting row bound of a fresh query (type "1"). TotalCount
        /// is set after each fetch completes.
        /// </summary>
        int _pageCount;
        public string SelectionFormat
        {
            get { return _selectionFormat; }
            set
            {
                _selectionFormat = value;
                this.RaisePropertyChanged("SelectionFormat");
            }
        }
        public string Text
        {
            get { return text; }
            set
            {
                text = value;
                this.RaisePropertyChanged("Text");
            }
        }
        public int TotalCount
        {
            get { return _totalCount; }
            set
            {
                _totalCount = value;
                RaisePropertyChanged("TotalCount");
            }
        }
        public int PageCount
        {
            get { return _pageCount; }
            set
            {
                _pageCount = value;
                RaisePropertyChanged("PageCount");
            }
        }
        public List<StringEntry> ChannelList
        {
            get { return _channelList; }
            set
            {
                _channelList = value;
                RaisePropertyChanged("ChannelList");
            }
        }

        public string Visible
        {
            get { return _visible; }
            set
            {
                _visible = value;
                this.RaisePropertyChanged("Visible");
            }
        }
     
        DataTable _saveData;
        /// <summary>
        /// Assigning a non-empty table reveals the saved view by writing the backing field and
        /// raising Visible. A null or empty table leaves Visible as it was, so only Return hides
        /// the view again.
        /// </summary>
        public DataTable SaveData
        {
            get
            {
                return _saveData;
            }
            set
            {
                _saveData = value;
                if (_saveData != null && _saveData.Rows.Count > 0)
                {
                    _visible = "Visible";
                    RaisePropertyChanged("Visible");
                };
                RaisePropertyChanged("SaveData");
            }
        }
        List<IntEntry> _dataStatus;
        public List<IntEntry> DataStatus
        {
            get
            {
                return _dataStatus;
            }
            set
            {
                _dataStatus = value;
                RaisePropertyChanged("dataStatus");
            }
        }
        public List<StringEntry> _channelList;

        int? _isDelivered;
        /// <summary>
        /// Null means no delivery filter. The value 1 keeps orders whose latest forward status is
        /// SUCCESS; any other value keeps the orders without that status, including orders with no
        /// forward record at all.
        /// </summary>
        public int? IsDelivered
        {
            get
            {
                return _isDelivered;
            }
            set
            {
                _isDelivered = value;
                RaisePropertyChanged("IsDelivered");
            }
        }

        double? _totalMoney = 0d;
        /// <summary>
        /// Starts at zero and is recomputed by the DataList setter on every assignment.
        /// </summary>
        public double? TotalMoney
        {
            get
            {
                return _totalMoney;
            }
            set
            {
                _totalMoney = value;
                RaisePropertyChanged("TotalMoney");
            }
        }

        double? _tatalWeight = 0d;
        public double? TatalWeight
        {
            get
            {
                return _tatalWeight;
            }
            set
            {
                _tatalWeight = value;
                RaisePropertyChanged("TatalWeight");
            }
        }

        /// <summary>
        /// Row count of DataList, stored as a double; it is null when DataList is null.
        /// </summary>
        double? _totalOrder;
        public double? TotalOrder
        {
            get
            {
                return _totalOrder;
            }
            set
            {
                _totalOrder = value;
                RaisePropertyChanged("TotalOrder");
            }
        }

        string _time = Language.Get("Lang.CreationTime");
        /// <summary>
        /// Label that picks which date column StartTime and EndTime filter. It starts at the
        /// creation-time label and TimeTexCilck cycles it.
        /// </summary>
        public string Time
        {
            get
            {
                return _time;
            }
            set
            {
                _time = value;
                RaisePropertyChanged("Time");
            }
        }

        DataTable _dataList;
        /// <summary>
        /// Every assignment, including assigning the same table again, recomputes the three totals.
        /// Compute with the filter "true" sums the column over all rows, so amounts of 10 and 5.5
        /// give a TotalMoney of 15.5. A null table makes all three totals null. Edits made directly
        /// on the rows raise nothing until DataList is assigned again, which is why callers write
        /// DataList = DataList after changing rows.
        /// </summary>
        public DataTable DataList
        {
            get
            {
                return _dataList;
            }
            set
            {
                _dataList = value;
                TotalMoney = (value?.Compute("sum(amount)", "true")).Convert<double?>();
                TatalWeight = (value?.Compute("sum(all_weight)", "true")).Convert<double?>();
                TotalOrder = value?.Rows.Count;
                RaisePropertyChanged("DataList");
            }
        }

        DataRowView _row;
        /// <summary>
        /// Current grid row; ForwardingHistory hands it to the history dialog.
        /// </summary>
        public DataRowView Row
        {
            get
            {
                return _row;
            }
            set
            {
                _row = value;
                RaisePropertyChanged("Row");
            }
        }

        int? _selectedIndex;
        public int? SelectedIndex
        {
            get
            {
                return _selectedIndex;
            }
            set
            {
                _selectedIndex = value;
                RaisePropertyChanged("SelectedIndex");
            }
        }

        bool? _isLoading = false;
        /// <summary>
        /// True while a query or a server post is running. The query's worker sets it from the
        /// background thread, and the completion handler clears it.
        /// </summary>
        public bool? IsLoading
        {
            get
            {
                return _isLoading;
            }
            set
            {
                _isLoading = value;
                RaisePropertyChanged("IsLoading");
            }
        }


        /// <summary>
        /// All four menu visibilities start collapsed, and MenuInit only ever sets them to
        /// Visible.
        /// </summary>
        MenuPermition _permition = new MenuPermition();
        public MenuPermition Permition
        {
            get { return _permition; }
            set { _permition = value; RaisePropertyChanged("Permition"); }
        }

        string _handlePerson;
        /// <summary>
        /// Matched exactly against t.MANAGER_NAME through a bound parameter.
        /// </summary>
        public string HandlePerson
        {
            get
            {
                return _handlePerson;
            }
            set
            {
                _handlePerson = value;
                RaisePropertyChanged("HandlePerson");
            }
        }

        string _ClientName;
        /// <summary>
        /// Matched as a substring of the client name through a bound parameter.
        /// </summary>
        public string ClientName
        {
            get
            {
                return _ClientName;
            }
            set
            {
                _ClientName = value;
                RaisePropertyChanged("ClientName");
            }
        }

        string _SKU;
        /// <summary>
        /// Takes several lines, one SKU per non-blank line. An order matches when any of its items
        /// has one of the listed SKUs.
        /// </summary>
        public string SKU
        {
            get
            {
                return _SKU;
            }
            set
            {
                _SKU = value;
                RaisePropertyChanged("SKU");
            }
        }

        string _WaybillNumber;
        /// <summary>
        /// Takes several lines of numbers; the Text label decides which number columns each line is
        /// compared with.
        /// </summary>
        public string WaybillNumber
        {
            get
            {
                return _WaybillNumber;
            }
            set
            {
                _WaybillNumber = value;
                RaisePropertyChanged("WaybillNumber");
            }
        }

        string _Depot;
        /// <summary>
        /// Matched exactly against T.DEPOT_CODE.
        /// </summary>
        public string Depot
        {
            get
            {
                return _Depot;
            }
            set
            {
                _Depot = value;
                RaisePropertyChanged("Depot");
            }
        }
        string _Channel;
        public string Channel
        {
            get
            {
                return _Channel;
            }
            set
            {
                _Channel = value;
                RaisePropertyChanged("Channel");
            }
        }

        string _distributeNumber;
        public string DistributeNumber
        {
            get
            {
                return _distributeNumber;
            }
            set
            {
                _distributeNumber = value;
                RaisePropertyChanged("DistributeNumber");
            }
        }

        string _distributeProvider;
        /// <summary>
        /// Matched exactly against t.distribute_provider.
        /// </summary>
        public string DistributeProvider
        {
            get
            {
                return _distributeProvider;
            }
            set
            {
                _distributeProvider = value;
                RaisePropertyChanged("DistributeProvider");
            }
        }



        int? _status;
        public int? Status
        {
            get
            {
                return _status;
            }
            set
            {
                _status = value;
                RaisePropertyChanged("Status");
            }
        }

        int? _paymentStatus;
        /// <summary>
        /// When set, compared with t.status_payment through a parameter.
        /// </summary>
        public int? PaymentStatus
        {
            get
            {
                return _paymentStatus;
            }
            set
            {
                _paymentStatus = value;
                this.RaisePropertyChanged("PaymentStatus");
            }
        }

        DateTime? _startTime;
        /// <summary>
        /// Inclusive lower bound on the day of the date column chosen by Time. The time of day is
        /// dropped on both sides, by trunc in SQL and by the yyyy-MM-dd format here.
        /// </summary>
        public DateTime? StartTime
        {
            get
            {
                return _startTime;
            }
            set
            {
                _startTime = value;
                RaisePropertyChanged("StartTime");
            }
        }

        DateTime? _endTime;
        /// <summary>
        /// Inclusive upper bound by day. An EndTime at any hour of a day still keeps orders from
        /// the whole of that day.
        /// </summary>
        public DateTime? EndTime
        {
            get
            {
                return _endTime;
            }
            set
            {
                _endTime = value;
                RaisePropertyChanged("EndTime");
            }
        }
        /// <summary>
        /// Cycles creation date, checkout date and sign date, then back to creation date. If Time
        /// equals none of the three labels it is left unchanged, and Query then adds no date
        /// condition.
        /// </summary>
        private void TimeTexCilck()
        {
            if (Time == Language.Get("Lang.CreationTime"))
            {
                Time = Language.Get("Lang.CheckOutDate");
            }
            else if (Time == Language.Get("Lang.CheckOutDate"))
            {
                Time = Language.Get("Lang.SIGN_DATE");
            }
            else if (Time == Language.Get("Lang.SIGN_DATE"))
            {
                Time = Language.Get("Lang.CreationTime");
            }    
        }
        /// <summary>
        /// Opens the forwarding history dialog modally for the current Row. The dialog's
        /// DataContext must be a ForwardingHistoryPageViewModel, otherwise the as-cast yields null
        /// and the assignment throws.
        /// </summary>
        private void ForwardingHistory()
        {
            ForwardingHistoryPage forwardingHistoryPage = new ForwardingHistoryPage();
            (forwardingHistoryPage.DataContext as ForwardingHistoryPageViewModel).Row = this.Row;
            forwardingHistoryPage.ShowDialog();
        }
        /// <summary>
        /// Builds the export columns from the saved column layout of the grid, keyed by the grid's
        /// ColumnManager.IdProperty value, and opens an export window over DataList.
        /// </summary>
        private void Export(DataGrid grid)
        {
            // Requires a DataList that has columns; a table with zero rows passes this check.
            if (DataList == null || DataList.Columns.Count == 0)
            {
                MessageBox.Show(Language.Get("Lang.Tips.DataRequired"));
                return;
            }
            // The grid id selects its layout from the deserialized ColumnSettingModel. With no
            // settings, no id or no matching entry, the list stays empty and the default columns
            // below are used.
            string id = (string)grid.GetValue(ColumnManager.IdProperty);
            BRIVABEX.Models.Settings.ColumnSettingModel setting = SerializeUtils.Deserialize<BRIVABEX.Models.Settings.ColumnSettingModel>();
            List<BRIVABEX.Models.Column> columns = new List<BRIVABEX.Models.Column>();
            if (setting != null && id != null && setting.Setting.ContainsKey(id))
            {
                columns = setting.Setting[id];
            }
            var excelGridTextColumns = new List<ExcelGridTextColumn>();
            // Saved columns are matched by header text. The localized State and Depot headers are
            // bound to STATUS and DEPOT_CODE, with converters that show the enum label and the
            // depot name. Every other column keeps its own header and path.
            foreach (var item in columns)
            {
                if (item.Header.Equals(Language.Get("Lang.State")))
                {
                    excelGridTextColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.State"), "STATUS", new ExcelGridConverter(value =>
                    {
                        return ResourceUtils.Enum("OutboundStatus", value);
                    })));
                }
                else if (item.Header.Equals(Language.Get("Lang.Depot")))
                {
                    excelGridTextColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.Depot"), "DEPOT_CODE", new ExcelGridConverter(value =>
                    {
                        return CommonUtils.GetDepotNameByCode(value.ToString());
                    })));
                }
                else
                {
                    excelGridTextColumns.Add(new ExcelGridTextColumn(item.Header, item.Path));
                }
            }
            // Also taken when a saved layout exists but holds no columns. The default set lists
            // the order, fee, memo, receiver, client and forwarding fields in a fixed order.
            if (excelGridTextColumns.Count.Equals(0))
            {
                excelGridTextColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.WaybillNumber"), "WAYBILL_NUM"));
                excelGridTextColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.State"), "STATUS", new ExcelGridConverter(value =>
                {
                    return ResourceUtils.Enum("OutboundStatus", value);
                })));
                excelGridTextColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.Depot"), "DEPOT_CODE", new ExcelGridConverter(value =>
                {
                    return CommonUtils.GetDepotNameByCode(value.ToString());
                })));
                excelGridTextColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.Quantity"), "QUANTITY"));
                excelGridTextColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.Weight"), "ALL_WEIGHT"));
                excelGridTextColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.Money"), "AMOUNT"));
                excelGridTextColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.ShipFee"), "SHIP_FEE"));
                excelGridTextColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.Insuraned"), "INSURANCE"));
                excelGridTextColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.OtherFee"), "OTHER_FEE"));
                excelGridTextColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.ReferenceNo"), "REFER_NO"));
                excelGridTextColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.Memo"), "MEMO"));
                excelGridTextColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.OPER_MEMO"), "OPER_MEMO"));
                excelGridTextColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.Memo1"), "MEMO1"));
                excelGridTextColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.Memo2"), "MEMO2"));
                excelGridTextColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.Memo3"), "MEMO3"));
                excelGridTextColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.Memo4"), "MEMO4"));
                excelGridTextColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.Memo5"), "MEMO5"));
                excelGridTextColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.CREATE_USER"), "CREATE_USER"));
                excelGridTextColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.CreationDate"), "CREATE_DATE"));
                excelGridTextColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.OUT_DATE"), "OUT_DATE"));
                excelGridTextColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.SIGN_DATE"), "SIGN_DATE"));
                excelGridTextColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.Modifier"), "MODIFY_USER"));
                excelGridTextColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.MODIFY_DATE"), "MODIFY_DATE"));
                excelGridTextColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.CustomerService1"), "SERVICE_USER_NAME"));
                excelGridTextColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.Settler"), "SETTLER_NAME"));
                excelGridTextColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.ReceivePName"), "RECEIVER_NAME"));
                excelGridTextColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.ReceiveAddress"), "RECEIVER_ADDR"));
                excelGridTextColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.ReceiveCity"), "RECEIVER_CITY"));
                excelGridTextColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.ReceivePostCode"), "RECEIVER_POSTCODE"));
                excelGridTextColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.ReceiveProvince"), "RECEIVER_PROVINCE"));
                excelGridTextColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.ReceiveCountry"), "RECEIVER_COUNTRY"));
                excelGridTextColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.RECEIVER_PHONE"), "RECEIVER_PHONE"));
                excelGridTextColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.ReceiverID"), "RECEIVER_IDNUMBER"));
                excelGridTextColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.ReceiverTaxNumber"), "RECEIVER_TAXNUMBER"));
                excelGridTextColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.ISINSURANED"), "INSURANED"));
                excelGridTextColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.Source"), "SOURCE"));
                excelGridTextColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.DispatchNum"), "TRANSFER_NUM"));
                excelGridTextColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.ClientName"), "CLI_NAME"));
                excelGridTextColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.HandlePerson"), "MANAGER_NAME"));
                excelGridTextColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.Channel"), "NAME"));
                excelGridTextColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.TrackingNetwork"), "TRACKING_NETWORK"));
                excelGridTextColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.ForwardStatus"), "FORWARDSTATUS"));
                excelGridTextColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.Info"), "FORWARDMEMO"));
                excelGridTextColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.DistributeNumber"), "DISTRIBUTE_NUMBER"));
                excelGridTextColumns.Add(new ExcelGridTextColumn(Language.Get("Lang.DistributeProvider"), "DISTRIBUTE_PROVIDER"));
            }
            // The window is shown non-modally, so this method returns without waiting for the
            // export to finish.
            ExportWindow ew = new ExportWindow();
            (ew.DataContext as ExportViewModel).DataSouce = DataList;
            (ew.DataContext as ExportViewModel).Columns = excelGridTextColumns;
            (ew.DataContext as ExportViewModel).Name = Language.Get("Lang.OutBoundQuery");
            ew.Show();
        }


        /// <summary>
        /// Replaces DataList with a new table that holds only the checked rows, so the grid shows
        /// just the selection. The clone carries the full schema, including IsSelected, so the kept
        /// rows stay checked.
        /// </summary>
        private void KeepSelectedItem()
        {
            try
            {
                if (this.DataList == null)
                {
                    MessageBox.Show(Language.Get("Lang.PleaseCheckTheSata"));
                    return;
                }
                // bool.Parse accepts only the text True or False, in any case and with surrounding
                // spaces. A row whose IsSelected text is anything else throws, and the catch shows
                // the message.
                var keepSelectedItems = (from i in this.DataList.AsEnumerable() where bool.Parse(i["IsSelected"].ToString()) == true select i).ToList();
                DataTable keepSelectedTable = new DataTable();

                keepSelectedTable = this.DataList.Clone();
                // The running sums restart at zero, and a null from Convert makes a sum null. The
                // DataList assignment below then recomputes the totals from the new table through
                // its setter.
                TotalMoney = 0;
                TatalWeight = 0;
                foreach (var item in keepSelectedItems)
                {
                    keepSelectedTable.Rows.Add(item.ItemArray);
                    TotalMoney = TotalMoney + (item["AMOUNT"].ToString()).Convert<double?>();
                    TatalWeight = TatalWeight + (item["ALL_WEIGHT"].ToString()).Convert<double?>();
                }
                this.DataList = keepSelectedTable;
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        /// <summary>
        /// Deletes the checked rows from the current table in place; unlike KeepSelectedItem, no
        /// new table is made. The rows are collected into a list first, because removing from Rows
        /// while enumerating it would throw.
        /// </summary>
        private void RemoveSelectedItem()
        {
            try
            {
                if (this.DataList == null)
                {
                    MessageBox.Show(Language.Get("Lang.PleaseCheckTheSata"));
                    return;
                }

                List<DataRow> removeItems = (from i in this.DataList.AsEnumerable() where bool.Parse(i["IsSelected"].ToString()) == true select i).ToList();
                foreach (var item in removeItems)
                {
                    TotalMoney = TotalMoney - (item["AMOUNT"].ToString()).Convert<double?>();
                    TatalWeight = TatalWeight - (item["ALL_WEIGHT"].ToString()).Convert<double?>();
                    this.DataList.Rows.Remove(item);
                    // Reassigning the same table recomputes the totals and raises DataList after
                    // each removal.
                    this.DataList = DataList;
                }

            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        /// <summary>
        /// Copies the checked rows into a new table and stores it in SaveData, which shows the
        /// saved view when at least one row was checked. DataList itself is not changed. With
        /// nothing checked, SaveData receives an empty table and Visible stays as it was.
        /// </summary>
        public void SaveSelected()
        {
            try
            {
                if (this.DataList == null)
                {
                    MessageBox.Show(Language.Get("Lang.PleaseCheckTheSata"));
                    return;
                }
                var checkSelectedItems = (from i in this.DataList.AsEnumerable() where bool.Parse(i["IsSelected"].ToString()) == true select i).ToList();
                DataTable saveSelectedTable = new DataTable();

                saveSelectedTable = this.DataList.Clone();
                foreach (var item in checkSelectedItems)
                {
                    saveSelectedTable.Rows.Add(item.ItemArray);
                }
                this.SaveData = saveSelectedTable;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Cycles the number-filter label through waybill, transport, reference and mixed numbers,
        /// then back to waybill. Text that matches none of them is left unchanged, and exceptions
        /// are ignored.
        /// </summary>
        public void NumTextClick()
        {
            try
            {
                if (Text == Language.Get("Lang.WaybillNumber"))
                {
                    Text = Language.Get("Lang.TransportNumber");
                }
                else if (Text == Language.Get("Lang.TransportNumber"))
                {
                    Text = Language.Get("Lang.ReferenceNo");
                }
                else if (Text == Language.Get("Lang.ReferenceNo"))
                {
                    Text = Language.Get("Lang.MixedNumber");
                }
                else if (Text == Language.Get("Lang.MixedNumber"))
                {
                    Text = Language.Get("Lang.WaybillNumber");
                }
            }
            catch (Exception)
            { }
        }
        /// <summary>
        /// Restores the saved snapshot into DataList and hides the saved view. If nothing was
        /// saved, DataList becomes null and so do the totals.
        /// </summary>
        public void Return()
        {
            try
            {
                DataList = SaveData;
                Visible = "Collapsed";
            }
            catch (Exception ex)
            { MessageBox.Show(ex.Message); }
        }
        /// <summary>
        /// Values for the ? placeholders of the current query, in placeholder order. Query creates
        /// a new list on each call, and BuildInCondition appends to whichever list is current, so
        /// it only works after Query has created one.
        /// </summary>
        List<object> parameters;
        string _querySql;
        /// <summary>
        /// Last built query text, exposed for binding. The worker reads this property, so it runs
        /// whatever SQL was assigned most recently.
        /// </summary>
        public string QuerySql
        {
            get { return _querySql; }
            set
            {
                _querySql = value;
                this.RaisePropertyChanged("QuerySql");
            }
        }
        /// <summary>
        /// Builds the conditions and parameter list from the filters, formats the template through
        /// SqlUtils.ConvertSql with the row bounds held in PageArgument, and loads the rows on a
        /// BackgroundWorker. Type "1" starts a fresh result and replaces DataList, and type "2"
        /// fetches the next block and appends it. With any other type the rows are fetched but not
        /// stored.
        /// </summary>
        private void Query(string type)
        {
            try
            {
                // Conditions are collected as text, and every placeholder added to cdt must be
                // matched by a parameters.Add in the same order.
                string cdt = "";
                string outcdt = "";

                parameters = new List<object>();
                if (!String.IsNullOrEmpty(ClientName))
                {
                    // The name is bound as a parameter and wrapped in % wildcards in SQL, so "abc"
                    // matches any client name that contains it.
                    cdt += " and cli.name like '%'||?||'%'";
                    parameters.Add(ClientName);
                }

                if (IsDelivered!=null)
                {  
                    if (IsDelivered.Equals(1))
                    {
                        // In Oracle an empty string is null, so nvl with '' leaves a null status
                        // unmatched and only SUCCESS passes.
                        outcdt += " and nvl(f.STATUS,'') = 'SUCCESS'";
                    }
                    else
                    {
                        // Orders with no forward record get a null f.STATUS through the outer join
                        // and are kept by this branch.
                        outcdt += " and (f.STATUS is null or f.STATUS <> 'SUCCESS')";
                    }
                }

                // The date is formatted as yyyy-MM-dd with the invariant culture, which fits
                // TO_DATE's yyyy-MM-dd format.
                if (StartTime != null)
                {
                    string startTime = StartTime.Value.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                    string s = "TO_DATE('" + startTime + "','yyyy-MM-dd')";
                    // The date column follows the Time label; if Time matches none of the three,
                    // the start date adds nothing.
                    if (Time == Language.Get("Lang.CreationTime"))
                    {
                        cdt += string.Format(" AND trunc(t.create_date)>={0}", s);
                    }
                    else if (Time == Language.Get("Lang.CheckOutDate"))
                    {
                        cdt += string.Format(" AND trunc(t.out_date)>={0}", s);
                    }
                    else if (Time == Language.Get("Lang.SIGN_DATE"))
                    {
                        cdt += string.Format(" AND trunc(t.sign_date)>={0}", s);
                    }
                }

                if (EndTime != null)
                {
                    string endTime = this.EndTime.Value.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                    string s2 = "TO_DATE('" + endTime + "','yyyy-MM-dd')";
                    if (Time == Language.Get("Lang.CreationTime"))
                    {
                        cdt += string.Format(" AND trunc(t.create_date)<={0}", s2);
                    }
                    else if (Time == Language.Get("Lang.CheckOutDate"))
                    {
                        cdt += string.Format(" AND trunc(t.out_date)<={0}", s2);
                    }
                    else if (Time == Language.Get("Lang.SIGN_DATE"))
                    {
                        cdt += string.Format(" AND trunc(t.sign_date)<={0}", s2);
                    }
                }

                // SKU lines are split on CRLF or CR, trimmed, and blank lines dropped. A bare LF
                // is not a separator, so text joined by LF stays one value. Because SKU is not all
                // whitespace, at least one value remains.
                List<string> skus = new List<string>();
                if (!string.IsNullOrWhiteSpace(SKU))
                {
                    string[] strSKU = Regex.Split(SKU, "\r\n|\r", RegexOptions.IgnoreCase);
                    foreach (var item in strSKU)
                    {
                        if (!item.ToString().Trim().Equals(""))
                        {
                            string linetxt = item.ToString().Trim();
                            skus.Add(linetxt);
                        }
                    }
                    // EXISTS keeps each order once even when several of its items match.
                    // BuildInCondition supplies the IN groups and appends the SKU values to
                    // parameters at this point in the order.
                    cdt += string.Format(" and exists(select null from t_sendout_item i where i.sendout_order_id = t.id and ({0}) ) ",
                        BuildInCondition(skus, " i.sku "));
                }
                List<string> wList = new List<string>();
                if (!string.IsNullOrWhiteSpace(WaybillNumber))
                {
                    string[] number = Regex.Split(WaybillNumber, "\r\n|\r", RegexOptions.IgnoreCase);
                    foreach (var item in number)
                    {
                        if (!item.ToString().Trim().Equals(""))
                        {
                            string linetxt = item.ToString().Trim();
                            wList.Add(linetxt);
                        }
                    }
                    // Each BuildInCondition call appends the whole list to parameters again, so
                    // with three columns every number is bound three times, in the same order as
                    // the three groups in the text. For example, two numbers in this mode add six
                    // parameters.
                    if (Text == Language.Get("Lang.Number"))
                    {
                        cdt += string.Format("and ({0} or {1} or {2} )", 
                            BuildInCondition(wList, " t.WAYBILL_NUM "), 
                            BuildInCondition(wList, " t.TRANSFER_NUM "),
                            BuildInCondition(wList, " t.REFER_NO "));
                    }
                    else if (Text == Language.Get("Lang.DistributeNumber"))
                    {
                        // Only distribute_number is searched in this mode.
                        cdt += string.Format("and ({0})", BuildInCondition(wList, " t.distribute_number "));
                    }
                    else
                    {
                        // Any other label searches all four number columns and binds the list four
                        // times.
                        cdt += string.Format("and ({0} or {1} or {2} or {3})",
                            BuildInCondition(wList, " t.WAYBILL_NUM "),
                            BuildInCondition(wList, " t.TRANSFER_NUM "),
                            BuildInCondition(wList, " t.REFER_NO "),
                            BuildInCondition(wList, " t.distribute_number ")
                            );
                    }
                }
                if (!string.IsNullOrEmpty(Depot))
                {
                    cdt += " and T.DEPOT_CODE = ? ";
                    parameters.Add(Depot);
                }

                if (!string.IsNullOrEmpty(DistributeProvider))
                {
                    cdt += " and T.distribute_provider =?";
                    parameters.Add(DistributeProvider);
                }

                if (PaymentStatus != null)
                {
                    // The format call has no arguments, so it returns the text unchanged.
                    cdt += string.Format("and  t.status_payment=  ? ");
                    parameters.Add(PaymentStatus);
                }

                if (ChannelList != null)
                {
                    // A selected entry with a null Value skips the channel filter entirely, so
                    // picking the optional empty entry means all channels. Each selected code adds
                    // one ? and one parameter, and Substring(1) drops the leading comma; two codes
                    // give "?,?".
                    List<string> selecteds = (from e in ChannelList where e.IsSelected select e.Value).ToList();
                    if (selecteds.Count > 0 && !selecteds.Contains(null))
                    {
                        string ids = "";
                        foreach (var item in selecteds)
                        {
                            parameters.Add(item);
                            ids += ",?";
                        }
                        if (!ids.Contains(Language.Get("Lang.None")))
                        {
                            cdt += string.Format("and m.code in ({0}) ", ids.Substring(1));
                        }
                    }
                }
                if (!string.IsNullOrEmpty(HandlePerson))
                {
                    cdt += " and  t.MANAGER_NAME= ? ";
                    parameters.Add(HandlePerson);
                }
                if (DataStatus != null)
                {
                    // Order status follows the same pattern: a selected null value disables the
                    // filter, and otherwise the selected statuses go into an IN list of
                    // placeholders.
                    var stus = (from e in DataStatus where e.IsSelected select e.Value).ToList();
                    if (stus.Count > 0)
                    {         
                        if (!stus.Contains(null))
                        {
                            string ids = "";
                            foreach (var item in stus)
                            {
                                parameters.Add(item);
                                ids += ",?";
                            }
                            if (!ids.Contains(Language.Get("Lang.None")))
                            {
                                cdt += string.Format("and t.STATUS in ({0}) ", ids.Substring(1));
                            }
                        }
                    }
                }
                // A search with no other condition is limited to orders created in the last 30
                // days, so an empty search cannot load the whole table. IsDelivered builds outcdt,
                // which is added after this check, so it does not count as a condition here.
                if (cdt == "")
                {
                    // The creation date is truncated while SYSDATE keeps its time of day, so the
                    // boundary day itself fails. At 10:00 on the 31st, orders from the 2nd onward
                    // pass, which is 30 days counting today.
                    cdt += string.Format(" AND TRUNC(T.CREATE_DATE)>SYSDATE-30 ");
                }
                cdt += outcdt;

                // A fresh query restarts the window: RowsStart takes PageCount and RowsEnd takes
                // 0, so a PageCount of 5000 gives bounds of 5000 and 0.
                if (type == "1")
                {
                    PageArgument.RowsStart = PageCount;
                    PageArgument.RowsEnd = 0;
                }

                // Next block: the old RowsStart becomes RowsEnd and RowsStart grows by 5000, so
                // bounds of 5000/0 become 10000/5000. PageArgument is used through its static
                // members, so the window carries over between calls.
                if (type == "2")
                {
                    PageArgument.RowsEnd = PageArgument.RowsStart;
                    PageArgument.RowsStart += 5000; 
                }

                // ConvertSql receives the complete query text, with conditions and ordering filled
                // in, plus the two bounds.
                string sql = SqlUtils.ConvertSql(string.Format(BaseSql, cdt, BaseSqlOrder), PageArgument.RowsStart,
                         PageArgument.RowsEnd);

                QuerySql = string.Format(sql);
                if (!string.IsNullOrEmpty(QuerySql))
                {
                    if (type == "1")
                    {
                        // Clearing the rows before the fetch empties the grid while loading. The
                        // totals keep their old values until DataList is assigned.
                        DataList?.Clear();
                    }
                    BackgroundWorker bg = new BackgroundWorker();
                    // DoWork runs on a thread-pool thread. An error is shown from there and leaves
                    // e.Result null, which the completion handler treats as no data.
                    bg.DoWork += (object sender, DoWorkEventArgs e) =>
                    {
                        try
                        {
                            IsLoading = true;
                            // parameters is read when the worker runs and is passed as an array in
                            // placeholder order.
                            var data = DataRequest.Query(QuerySql, parameters?.ToArray(),
                                    DataColumnUtils.IsSelectedDefaultFalse, true);
                            e.Result = data;
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(ex.Message);
                        }
                    };
                    // RunWorkerCompleted is raised on the thread that started the worker when that
                    // thread has a synchronization context, such as the UI thread, so DataList is
                    // updated there.
                    bg.RunWorkerCompleted += (object sender, RunWorkerCompletedEventArgs e) =>
                    {
                        DataTable returnData = (DataTable)e.Result;
                        if (returnData != null)
                        {
                            if (type == "1")
                            {
                                // Assigning the fresh table recomputes the totals through the
                                // setter.
                                DataList = returnData;
                            }
                            if (type == "2")
                            {
                                // Appended rows are added to the existing table, and DataList is
                                // then assigned again so the three totals include them.
                                if (DataList == null)
                                {
                                    // With no current table, the clone supplies the columns so the
                                    // appended rows fit.
                                    DataList = returnData.Clone();
                                }
                                foreach (DataRow item in returnData.Rows)
                                {
                                    DataList.Rows.Add(item.ItemArray);
                                }
                                DataList = DataList;
                            }
                            // TotalCount counts every row held, including rows from earlier
                            // blocks.
                            TotalCount = DataList.Rows.Count;
                        }
                        // Also reached after a failed fetch, so an error is followed by the
                        // empty-result toast when no rows are held.
                        if (DataList == null || DataList.Rows.Count == 0)
                        {
                            Toast.Show(Language.Get("Lang.QueryEmpty"));
                        }
                        IsLoading = false;
                    };
                    bg.RunWorkerAsync();
                }
            }
            catch (Exception ex)
            { MessageBox.Show(ex.Message); }
        }
        /// <summary>
        /// Runs a menu action chosen by name. Each branch works on the rows whose IsSelected parses
        /// as true and catches its own errors. The branches are separate ifs, but their names
        /// differ, so one call runs one branch.
        /// </summary>
        private void Menu(string aOperType)
        {
            if (aOperType.Equals("ForwardToServiceProvider"))
            {
                try
                {
                    // Every checked row's waybill number is sent; with no row checked, the method
                    // returns without a message.
                    List<String> waybillNums = DataList.AsEnumerable()
                                     .Where(i => bool.Parse(i["IsSelected"].ToString()) == true)
                                     .Select(i => i["WAYBILL_NUM"].ToString()).ToList();
                    if (waybillNums.Count <= 0)
                    {
                        return;
                    }
                    List<Object> resourceIds = new List<Object>();
                    try
                    {
                        this.IsLoading = true;
                        foreach (String str in waybillNums)
                        {
                            // Each waybill becomes an object with a resourceId property, so the
                            // posted body is a JSON array such as
                            // [{"resourceId":"A1"},{"resourceId":"A2"}].
                            Object t7 = new
                            {
                                resourceId = str.ToString()
                            };
                            resourceIds.Add(t7);
                        }
                        string postData = JsonConvert.SerializeObject(resourceIds);
                        // Posted with a timeout argument of 600000. Any status other than
                        // "success" lists the server's errors, one "target:message" line each.
                        Result<BatchResult> result = DataRequest.Post<BatchResult>(string.Format("/wlms/sendout/forward"), postData, 600000, true);
                        if (result.Status != "success")
                        {
                            string errMessage = "";
                            foreach (var item in result.Data.errorList)
                            {
                                errMessage += item.target?.ToString() + ":" + item.message + "\r\n";
                            }
                            MessageUtils.ShowText(Language.Get("Lang.SendToDepotFailed"), errMessage);

                        }
                        else
                        {
                            MessageBox.Show(Language.Get("Lang.SendSuccess"));
                        }
                        // IsLoading is cleared after either outcome, and the inner catch clears it
                        // as well when the post throws.
                        this.IsLoading = false;
                    }
                    catch (Exception e)
                    {
                        this.IsLoading = false;
                        MessageBox.Show("Exception:" + e.Message);
                        return;
                    }

                }
                catch (Exception ex)
                {
                    MessageBox.Show("Exception:" + ex.Message);
                    return;
                }
            }
            if (aOperType.Equals("ForwardTo"))
            {
                try
                {
                    // Unlike the service-provider forward, only checked rows whose STATUS text is
                    // "1" are sent, to /wlms/sendout/transit; other checked rows are skipped
                    // without notice.
                    List<String> waybillNums = DataList.AsEnumerable()
                                    .Where(i => bool.Parse(i["IsSelected"].ToString()) == true
                                    && i["STATUS"].ToString() == "1")
                                    .Select(i => i["WAYBILL_NUM"].ToString()).ToList();
                    if (waybillNums.Count <= 0)
                    {
                        return;
                    }
                    List<Object> resourceIds = new List<Object>();
                    try
                    {
                        this.IsLoading = true;
                        foreach (String str in waybillNums)
                        {
                            Object t7 = new
                            {
                                resourceId = str.ToString()
                            };
                            resourceIds.Add(t7);
                        }
                        string postData = JsonConvert.SerializeObject(resourceIds);
                        Result<BatchResult> result = DataRequest.Post<BatchResult>(string.Format("/wlms/sendout/transit"), postData, 600000, true);
                        if (result.Status != "success")
                        {
                            string errMessage = "";
                            foreach (var item in result.Data.errorList)
                            {
                                errMessage += item.target?.ToString() + ":" + item.message + "\r\n";
                            }
                            MessageUtils.ShowText(Language.Get("Lang.SendToDepotFailed"), errMessage);

                        }
                        else
                        {
                            MessageBox.Show(Language.Get("Lang.SendSuccess"));
                        }
                        this.IsLoading = false;
                    }
                    catch (Exception e)
                    {
                        this.IsLoading = false;
                        MessageBox.Show("Exception:" + e.Message);
                        return;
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
                    // Exactly one row must be checked. The edit window receives that checked row.
                    var ids = DataList?.AsEnumerable()
                        .Where(i => bool.Parse(i["IsSelected"].ToString()) == true)
                        .Select(i => i["WAYBILL_NUM"].ToString()).ToList();
                    if ((ids == null) || (ids.Count != 1))
                    {
                        MessageBox.Show(Language.Get("Lang.OnlyOneCanBeSelected"));
                        return;
                    }

                    // The row passed on is the first checked row in DefaultView order. Since
                    // exactly one row is checked, it is the same row counted above.
                    OutBoundRecordEditWindow editMenu = new OutBoundRecordEditWindow();
                    DataRowView checkedRow = DataList.DefaultView.Cast<DataRowView>().First(i => bool.Parse(i["IsSelected"].ToString()));
                    (editMenu.DataContext as OutboundRecordEditViewModel).Row = checkedRow;
                    editMenu.ShowDialog();
                    if (editMenu.DialogResult == true)
                    {
                        // After a confirmed edit, only that row is reloaded from the database by
                        // its ID; the other rows are not re-queried.
                        RefreshRow(checkedRow["ID"].Convert<int?>());
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Exception:" + ex.Message);
                    return;
                }

            }
            if (aOperType.Equals("ReCal"))
            {
                try
                {
                    // Collects the checked ids as a comma list, so ids 12 and 15 give "12,15". Ids
                    // that do not convert to int are skipped, and the trailing comma is removed.
                    var sb_ids = new StringBuilder();
                    if (this.DataList != null)
                    {
                        foreach (var id in DataList.AsEnumerable()
                             .Where(i => bool.Parse(i["IsSelected"].ToString()) == true)
                             .Select(i => i["ID"]).ToList())
                        {
                            int? v = id.Convert<int?>();
                            if (v != null)
                            {
                                sb_ids.Append(v + ",");
                            }
                        }
                        if (sb_ids.Length > 0)
                        {
                            sb_ids.Remove(sb_ids.Length - 1, 1);
                        }
                    }
                    if (sb_ids.Length == 0)
                    {
                        MessageBox.Show(Language.Get("Lang.PleaseCheckTheSata"));
                        return;
                    }
                    // The fee window opens non-modally with that id list.
                    OrderFeeBatchWindow win = new OrderFeeBatchWindow();
                    (win.DataContext as OrderFeeBatchViewModel).Ids = sb_ids.ToString();
                    win.Show();
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }

            }
            if (aOperType.Equals("UpdateBatch"))
            {
                try
                {

                    // Opens the batch update dialog modally with an empty number list; the checked
                    // rows are not used.
                    OrderUpdateBatchWindow win = new OrderUpdateBatchWindow();
                    (win.DataContext as OrderUpdateBatchViewModel).Numbers = "";
                    win.ShowDialog();

                }
                catch (Exception ex)
                {
                    MessageBox.Show("Exception:" + ex.Message);
                    return;
                }

            }
            if (aOperType.Equals("BatchMod"))
            {
                try
                {
                    OrderUpdateWindow orderUpdateWindow = new OrderUpdateWindow();
                    var rows = DataList?.AsEnumerable()
                               .Where(r => bool.Parse(r["IsSelected"].ToString()) == true)
                               .ToList();

                    // GetDataFilter copies the checked rows into a new table. It gives null when
                    // DataList is null or empty, and ParaRows is then null.
                    var dt = GetDataFilter(DataList, "IsSelected = true");
                    (orderUpdateWindow.DataContext as OrderUpdateViewModel).ParaRows = dt?.Rows;
                    orderUpdateWindow.ShowDialog();
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Exception:" + ex.Message);
                    return;
                }

            }
            if (aOperType.Equals("Cancel"))
            {
                try
                {                   
                    // Cancel needs at least one checked row and a first confirmation. All checked
                    // waybills are posted only when none of them has STATUS "3"; if any does, the
                    // NotCancel message is shown and nothing is sent.
                    List<DataRow> selectedRows = DataList.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString()) == true).ToList();
                    if (selectedRows.Count > 0 && MessageUtils.ConfirmWithOkCancel(Language.Get("Lang.ConfirmCancelSelected")))
                    {
                        List<Object> resourceIds = new List<Object>();
                        try
                        {
                            this.IsLoading = true;
                            string statusNotCancel = "";
                            foreach (var row in selectedRows)
                            {
                                Object id = new
                                {
                                    resourceId = row["WAYBILL_NUM"].ToString()
                                };
                                resourceIds.Add(id);
                                if (row["STATUS"].ToString().Equals("3"))
                                {
                                    statusNotCancel += row["WAYBILL_NUM"].ToString() + ":" + Language.Get("Lang.Enum.OutboundStatus.3") + "\r\n";
                                }
                            }
                            if (string.IsNullOrEmpty(statusNotCancel))
                            {
                                // statusNotCancel is empty in this branch, so the second prompt
                                // shows only the cancel tips text.
                                if (MessageUtils.ConfirmWithOkCancel(statusNotCancel + Language.Get("Lang.SendoutOrderCancelTips")))
                                {
                                    string postData = JsonConvert.SerializeObject(resourceIds);
                                    Result<BatchResult> result = DataRequest.Post<BatchResult>(string.Format("/wlms/sendout/cancel"), postData, 300000, true);
                                    if (result.Status != "success")
                                    {
                                        string errMessage = "";
                                        foreach (var item in result.Data.errorList)
                                        {
                                            // Each failure message is passed through EH.Parse
                                            // before it is listed.
                                            errMessage += item.target?.ToString() + ":" + EH.Parse(item.message) + "\r\n";
                                        }
                                        MessageUtils.ShowText(Language.Get("Lang.CancelFailed"), errMessage);
                                    }
                                    else
                                    {
                                        MessageBox.Show(Language.Get("Lang.CancelSuccess"));
                                    }
                                    this.IsLoading = false;
                                }
                                else
                                {
                                    this.IsLoading = false;
                                }
                            }
                            else
                            {
                                MessageBox.Show(Language.Get("Lang.NotCancel"));
                                this.IsLoading = false;
                            }

                        }
                        catch (Exception e)
                        {
                            this.IsLoading = false;
                            MessageBox.Show("Exception:" + e.Message);
                            return;
                        }
                    }

                }
                catch (Exception ex)
                {
                    MessageBox.Show("Exception:" + ex.Message);
                    return;
                }

            }
            if (aOperType.Equals("Update"))
            {
                try
                {
                    // Posts every checked waybill without a confirmation and reports failures per
                    // target, in the same way as Cancel.
                    List<DataRow> selectedRows = DataList.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString()) == true).ToList();
                    if (selectedRows.Count > 0)
                    {
                        List<Object> resourceIds = new List<Object>();
                        try
                        {
                            this.IsLoading = true;
                            foreach (var row in selectedRows)
                            {
                                Object id = new
                                {
                                    resourceId = row["WAYBILL_NUM"].ToString()
                                };
                                resourceIds.Add(id);
                            }
                            string postData = JsonConvert.SerializeObject(resourceIds);
                            Result<BatchResult> result = DataRequest.Post<BatchResult>(string.Format("wlms/sendout/modify"), postData, 300000, true);
                            if (result.Status != "success")
                            {
                                string errMessage = "";
                                foreach (var item in result.Data.errorList)
                                {
                                    errMessage += item.target?.ToString() + ":" + EH.Parse(item.message) + "\r\n";
                                }
                                MessageUtils.ShowText(Language.Get("Lang.UpdateOrderFailed"), errMessage);
                            }
                            else
                            {
                                MessageBox.Show(Language.Get("Lang.UpdateSuccess"));
                            }
                            this.IsLoading = false;

                        }
                        catch (Exception e)
                        {
                            this.IsLoading = false;
                            MessageBox.Show("Exception:" + e.Message);
                            return;
                        }
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Exception:" + ex.Message);
                }
            }

        }

        /// <summary>
        /// Turns the values into one or more "column in (?,...)" groups joined with or, each
        /// holding at most 1000 placeholders, since Oracle rejects IN lists longer than 1000. The
        /// values are appended to parameters in placeholder order, so the returned text must sit in
        /// the SQL exactly where those values are expected. For example, 2500 values give groups of
        /// 1000, 1000 and 500, and an empty list gives an empty string.
        /// </summary>
        private string BuildInCondition(List<string> values, string column)
        {
            var groups = new List<string>();
            for (int i = 0; i < values.Count; i += 1000)
            {
                var chunk = values.Skip(i).Take(1000).ToList();
                foreach (var v in chunk)
                {
                    parameters.Add(v);
                }
                groups.Add(column + " in (" + string.Join(",", chunk.Select(v => "?")) + ")");
            }
            return string.Join(" or ", groups);
        }

        /// <summary>
        /// Returns null for a null or empty table, and the same table, not a copy, for a blank
        /// condition. Otherwise it returns a new table with the same schema holding the rows that
        /// DataTable.Select matches; ImportRow copies each row with its values and row state.
        /// </summary>
        public static DataTable GetDataFilter(DataTable data, string condition)
        {
            if (data != null && data.Rows.Count > 0)
            {
                if (condition.Trim() == "")
                {
                    return data;
                }
                else
                {
                    DataTable newData = new DataTable();
                    newData = data.Clone();
                    DataRow[] finds = data.Select(condition);
                    for (int i = 0; i < finds.Length; i++)
                    {
                        newData.ImportRow((DataRow)finds[i]);
                    }
                    return newData;
                }
            }
            return null;
        }

        void UnLoaded()
        {
        }
        /// <summary>
        /// Runs a fresh query with the current filters, the same as QueryCommand with "1".
        /// </summary>
        void Refresh()
        {
            Query("1");
        }
        public void Search(string str)
        {
        }
        /// <summary>
        /// Goes through the Mod branch, so it needs exactly one checked row and edits that row,
        /// which need not be the row that was double-clicked.
        /// </summary>
        void RowDoubleClick()
        {
            Menu("Mod");
        }
        /// <summary>
        /// Reloads one order with the base query restricted to its id, then copies the fresh values
        /// into every DataList row that has that ID.
        /// </summary>
        private void RefreshRow(int? id)
        {
            if (id == null)
            {
                return;
            }
            // The id is an int, so formatting it into the SQL yields only digits.
            string cdt = string.Format("and t.id={0}", id);
            // Bounds of 10 and 0 are passed to ConvertSql, and the id condition narrows the result
            // to that one order.
            string sql = SqlUtils.ConvertSql(string.Format(BaseSql, cdt, BaseSqlOrder), 10, 0);
            var rows = DataList.Clone();
            // This call passes DataColumnUtils.IsSelectedDefaultTrue, where Query passes
            // IsSelectedDefaultFalse, and it passes no parameter array.
            rows = DataRequest.Query(sql, DataColumnUtils.IsSelectedDefaultTrue, true);
            DataRow row = rows?.Rows[0];
            (from r in DataList.Select(string.Format("[ID] = {0}", id)).ToList() select r).ToList().ForEach(delegate (DataRow r)
            {
                // Assigning ItemArray overwrites every column of the existing row in place, so the
                // row keeps its position. DataList is not reassigned, so TotalMoney and
                // TatalWeight keep their earlier values.
                r.ItemArray = row.ItemArray;
            });
        }

        /// <summary>
        /// Shows each action only when the user holds its permission. Cancel, ReCal, ForwardTo and
        /// Mod default to Collapsed.
        /// </summary>
        private void MenuInit()
        {
            if (UserPermition.HasPermition("SendoutSend"))
            {
                this.Permition.ForwardToVisible = Visibility.Visible;
            }
            if (UserPermition.HasPermition("SendoutMod"))
            {
                this.Permition.ModVisible = Visibility.Visible;
            }
            if (UserPermition.HasPermition("SendoutReCal"))
            {
                this.Permition.ReCalVisible = Visibility.Visible;
            }
            if (UserPermition.HasPermition("SendoutCancel"))
            {
                this.Permition.CancelVisible = Visibility.Visible;
            }
        }
        /// <summary>
        /// Holds one visibility for each permission-gated menu action; each raises change
        /// notification under its own property name.
        /// </summary>
        public class MenuPermition : NotificationObject
        {
            Visibility _cancelVisible = Visibility.Collapsed;
            public Visibility CancelVisible { get { return _cancelVisible; } set { _cancelVisible = value; RaisePropertyChanged("CancelVisible"); } }
            Visibility _reCalVisible = Visibility.Collapsed;
            public Visibility ReCalVisible { get { return _reCalVisible; } set { _reCalVisible = value; RaisePropertyChanged("ReCalVisible"); } }
            Visibility _forwardToVisible = Visibility.Collapsed;
            public Visibility ForwardToVisible { get { return _forwardToVisible; } set { _forwardToVisible = value; RaisePropertyChanged("ForwardToVisible"); } }
            /// <summary>
            /// This field starts Collapsed, so the Mod item is shown only when MenuInit grants it.
            /// </summary>
            Visibility _modVisibleVisibility = Visibility.Collapsed;
            public Visibility ModVisible { get { return _modVisibleVisibility; } set { _modVisibleVisibility = value; RaisePropertyChanged("ModVisible"); } }
        }
    }
}
