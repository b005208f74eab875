/*
 * Drives a window that lists inbound orders together with their client, received SKU quantities,
 * latest forwarding record and latest tracking record. Filter properties bound from the view are
 * turned by Query into an Oracle WHERE fragment with positional "?" placeholders, while the
 * matching values go into the shared parameters list in the same order. That fragment fills a
 * fixed base SELECT, a BackgroundWorker runs it, and the completion handler replaces or extends
 * DataList. Commands then work on the rows whose IsSelected column is true: they remove, keep or
 * stash them, restore the stash, export the grid, or open the bulk-add and tracking dialogs.
 */
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using Primary.Utils;
using Primary.Data;
using Primary.Views.WIN;
using Primary.Views.WarehouseManage;
using Primary.Models;
using Core.Proxy;
using BRIVABEX.Models.Settings;
using Column = BRIVABEX.Models.Column;
using Proxy = Core.Proxy;

namespace Primary.ViewModels.WarehouseManage
{
    /// <summary>
    /// All state lives in bindable properties that raise PropertyChanged, so the view refreshes
    /// whenever a command assigns a new table or filter value.
    /// </summary>
    class InBoundTrackManageWindowViewModel : NotificationObject
    {
        public DelegateCommand<DataGrid> ExportCommand { get; private set; }
        public DelegateCommand SaveSelectedCommand { get; private set; }
        public DelegateCommand ReturnCommand { get; private set; }
        public DelegateCommand KeepSelectedItemCommand { get; private set; }
        public DelegateCommand RemoveSelectedItemCommand { get; private set; }

        public DelegateCommand ClientCommand { get; set; }
        public DelegateCommand LoadedCommand { get; set; }
        public DelegateCommand UnLoadedCommand { get; set; }
        public DelegateCommand RefreshCommand { get; set; }
        public DelegateCommand<string> QueryCommand { get; set; }
        public DelegateCommand RowDoubleClickCommand { set; get; }
        public Action<string> SearchAction { get; set; }

        public DelegateCommand<string> MenuCommand { set; get; }
        public String SelectionFormat
        {
            get => this._selectionFormat;
            set
            {
                this._selectionFormat = value;
                this.RaisePropertyChanged("SelectionFormat");
            }
        }

        /// <summary>
        /// Holds a WPF Visibility name as text, "Collapsed" or "Visible". It is bound to the
        /// check-box column, and the SaveData setter and Return switch it between those two values.
        /// </summary>
        private string _visible = "Collapsed";

        /// <summary>
        /// 控制ExcelDataPiloting第一列选择框的显隐
        /// </summary>
        public string Visible { get => _visible; set { _visible = value; RaisePropertyChanged("Visible"); } }

        /// <summary>
        /// 保存所有导出数据
        /// </summary>
        public DataTable SaveData
        {
            get => this._saveData;
            // A non-empty table switches the check-box column on by writing the backing field and
            // raising "Visible" itself. A null or empty table leaves the column's current
            // visibility unchanged.
            set
            {
                this._saveData = value;
                if (_saveData != null && _saveData.Rows.Count > 0)
                {
                    this._visible = "Visible";
                    RaisePropertyChanged("Visible");
                }
                this.RaisePropertyChanged("SaveData");
            }
        }
        public int PageCount
        {
            get => this._pageCount;
            set
            {
                this._pageCount = value;
                this.RaisePropertyChanged("PageCount");
            }
        }

        /// <summary>
        /// 仓库ID
        /// </summary>
        public string Warehouse
        {
            get => this._warehouse;
            set
            {
                this._warehouse = value;
                this.RaisePropertyChanged("Warehouse");
            }
        }

        /// <summary>
        /// 收货单
        /// </summary>
        public DataTable DataList
        {
            get => this._dataList;
            set
            {
                this._dataList = value;
                this.RaisePropertyChanged("DataList");
            }
        }

        /// <summary>
        /// 当前选择的明细数据行
        /// </summary>
        public DataRowView Row
        {
            get => this._row;
            set
            {
                this._row = value;
                this.RaisePropertyChanged("Row");
            }
        }

        public int? SelectedIndex
        {
            get => this._selectedIndex;
            set
            {
                this._selectedIndex = value;
                this.RaisePropertyChanged("SelectedIndex");
            }
        }

        public bool? IsLoading
        {
            get => this._isLoading;
            set
            {
                this._isLoading = value;
                this.RaisePropertyChanged("IsLoading");
            }
        }
        #region 属性
        /// <summary>
        /// 委托方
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


        /// <summary>
        /// 开始日期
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

        /// <summary>
        /// 结束日期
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

        public string StagnationDay
        {
            get { return _stagnationDay; }
            set { 
                _stagnationDay = value; 
                RaisePropertyChanged("StagnationDay");
            }
        }

        /// <summary>
        /// 线路
        /// </summary>
        public List<StringEntry> _channelList;
        public List<StringEntry> ChannelList
        {
            get
            {
                return _channelList;
            }
            set
            {
                _channelList = value;
                RaisePropertyChanged("ChannelList");
            }
        }

        /// <summary>
        /// 单据状态
        /// </summary>
        private List<IntEntry> _dataStatus;

        public List<IntEntry> DataStatus
        {
            get { return _dataStatus; }
            set { _dataStatus = value; RaisePropertyChanged("dataStatus"); }
        }

        /// <summary>
        /// 是否转寄
        /// </summary>
        private List<StringEntry> _trackList;

        public List<StringEntry> TrackList
        {
            get { return _trackList; }
            set { _trackList = value; RaisePropertyChanged("TrackList"); }
        }



        /// <summary>
        /// 是否转寄
        /// </summary>
        private int? _isDelivered;

        public int? IsDelivered
        {
            get { return _isDelivered; }
            set { _isDelivered = value; RaisePropertyChanged("IsDelivered"); }
        }

        /// <summary>
        /// 运单号
        /// </summary>
        private string _waybillNum;

        public string WaybillNum
        {
            get { return _waybillNum; }
            set { _waybillNum = value; RaisePropertyChanged("WaybillNum"); }
        }

        /// <summary>
        /// SKU(条码)
        /// </summary>
        private string _sku;

        public string SKU
        {
            get { return _sku; }
            set { _sku = value; RaisePropertyChanged("SKU"); }
        }

        /// <summary>
        /// 责任人
        /// </summary>
        private string _handlePerson;

        public string HandlePerson
        {
            get { return _handlePerson; }
            set { _handlePerson = value; RaisePropertyChanged("HandlePerson"); }
        }      

        /// <summary>
        /// 仓位
        /// </summary>
        private string _Depot;
        public string Depot
        {
            get { return _Depot; }
            set { _Depot = value; RaisePropertyChanged("Depot"); }
        }

        #endregion
        #region 构造
        /// <summary>
        /// Every command is wired to its private handler here, before the view binds. The base SQL
        /// text is also built here, so Query and RefreshRow can rely on it being set.
        /// </summary>
        public InBoundTrackManageWindowViewModel()
        {

            ExportCommand = new DelegateCommand<DataGrid>(Export);
            RemoveSelectedItemCommand = new DelegateCommand(RemoveSelectedItem);
            KeepSelectedItemCommand = new DelegateCommand(KeepSelectedItem);
            SaveSelectedCommand = new DelegateCommand(SaveSelected);
            ReturnCommand = new DelegateCommand(Return);

            ClientCommand = new DelegateCommand(Client);
            LoadedCommand = new DelegateCommand(Loaded);
            UnLoadedCommand = new DelegateCommand(UnLoaded);
            RefreshCommand = new DelegateCommand(Refresh);

            QueryCommand = new DelegateCommand<string>(Query);
            RowDoubleClickCommand = new DelegateCommand(RowDoubleClick);
            SearchAction = new Action<string>(Search);
            MenuCommand = new DelegateCommand<string>(Menu);
            EnumProvider provider = new EnumProvider() { Optional = true };
            DataStatus = provider.InboundStatus;
            // Field initializers run before the constructor body, so _permition already exists
            // when MenuInit sets its flags.
            MenuInit(); 
            // In this query, days is 0 for status 0 and otherwise the days since the latest track
            // time, rounded up; a track time 2.3 days old gives 3. SKUQ joins every package line
            // of the order as "SKU=qty," sorted by SKU, with a null received quantity shown as 0,
            // e.g. "A1=2,B7=0,". The f and track joins each keep one row: the forward row with the
            // highest id per client number, and the track row with the newest time per order.
            // Placeholder {0} takes the WHERE fragment and {1} takes the ORDER BY.
            BaseSql = @"
                 SELECT
       decode( i.status,0,0 ,ceil(sysdate -track.time )) days,
       i.id,
       i.client_id,
       i.depot_code,
       i.contact,
       i.contact_tel,
       i.status,
       i.memo,
       i.create_user,
       i.create_date,
       i.modify_user,
       i.modify_date,
       i.WAREHOUSE_ID,
       i.source,
       i.provider,
       i.shipping_num,
       i.transport_mode,
       i.transport_num,
       i.transport_param,
       cli.service_user_name,
       cli.Settler_Name,
       cli.id                cli_id,
       cli.MANAGER_NAME,
       cli.name              cli_name,
       SKQ.SENDINID,
       SKQ.SKUQ,
       f.status              fstatus,
       f.memo                fmemo,
       track.POS             TRACK_POS,
       track.PLACE           TRACK_PLACE,
       track.INFO            TRACK_INFO,
       --track.TRACK_STATUS,
       track.MEMO        TRACK_MEMO,
       track.CREATE_USER TRACK_CREATE_USER,
       track.CREATE_DATE TRACK_CREATE_DATE,
       track.MODIFY_USER TRACK_MODIFY_USER,
       track.MODIFY_DATE TRACK_MODIFY_DATE,
       track.TIME        TRACK_TIME,
       track.SOURCE      TRACK_SOURCE
  from T_SENDIN_ORDER I
  LEFT JOIN t_client cli
    on cli.id = i.client_id
  LEFT JOIN (SELECT SENDINID,
                    xmlagg(xmlparse(content SKU || '=' || QUANTITY || ',' wellformed) order by SKU)
                    .getclobval() SKUQ
               FROM (SELECT P.SENDIN_ORDER_ID SENDINID,
                            PD.SKU SKU,
                            nvl(PD.RECEIVE_QTY, 0) QUANTITY
                       FROM T_PACKAGE P, T_PACKAGE_DETAIL PD
                      WHERE P.ID = PD.PACKAGE_ID /*and nvl(PD.RECEIVE_QTY,0)>0*/
                     )
              GROUP BY SENDINID) SKQ
    ON SKQ.SENDINID = I.ID
  left join (select *
               from (select t.*,
                            row_number() over(partition by T.client_number order by T.id desc) rn
                       from T_ORDER_FORWARD t
                      where 1 = 1)
              where rn = '1') f
    on i.transport_num = f.client_number
  left join (SELECT *
               FROM (select t.*,
                            row_number() over(partition by T.send_order_id order by T.time desc) rn
                       from T_ORDER_TRACK t)
              where rn = '1') track
    on i.id = track.send_order_id  
                         WHERE 1 = 1 {0} {1}
                            ";
            BaseSqlOrder = @" ORDER BY i.id";

        }

        #endregion

        #region 事件
        /// <summary>
        /// Exports the current DataList through the export window, using this grid's saved column
        /// layout when one exists and a fixed default column set otherwise.
        /// </summary>
        private void Export(DataGrid grid)
        {
            if (DataList == null || DataList.Columns.Count == 0)
            {
                MessageBox.Show(Proxy.Language.Get("Lang.Tips.DataRequired"));
                return;
            }
            // The grid's id attached property is the key into the serialized column settings. A
            // missing id, missing settings or no entry for this id leaves the column list empty,
            // and the default set below is used instead.
            string gId = (string)grid.GetValue(Ext.ColumnManager.IdProperty);
            var ss = SerializeUtils.Deserialize<BRIVABEX.Models.Settings.ColumnSettingModel>();
            List<Column> columns = new List<Column>();
            if (ss != null && gId != null && ss.Setting.ContainsKey(gId))
            {
                columns = ss.Setting[gId];
            }
            List<Export.ExcelGridTextColumn> newColumns = new List<Export.ExcelGridTextColumn>();
            foreach (var col in columns)
            {
                // Saved headers are compared with the current language's text. The depot,
                // warehouse and state columns are exported through converters that turn stored
                // codes into display names. Any other header, or one saved under a different
                // language, is exported with its raw bound value.
                if (col.Header.Equals(Proxy.Language.Get("Lang.Depot")))
                    newColumns.Add(new Export.ExcelGridTextColumn(Proxy.Language.Get("Lang.Depot"), "DEPOT_CODE", new Export.ExcelGridConverter((value) =>
                    {
                        return Utils.CommonUtils.GetDepotNameByCode(value.ToString());
                    })));
                else if (col.Header.Equals(Proxy.Language.Get("Lang.Warehouse")))
                    newColumns.Add(new Export.ExcelGridTextColumn(Proxy.Language.Get("Lang.Warehouse"), "WAREHOUSE_ID", new Export.ExcelGridConverter((value) =>
                    {
                        return Utils.CommonUtils.GetWarehouseNameByCode(value.ToString());
                    })));
                else if (col.Header.Equals(Proxy.Language.Get("Lang.State")))
                    newColumns.Add(new Export.ExcelGridTextColumn(Proxy.Language.Get("Lang.State"), "STATUS", new Export.ExcelGridConverter((value) =>
                    {
                        return ResourceUtils.Enum("InboundStatus", value);
                    })));
                else
                    newColumns.Add(new Export.ExcelGridTextColumn(col.Header, col.Path));
            }
            // The default set covers stagnation days, order fields, the client fields, the
            // forwarding status and memo, and the latest track time, source, place and info.
            if (newColumns.Count.Equals(0))
            {
                newColumns.Add(new Export.ExcelGridTextColumn(Proxy.Language.Get("Lang.NumberOfdaysOfStagnation"), "DAYS"));
                newColumns.Add(new Export.ExcelGridTextColumn(Proxy.Language.Get("Lang.Depot"), "DEPOT_CODE", new Export.ExcelGridConverter((value) =>
                {
                    return Utils.CommonUtils.GetDepotNameByCode(value.ToString());
                })));
                newColumns.Add(new Export.ExcelGridTextColumn(Proxy.Language.Get("Lang.Warehouse"), "WAREHOUSE_ID", new Export.ExcelGridConverter((value) =>
                {
                    return Utils.CommonUtils.GetWarehouseNameByCode(value.ToString());
                })));
                newColumns.Add(new Export.ExcelGridTextColumn(Proxy.Language.Get("Lang.ContactsUser"), "CONTACT"));
                newColumns.Add(new Export.ExcelGridTextColumn(Proxy.Language.Get("Lang.ContactPhone"), "CONTACT_TEL"));
                newColumns.Add(new Export.ExcelGridTextColumn(Proxy.Language.Get("Lang.State"), "STATUS", new Export.ExcelGridConverter((value) =>
                {
                    return ResourceUtils.Enum("InboundStatus", value);
                })));
                newColumns.Add(new Export.ExcelGridTextColumn(Proxy.Language.Get("Lang.Memo"), "MEMO"));

                newColumns.Add(new Export.ExcelGridTextColumn(Proxy.Language.Get("Lang.CREATE_USER"), "CREATE_USER"));
                newColumns.Add(new Export.ExcelGridTextColumn(Proxy.Language.Get("Lang.Modifier"), "MODIFY_USER"));
                newColumns.Add(new Export.ExcelGridTextColumn(Proxy.Language.Get("Lang.MODIFY_DATE"), "MODIFY_DATE"));

                newColumns.Add(new Export.ExcelGridTextColumn(Proxy.Language.Get("Lang.Source"), "SOURCE"));
                newColumns.Add(new Export.ExcelGridTextColumn(Proxy.Language.Get("Lang.ServiceProvider"), "PROVIDER"));
                newColumns.Add(new Export.ExcelGridTextColumn(Proxy.Language.Get("Lang.ShippingNumber"), "SHIPPING_NUM"));
                newColumns.Add(new Export.ExcelGridTextColumn(Proxy.Language.Get("Lang.TransshipmentMode"), "TRANSPORT_MODE"));
                newColumns.Add(new Export.ExcelGridTextColumn(Proxy.Language.Get("Lang.TransshipmentNumber"), "TRANSPORT_NUM"));
                newColumns.Add(new Export.ExcelGridTextColumn(Proxy.Language.Get("Lang.TransshipmentParameters"), "TRANSPORT_PARAM"));
                //增加客户服务、结算客户、操作人等字段
                newColumns.Add(new Export.ExcelGridTextColumn(Proxy.Language.Get("Lang.ClientName"), "CLI_NAME"));
                newColumns.Add(new Export.ExcelGridTextColumn(Proxy.Language.Get("Lang.CustomerService1"), "SERVICE_USER_NAME"));
                newColumns.Add(new Export.ExcelGridTextColumn(Proxy.Language.Get("Lang.Settler"), "SETTLER_NAME"));
                newColumns.Add(new Export.ExcelGridTextColumn(Proxy.Language.Get("Lang.HandlePerson"), "MANAGER_NAME"));
                newColumns.Add(new Export.ExcelGridTextColumn(Proxy.Language.Get("Lang.IsTransfered"), "FSTATUS"));
                newColumns.Add(new Export.ExcelGridTextColumn(Proxy.Language.Get("Lang.ReturnValue"), "FMEMO"));
                newColumns.Add(new Export.ExcelGridTextColumn(Proxy.Language.Get("Lang.LastUpdateTime"), "TRACK_TIME"));
                newColumns.Add(new Export.ExcelGridTextColumn(Proxy.Language.Get("Lang.LatestTrackSource"), "TRACK_SOURCE"));
                newColumns.Add(new Export.ExcelGridTextColumn(Proxy.Language.Get("Lang.LastUpdatedLocation"), "TRACK_PLACE"));
                newColumns.Add(new Export.ExcelGridTextColumn(Proxy.Language.Get("Lang.LatestTrackInformation"), "TRACK_INFO"));
            }

            // The export window opens modelessly with the live DataList rather than a copy.
            Controls.ExportWindow editWindow = new Controls.ExportWindow();
            (editWindow.DataContext as Controls.ViewModels.ExportViewModel).DataSouce = DataList;
            (editWindow.DataContext as Controls.ViewModels.ExportViewModel).Columns = newColumns;
            (editWindow.DataContext as Controls.ViewModels.ExportViewModel).Name = Proxy.Language.Get("Lang.TrackManage");
            editWindow.Show();
        }

        /// <summary>
        /// 移除选中(IsSelected=TRUE)的数据
        /// </summary>
        private void RemoveSelectedItem()
        {
            // Any row whose IsSelected value does not parse as a boolean makes bool.Parse throw.
            // The catch then shows that message, and no rows are removed.
            try
            {
                if (DataList == null)
                {
                    MessageBox.Show(Proxy.Language.Get("Lang.PleaseCheckTheSata"));
                    return;
                }
                // ToList materializes the matches before the loop, because removing rows from the
                // table while enumerating it would throw.
                foreach (DataRow row in DataList.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).ToList())
                {
                    DataList.Rows.Remove(row);
                }
                // Assigning the table to itself only raises PropertyChanged, which makes the bound
                // grid re-read the rows that are left.
                DataList = DataList;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        public void SaveSelected()
        {
            try
            {
                if (DataList == null)
                {
                    MessageBox.Show(Proxy.Language.Get("Lang.PleaseCheckTheSata"));
                    return;
                }
                // Stashes the checked rows in SaveData, so Return can bring them back after the
                // list has been re-queried or trimmed.
                List<DataRow> list = DataList.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).ToList();
                DataTable table = new DataTable();
                // Clone copies only the schema, so ItemArray can add each checked row's values as
                // a new, detached row. Zero checked rows give an empty table.
                table = DataList.Clone();
                foreach (var c in list)
                {
                    table.Rows.Add(c.ItemArray);
                }
                // Going through the setter shows the check-box column when the stash holds any
                // rows.
                SaveData = table;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        public void Return()
        {
            try
            {
                // If SaveSelected has never run, SaveData is null and the list becomes empty.
                // Otherwise DataList and SaveData now point to the same table until the next query
                // replaces DataList.
                DataList = SaveData;
                Visible = "Collapsed";
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);

            }
        }
        /// <summary>
        /// Same copy as SaveSelected, but the result replaces DataList, so the grid keeps only the
        /// checked rows. The copies still carry their IsSelected values.
        /// </summary>
        private void KeepSelectedItem()
        {
            try
            {
                if (DataList == null) 
                {
                    MessageBox.Show(Proxy.Language.Get("Lang.PleaseCheckTheSata"));
                    return;
                }
                List<DataRow> list = DataList.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).ToList();
                DataTable table = new DataTable();
                table = DataList.Clone();
                foreach (var c in list)
                {
                    table.Rows.Add(c.ItemArray);
                }
                DataList = table;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// ClientName changes only when the dialog returns true. A cancelled dialog keeps the
        /// previous filter.
        /// </summary>
        public void Client()
        {
            var window = new ClientSelectWindow();
            if (window.ShowDialog() == true)
            {
                ClientName = window.ClientName;
            }
        }
        private void Loaded()
        {
        }
        /// <summary>
        /// Built fresh by each Query call. The background query reads it later, so its order must
        /// match the order of the "?" placeholders in the WHERE fragment.
        /// </summary>
        private List<object> parameters;

        /// <summary>
        /// Type "1" starts a new result set and replaces DataList, type "2" fetches the next block
        /// and appends it, and any other value keeps the paging bounds. Each filter that is set
        /// appends one AND condition and pushes its values in the same order as its placeholders.
        /// </summary>
        private void Query(string type)
        {
            try
            {
                string statusString = "";
                string sqlWhere = "";
                parameters = new List<object>();
                // Users holding this permission see only clients managed by their own login name.
                // Because this adds a condition, the 30-day default further down never applies to
                // them.
                if (UserPermition.HasPermition("SendInTrackData"))
                {
                    sqlWhere += " and  cli.MANAGER_NAME= ? ";
                    parameters.Add(Proxy.Environmental.Name);
                }
                if (!string.IsNullOrEmpty(ClientName))
                {
                    // The value is concatenated inside the SQL, so it matches any client name
                    // containing the text.
                    sqlWhere += " and cli.name like '%'||?||'%'";
                    parameters.Add(ClientName);
                }
                if (!string.IsNullOrEmpty(SKU))
                {
                    // SKQ.SKUQ is the "SKU=qty," list of the order, so the text matches any order
                    // whose list contains it anywhere, including inside a longer SKU.
                    sqlWhere += " and SKQ.SKUQ like '%'||?||'%' ";
                    parameters.Add(SKU);
                }
                if (!string.IsNullOrEmpty(Warehouse))
                {
                    sqlWhere += " and i.WAREHOUSE_ID = ? ";
                    parameters.Add(Warehouse);
                }
                if (DataStatus != null)
                {
                    var ds = DataStatus.Where(i => i.IsSelected).Select(i => i.Value).ToList();
                    // The status filter applies only if at least one entry is checked and none of
                    // the checked entries has a null value. Checking a null-valued entry turns off
                    // status filtering altogether.
                    if (ds.Count > 0 && !ds.Contains(null))
                    {
                        string statusString2 = "";
                        foreach (var s in ds)
                        {
                            parameters.Add(s);
                            statusString2 += $",?";
                        }
                        if (!statusString2.Contains(Proxy.Language.Get("Lang.None")))
                        {
                            sqlWhere += $"and i.status  in ({statusString2.Substring(1)}) ";
                        }
                    }
                }
                // Dates are compared as yyyy-MM-dd strings. With both dates set, creation days
                // from start through end are included on both sides.
                if (StartTime != null && EndTime != null)
                {
                    parameters.Add(StartTime?.ToString("yyyy-MM-dd"));
                    sqlWhere += " and to_char(i.CREATE_DATE,'yyyy-MM-dd') >= ?";
                    parameters.Add(EndTime?.ToString("yyyy-MM-dd"));
                    sqlWhere += " and to_char(i.CREATE_DATE,'yyyy-MM-dd') <= ?";
                }
                else if (EndTime != null || StartTime != null)
                {
                    // With only one date set, only orders created on exactly that day match.
                    parameters.Add((EndTime ?? StartTime)?.ToString("yyyy-MM-dd"));
                    sqlWhere += " and to_char(i.CREATE_DATE,'yyyy-MM-dd') = ? ";
                }

                    // This condition limits results by the forwarding status of the order.
                    if (IsDelivered != null)
                    {
                        // A value of 1 keeps orders whose latest forward row is SUCCESS. Any other
                        // non-null value keeps orders with no forward row or with a different
                        // status.
                        if (IsDelivered.Equals(1))
                        {
                            sqlWhere += " and nvl(f.STATUS,'') = 'SUCCESS'";
                        }
                        else
                        {
                            sqlWhere += " and (f.STATUS is null or f.STATUS <> 'SUCCESS')";
                        }
                    }
                    if (!string.IsNullOrWhiteSpace(WaybillNum))
                    {
                        List<string> waybillNums = new List<string>();
                        // Each line of the waybill box is trimmed and blank lines are dropped. The
                        // remaining numbers are then checked against the order's transport and
                        // shipping numbers.
                        foreach (var s in Regex.Split(WaybillNum.ToString(), @"\r\n|\r", RegexOptions.IgnoreCase))
                        {
                            if (!s.ToString().Trim().Equals(""))
                            {
                                var da = s.ToString().Trim();
                                waybillNums.Add(da);
                            }
                        }
                        // Each BuildInClause call appends its own copy of the values to parameters
                        // when it is called. The three groups of placeholders therefore line up
                        // with the three groups of arguments in the same order.
                        sqlWhere += $"and ({BuildInClause(waybillNums, " i.transport_num ", parameters)} or {BuildInClause(waybillNums, " i.shipping_num ", parameters)} or {BuildInClause(waybillNums, " i.transport_num ", parameters)})";
                    }
                    if (!string.IsNullOrEmpty(Depot))
                    {
                        sqlWhere += " and i.depot_code = ? ";
                        parameters.Add(Depot);
                    }
                    if (!string.IsNullOrEmpty(HandlePerson))
                    {
                        sqlWhere += " and  cli.MANAGER_NAME= ? ";
                        parameters.Add(HandlePerson);
                    }
                // With no filter at all, only orders created within the last 30 days are returned,
                // so an empty search does not load the whole table.
                if (sqlWhere == "")
                {
                    sqlWhere += $" AND TRUNC(i.CREATE_DATE)>SYSDATE-30 ";
                }
                switch (type)
                {
                    case "1":
                        // A fresh query resets the paging bounds from PageCount, which is 0 unless
                        // the view sets it.
                        PageArgument.RowsStart = PageCount;           //改变内部当前页计数
                        PageArgument.RowsEnd = 0;
                        break;
                    case "2":
                        // The old start becomes the new end, and the start moves 5000 further on.
                        // With a start of 5000, the next block gets an end of 5000 and a start of
                        // 10000.
                        PageArgument.RowsEnd = PageArgument.RowsStart; //尾页（头前增加数）
                        PageArgument.RowsStart += 5000;           //头页头部增加数（一般为当前页显示数）
                        break;
                    default:
                        break;
                }
                // The WHERE fragment and ORDER BY fill the base text first. The result then goes
                // to SqlUtils.ConvertSql together with the current paging bounds.
                QuerySql = string.Format(SqlUtils.ConvertSql(string.Format(BaseSql, sqlWhere, BaseSqlOrder), PageArgument.RowsStart, PageArgument.RowsEnd));
                if (!string.IsNullOrEmpty(QuerySql))
                {
                    BackgroundWorker bg = new BackgroundWorker();
                    // If the database call throws, the message is shown and e.Result stays null.
                    // The completion handler then skips the table update and only reports an empty
                    // list if DataList has no rows.
                    bg.DoWork += delegate (object sender, DoWorkEventArgs e)
                    {
                        try
                        {
                            IsLoading = true;
                            // IsSelectedDefaultFalse is passed so the result table carries the
                            // IsSelected column that the selection commands parse.
                            DataTable ds = DataRequest.Query(QuerySql, parameters.ToArray(), DataColumnUtils.IsSelectedDefaultFalse, true);
                            e.Result = ds;
                        }
                        catch (Exception s)
                        {
                            MessageBox.Show(s.Message);
                        }
                    };
                    bg.RunWorkerCompleted += delegate (object sender, RunWorkerCompletedEventArgs e)
                    {
                        DataTable t = (DataTable)e.Result;
                        if (t != null)
                        {
                            // The old table is cleared before the swap so that any view still
                            // holding it empties too. For type "2" the new block is copied row by
                            // row into the existing DataList.
                            if (type == "1")
                            {
                                DataList?.Clear();
                                DataList = t;
                            }
                            if (type == "2")
                            {
                                foreach (DataRow row in t.Rows)
                                {
                                    DataList.Rows.Add(row.ItemArray);
                                }
                            }
                            // TotalCount counts the rows currently held, so after an append it
                            // includes every block loaded so far.
                            TotalCount = DataList.Rows.Count;
                        }
                        if (DataList == null || DataList.Rows.Count == 0)
                        {
                            Toast.Show(Proxy.Language.Get("Lang.QueryEmpty"));
                        }
                        IsLoading = false;
                    };
                    bg.RunWorkerAsync();
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Splits values into groups of at most 1000 placeholders joined by OR, since Oracle
        /// rejects IN lists with more than 1000 items. With 2500 values this gives three groups of
        /// 1000, 1000 and 500, and the values are added to args in that order. An empty list yields
        /// "()".
        /// </summary>
        private static string BuildInClause(List<string> values, string column, List<object> args)
        {
            var parts = new List<string>();
            for (int i = 0; i < values.Count; i += 1000)
            {
                var chunk = values.Skip(i).Take(1000).ToList();
                parts.Add($"{column} in ({string.Join(",", chunk.Select(v => "?"))})");
                args.AddRange(chunk);
            }
            return "(" + string.Join(" or ", parts) + ")";
        }
        /// <summary>
        /// BulkAdd prefills the bulk-add dialog and re-runs a fresh query if it returns true. Track
        /// opens the tracking dialog for the single checked order.
        /// </summary>
        private void Menu(string aOperType)
        {
            if (aOperType.Equals("BulkAdd"))
            {
                List<object> parameters = new List<object>();

                string waybillNum = "";
                // With no table loaded, the dialog opens with an empty waybill box.
                if (DataList != null)
                {
                    // The selected rows' SHIPPING_NUM values are passed to the bulk-add window as
                    // CRLF-separated lines, each one followed by a line break.
                    List<string> orders = DataList.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).Select(i => i["SHIPPING_NUM"].ToString()).ToList();
                    if (orders.Count > 0)
                    {
                        foreach (string or in orders)
                        {
                            waybillNum += or + "\r\n";
                        }
                    }
                }
                OrderTrackBulkAddWindow window = new OrderTrackBulkAddWindow();

                (window.DataContext as OrderTrackBulkAddViewModel).WaybillNum = waybillNum;

                if (window.ShowDialog() == true)
                {
                    Query("1");
                }
            }
            if (aOperType.Equals("Track"))
            {
                List<DataRow> selected = DataList?.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).ToList();
                // Exactly one row must be checked, and the id is read from that checked row.
                if (ValidateSelectData.ValidateOne(selected))
                {
                    // The dialog is modal, and the list is not re-queried after it closes.
                    int? Id = Converter.Convert<int?>(selected[0]["ID"]);
                    InboundOrderTrackingWindow inboundOrderTrackingWindow = new InboundOrderTrackingWindow();
                    (inboundOrderTrackingWindow.DataContext as Primary.ViewModels.WarehouseManage.InboundOrderTrackingViewModel).Id = Id;
                    inboundOrderTrackingWindow.ShowDialog();
                }
            }
        }
        private void UnLoaded()
        {
        }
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
        /// Re-reads one order and copies its values into every DataList row whose ID matches,
        /// leaving all other rows alone. A null id does nothing.
        /// </summary>
        private void RefreshRow(int? id)
        {
            if (id == null)
            {
                return;
            }
            // The regex removes the text from the first brace to the last on its line, which
            // strips both placeholders, so the inner query runs with no filters or ordering. A
            // leading RN column of 0 is added in front of the query's columns.
            DataTable DataTable = DataRequest.Query(string.Format(@"select 0 RN,t.* from
                                            ( {0} )t where t.ID={1} ", Regex.Replace(this.BaseSql, @"\{.*\}", ""), id), DataColumnUtils.IsSelectedDefaultTrue, true);
            DataRow row = DataTable?.Rows[0];
            // The row read back overwrites each match through ItemArray, so its columns must line
            // up with DataList's columns.
            DataList.Select(string.Format("[ID] = {0}", id)).ToList().ForEach((r) => r.ItemArray = row.ItemArray);
        }
        #endregion

        /// <summary>
        /// 菜单权限设置
        /// </summary>

        private void MenuInit()
        {
            // Both menu entries default to Collapsed in MenuPermition, and here they are always
            // switched on.
            Permition.BulkAddVisible = Visibility.Visible;
            Permition.TrackVisible = Visibility.Visible;
        }

        private MenuPermition _permition = new MenuPermition();
        public MenuPermition Permition
        {
            get
            {
                return _permition;
            }
            set
            {
                _permition = value;
                RaisePropertyChanged("Permition");
            }
        }

        /// <summary>
        /// Holds one bindable Visibility per context-menu entry so the view can show or hide each
        /// entry separately.
        /// </summary>
        public class MenuPermition : NotificationObject
        {
            private Visibility _bulkAddVisible = Visibility.Collapsed;
            public Visibility BulkAddVisible
            {
                get
                {
                    return _bulkAddVisible;
                }
                set
                {
                    _bulkAddVisible = value;
                    RaisePropertyChanged("BulkAddVisible");
                }
            }

            private Visibility _trackVisible = Visibility.Collapsed;
            public Visibility TrackVisible
            {
                get
                {
                    return _trackVisible;
                }
                set
                {
                    _trackVisible = value;
                    RaisePropertyChanged("TrackVisible");
                }
            }
        }

        #region 字段
        private DataTable _saveData;

        private int _pageCount;

        private string _warehouse;

        private DataTable _dataList;

        private DataRowView _row;

        int? _selectedIndex;

        private string _selectionFormat;

        private string BaseSql;
        private string BaseSqlOrder;

        /// <summary>
        /// Null counts as a third state for the view, but Query only ever sets true or false.
        /// </summary>
        private bool? _isLoading = false;

        private string _ClientName;
        private DateTime? _startTime;
        private DateTime? _endTime;
        private string _stagnationDay;

        private string parameter;
        #endregion

        #region 变量
        private int _totalCount;
        public int TotalCount
        {
            get
            {
                return _totalCount;
            }
            set
            {
                _totalCount = value;
                RaisePropertyChanged("TotalCount");
            }
        }
        private string _querySql;
        /// <summary>
        /// Keeps the last SQL text that was run, after paging conversion. The background worker
        /// reads it from this property, not from a local copy.
        /// </summary>
        public string QuerySql
        {
            get
            {
                return _querySql;
            }
            set
            {
                _querySql = value;
                RaisePropertyChanged("QuerySql");
            }
        }


        #endregion
    }
}
