/*
 * Runs the outbound-order search screen: filter properties become extra WHERE text and an ordered
 * list of positional values, and these are merged into BaseSql. A BackgroundWorker runs a count
 * query and then one rownum-bounded page of that SQL, and the resulting table is put in DataList.
 * The DataList setter keeps the money, weight and order totals in step with whatever table is
 * shown. The keep, remove, save and return commands and the context-menu actions all work on rows
 * whose IsSelected column parses as true. The shared parameters list is filled by Query and
 * BuildInClause in the same order the markers appear, and it is then read again by GetTotalPage
 * and by the page query on the worker thread.
 */
using System;
using System.Windows;
using System.ComponentModel;
using System.Data;
using System.Text;
using System.Windows.Controls;
using Core.Proxy;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Primary.Ext;
using Primary.Models;
using Export;
using Primary.Utils;
using Primary.Views;
using Controls;
using System.Collections.Generic;
using System.Linq;
using Primary.Views.WarehouseManage;
using Controls.ViewModels;
using Primary.Models.Settings;
using System.Text.RegularExpressions;
using Primary.Views.WIN;
using Newtonsoft.Json;
using Primary.Data;
using Primary.ViewModels.FinanceManage;
using BRIVABEX.Models.Settings;
using Column = BRIVABEX.Models.Column;

namespace Primary.ViewModels.WarehouseManage
{
    /// <summary>
    /// View model for the outbound-order query screen. Filters are assembled into one Oracle query
    /// with positional "?" markers, which is then paged, and the selection-based menu actions work
    /// on the loaded rows.
    /// </summary>
    class OutBoundRecordQueryPageViewModelOld : NotificationObject
    {
        /// <summary>
        /// Menu item visibility for the signed-in user. Cancel, recalculate, forward and modify
        /// start collapsed.
        /// </summary>
        public class MenuPermition : NotificationObject
        {
            /// <summary>
            /// Each backing field starts collapsed, and each setter raises a change notification
            /// under its property's own name. A bound menu item therefore shows as soon as MenuInit
            /// switches its flag.
            /// </summary>
            private Visibility _cancelVisible = Visibility.Collapsed;
            public Visibility CancelVisible
            {
                get
                {
                    return _cancelVisible;
                }
                set
                {
                    _cancelVisible = value;
                    this.RaisePropertyChanged("CancelVisible");
                }
            }
            private Visibility _reCalVisible = Visibility.Collapsed;
            public Visibility ReCalVisible
            {
                get
                {
                    return _reCalVisible;
                }
                set
                {
                    _reCalVisible = value;
                    this.RaisePropertyChanged("ReCalVisible");
                }
            }
            private Visibility _forwardToVisible = Visibility.Collapsed;
            public Visibility ForwardToVisible
            {
                get
                {
                    return _forwardToVisible;
                }
                set
                {
                    _forwardToVisible = value;
                    this.RaisePropertyChanged("ForwardToVisible");
                }
            }
            /// <summary>
            /// Backs ModVisible, which MenuInit shows for the "SendoutMod" key and which covers the
            /// same "Mod" action that a row double-click runs.
            /// </summary>
            private Visibility _modVisibleVisibility = Visibility.Collapsed;
            public Visibility ModVisible
            {
                get
                {
                    return _modVisibleVisibility;
                }

                set
                {
                    _modVisibleVisibility = value;
                    RaisePropertyChanged("ModVisible");
                }
            }
        }

        /// <summary>
        /// Wires every command to its handler, fills the status and channel choice lists, creates
        /// the paging commands and applies menu permissions. Finally it stores the SQL template and
        /// its ORDER BY, which Query and RefreshRow format later.
        /// </summary>
        public OutBoundRecordQueryPageViewModelOld()
        {
            ExportsCommand = new DelegateCommand<DataGrid>(this.Export);
            RemoveSelectedItemCommand = new DelegateCommand(RemoveSelectedItem);
            KeepSelectedItemCommand = new DelegateCommand(KeepSelectedItem);
            ForwardingHistoryCommand = new DelegateCommand(ForwardingHistory);
            SaveSelectedCommand = new DelegateCommand(SaveSelected);
            ReturnCommand = new DelegateCommand(Return);
            LoadedCommand = new DelegateCommand(this.Loaded);
            ClientCommand = new DelegateCommand(this.Client);
            UnLoadedCommand = new DelegateCommand(this.UnLoaded);
            RefreshCommand = new DelegateCommand(this.Refresh);
            // Starting a new search from page 1 keeps the offset within the new result when the
            // filters shrink it. Refresh, by contrast, reruns on the current page.
            QueryCommand = new DelegateCommand(() => { CurrentPage = 1; this.Query(); });
            ClearCommand = new DelegateCommand(this.Clear);
            RowDoubleClickCommand = new DelegateCommand(this.RowDoubleClick);
            SearchAction = new Action<string>(this.Search);
            MenuCommand = new DelegateCommand<string>(this.Menu);
            // Optional providers are used for the status and channel lists. These are the lists
            // whose null-valued entry the query treats as no restriction.
            EnumProvider enumProvider = new EnumProvider();
            enumProvider.Optional = true;
            DataStatus = enumProvider.OutboundStatus;
            DynamicDataProvider dynamicDataProvider = new DynamicDataProvider();
            dynamicDataProvider.Optional = true;
            ChannelList = dynamicDataProvider.ChannelList;
            // Creates the four paging commands before the view binds to them. They all end in
            // Query, apart from the toast cases at either end.
            PagerCtor();

            // The Permition field initializer has already run before the constructor body, so
            // MenuInit can set flags on an existing object here.
            MenuInit();

            // Placeholders: {0} takes the forward-status filter, {1} the user filters and {2} the
            // ORDER BY. Every filter fragment begins with "and", so it attaches to the fixed
            // WHERE. The "?" markers are positional, so values must be added to parameters in the
            // same order the markers appear after formatting.
            BaseSql = @"
                        SELECT t.ID,
       t.WAYBILL_NUM,
       t.CLIENT_ID,
       t.DEPOT_CODE,
       t.SKU,
       detail.QUANTITY,
       nvl(t.AMOUNT,0) AMOUNT,
       t.SHIP_FEE,
       t.INSURANCE,
       t.OTHER_FEE,
       t.REFER_NO,
       t.MEMO,
       t.OPER_MEMO,
       t.CREATE_USER,
       t.CREATE_DATE,
       t.OUT_DATE,
       t.SIGN_DATE,
       t.MODIFY_USER,
       t.MODIFY_DATE,
       t.STATUS,
       t.memo1,
       t.memo2,
       t.memo3,
       t.memo4,
       t.memo5,
       t.RECEIVER_NAME,
       t.RECEIVER_ADDR,
       t.RECEIVER_CITY,
       t.RECEIVER_POSTCODE,
       t.RECEIVER_PROVINCE,
       t.RECEIVER_COUNTRY,
       t.RECEIVER_PHONE,
       t.RECEIVER_SMS,
       t.RECEIVER_IDNUMBER,
       t.RECEIVER_TAXNUMBER,
       t.INSURANED,
       t.MODEL_CODE,
       t.SOURCE,
       --t.ORDER_ID,
       t.TRANSFER_NUM,
       t.STATUS_PAYMENT,
       cli.name             CLI_NAME,
       cli.MANAGER_NAME,
       cli.Service_User_Name,
       cli.settler_name,
       cli.id               CLI_ID,
       m.ID                 M_ID,
       m.CODE,
       m.NAME,
       m.DEPOT_CODE         M_DEPOT_CODE,
       m.SERVICE_TYPE_ID,
       m.TRACKING_NETWORK,
       m.PRICE_LIST_ID,
       m.PUBLISHED,
       m.POSITION,
       m.STATUS      M_STATUS,
       m.MEMO        M_MEMO,
       m.CREATE_USER M_CREATE_USER,
       m.CREATE_DATE M_CREATE_DATE,
       m.MODIFY_USER M_MODIFY_USER,
       m.MODIFY_DATE M_MODIFY_DATE,
       f.status forwardstatus,
       f.memo forwardmemo,
       detail.all_weight,
        detail.SKUINFO,
        bill.POSTSTATUS,
        bill.PAYMENT_STATUS
  from T_SENDOUT_ORDER t,t_client cli,T_EXPRESS_MODEL m,(SELECT *
  FROM (select ss.status,
    ss.CLIENT_NUMBER, 
    ss.memo,row_number() over(partition by ss.client_number order by ss.id desc) rn
          from T_ORDER_FORWARD ss
         where 1 = 1)
 where rn = '1') f,
(select i.sendout_order_id,sum(i.quantity) quantity,sum(i.weight * i.quantity) all_weight,wm_concat(i.sku || '='||i.quantity) skuinfo from t_sendout_item i where i.status=1 group by i.sendout_order_id) detail,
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
                                                                end postStatus,
                                                               case b.payment_status
                                                                 when 0 then
                                                                  '未支付'
                                                                 when 1 then
                                                                  '已支付' end payment_status
                                                           from t_client_bill_item bi, t_client_bill b
                                                          where bi.bill_id = b.id /*and bi.type<>2*/) bill
 WHERE cli.id = t.client_id
and t.model_code = m.code
and t.WAYBILL_NUM = bill.WAYBILL_NUM(+)
and t.WAYBILL_NUM = f.CLIENT_NUMBER(+)
and t.id = detail.sendout_order_id(+)
{0}  {1} {2} ";
            // Newest IDs come first, and this fixed order is what keeps rownum pages from
            // overlapping. In BaseSql, f keeps the row with rn 1 per CLIENT_NUMBER by id
            // descending, so only the latest forward record is joined. The (+) outer joins keep
            // orders with no bill line, forward record or active item, and the plain joins to
            // t_client and T_EXPRESS_MODEL keep only orders with a matching client and model.
            // RefreshRow passes "" for the ORDER BY slot.
            BaseSqlOrder = " ORDER BY T.ID DESC";
        }

        /// <summary>
        /// Resets every filter. Channel and status checkbox selections in ChannelList and
        /// DataStatus are not reset here.
        /// </summary>
        private void Clear()
        {
            // Query treats "" and null alike as "no filter", through IsNullOrEmpty and
            // IsNullOrWhiteSpace, so after Clear the next search falls back to the recent-orders
            // default.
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
            // Only the filter fields change here. The grid keeps its current rows until a Query
            // runs.
            Toast.Show(Language.Get("Lang.DoneClear"));
        }

        public void Client()
        {
            // The selection dialog is modal, so the code waits here until the user closes it.
            ClientSelectWindow clientSelectWindow = new ClientSelectWindow();
            bool? dialogResult = clientSelectWindow.ShowDialog();
            // ClientName changes only when the dialog returns true. Cancelling keeps the previous
            // value.
            if (dialogResult == true)
            {
                // The chosen name is later matched with LIKE '%'||?||'%', so it also matches any
                // longer client name that contains it.
                ClientName = clientSelectWindow.ClientName;
            }
        }

        private void ForwardingHistory()
        {
            // Opens modally and passes no selection or filter from this screen.
            ForwardingHistoryPage forwardingHistoryPage = new ForwardingHistoryPage();
            forwardingHistoryPage.ShowDialog();
        }

        private void Loaded()
        {
        }

        /// <summary>
        /// Exports with the column layout saved for this grid's ColumnManager id. If no layout is
        /// saved, a fixed default column set is used.
        /// </summary>
        private void Export(DataGrid grid)
        {
            // A table that has columns but no rows gets past this check, so export still opens
            // with the column headers.
            if (DataList == null || DataList.Columns.Count == 0)
            {
                MessageBox.Show(Language.Get("Lang.Tips.DataRequired"));
                return;
            }
            // Reads the id that the view attaches to the grid through ColumnManager. It is null
            // when the grid has none, and then the default column set is used.
            string name = (string)grid.GetValue(ColumnManager.IdProperty);

            // The null check below covers the case where no settings object comes back.
            ColumnSettingModel all = SerializeUtils.Deserialize<ColumnSettingModel>();
            List<Column> cs = new List<Column>();
            if (all != null && name != null && all.Setting.ContainsKey(name))
            {
                // The saved layout is exported in its stored order. Headers are compared with the
                // current language's text, so only the state and depot headers get the converter
                // columns.
                cs = all.Setting[name];
            }
            List<ExcelGridTextColumn> list = new List<ExcelGridTextColumn>();
            foreach (Column c in cs)
            {
                // State and depot are exported as display text, the enum resource name and the
                // depot name, instead of raw codes. This happens both here and in the default set.
                if (c.Header.Equals(Language.Get("Lang.State")))
                {
                    list.Add(new ExcelGridTextColumn(Language.Get("Lang.State"), "STATUS", value => { return ResourceUtils.Enum("OutboundStatus", value); }));
                }
                else if (c.Header.Equals(Language.Get("Lang.Depot")))
                {
                    list.Add(new ExcelGridTextColumn(Language.Get("Lang.Depot"), "DEPOT_CODE", value => { return CommonUtils.GetDepotNameByCode(value.ToString()); }));
                }
                else
                {
                    // Any other saved column keeps its header and binding path and exports the raw
                    // cell value.
                    list.Add(new ExcelGridTextColumn(c.Header, c.Path));
                }
            }
            // No saved columns, or a grid without an id, falls through to this default set.
            if (list.Count.Equals(0))
            {
                list.Add(new ExcelGridTextColumn(Language.Get("Lang.WaybillNumber"), "WAYBILL_NUM"));
                list.Add(new ExcelGridTextColumn(Language.Get("Lang.State"), "STATUS", value => { return ResourceUtils.Enum("OutboundStatus", value); }));
                list.Add(new ExcelGridTextColumn(Language.Get("Lang.Depot"), "DEPOT_CODE", value => { return CommonUtils.GetDepotNameByCode(value.ToString()); }));
                list.Add(new ExcelGridTextColumn(Language.Get("Lang.Quantity"), "QUANTITY"));
                list.Add(new ExcelGridTextColumn(Language.Get("Lang.Weight"), "ALL_WEIGHT"));
                list.Add(new ExcelGridTextColumn(Language.Get("Lang.Money"), "AMOUNT"));
                list.Add(new ExcelGridTextColumn(Language.Get("Lang.ShipFee"), "SHIP_FEE"));
                list.Add(new ExcelGridTextColumn(Language.Get("Lang.Insuraned"), "INSURANCE"));
                list.Add(new ExcelGridTextColumn(Language.Get("Lang.OtherFee"), "OTHER_FEE"));
                list.Add(new ExcelGridTextColumn(Language.Get("Lang.ReferenceNo"), "REFER_NO"));
                list.Add(new ExcelGridTextColumn(Language.Get("Lang.Memo"), "MEMO"));
                list.Add(new ExcelGridTextColumn(Language.Get("Lang.OPER_MEMO"), "OPER_MEMO"));
                list.Add(new ExcelGridTextColumn(Language.Get("Lang.Memo1"), "MEMO1"));
                list.Add(new ExcelGridTextColumn(Language.Get("Lang.Memo2"), "MEMO2"));
                list.Add(new ExcelGridTextColumn(Language.Get("Lang.Memo3"), "MEMO3"));
                list.Add(new ExcelGridTextColumn(Language.Get("Lang.Memo4"), "MEMO4"));
                list.Add(new ExcelGridTextColumn(Language.Get("Lang.Memo5"), "MEMO5"));
                list.Add(new ExcelGridTextColumn(Language.Get("Lang.CREATE_USER"), "CREATE_USER"));
                list.Add(new ExcelGridTextColumn(Language.Get("Lang.CreationDate"), "CREATE_DATE"));
                list.Add(new ExcelGridTextColumn(Language.Get("Lang.OUT_DATE"), "OUT_DATE"));
                list.Add(new ExcelGridTextColumn(Language.Get("Lang.SIGN_DATE"), "SIGN_DATE"));
                list.Add(new ExcelGridTextColumn(Language.Get("Lang.Modifier"), "MODIFY_USER"));
                list.Add(new ExcelGridTextColumn(Language.Get("Lang.MODIFY_DATE"), "MODIFY_DATE"));
                list.Add(new ExcelGridTextColumn(Language.Get("Lang.CustomerService1"), "SERVICE_USER_NAME"));
                list.Add(new ExcelGridTextColumn(Language.Get("Lang.Settler"), "SETTLER_NAME"));
                list.Add(new ExcelGridTextColumn(Language.Get("Lang.ReceivePName"), "RECEIVER_NAME"));
                list.Add(new ExcelGridTextColumn(Language.Get("Lang.ReceiveAddress"), "RECEIVER_ADDR"));
                list.Add(new ExcelGridTextColumn(Language.Get("Lang.ReceiveCity"), "RECEIVER_CITY"));
                list.Add(new ExcelGridTextColumn(Language.Get("Lang.ReceivePostCode"), "RECEIVER_POSTCODE"));
                list.Add(new ExcelGridTextColumn(Language.Get("Lang.ReceiveProvince"), "RECEIVER_PROVINCE"));
                list.Add(new ExcelGridTextColumn(Language.Get("Lang.ReceiveCountry"), "RECEIVER_COUNTRY"));
                list.Add(new ExcelGridTextColumn(Language.Get("Lang.RECEIVER_PHONE"), "RECEIVER_PHONE"));
                list.Add(new ExcelGridTextColumn(Language.Get("Lang.ReceiverID"), "RECEIVER_IDNUMBER"));
                list.Add(new ExcelGridTextColumn(Language.Get("Lang.ReceiverTaxNumber"), "RECEIVER_TAXNUMBER"));
                list.Add(new ExcelGridTextColumn(Language.Get("Lang.ISINSURANED"), "INSURANED"));
                list.Add(new ExcelGridTextColumn(Language.Get("Lang.Source"), "SOURCE"));
                list.Add(new ExcelGridTextColumn(Language.Get("Lang.DispatchNum"), "TRANSFER_NUM"));

                list.Add(new ExcelGridTextColumn(Language.Get("Lang.ClientName"), "CLI_NAME"));
                list.Add(new ExcelGridTextColumn(Language.Get("Lang.HandlePerson"), "MANAGER_NAME"));
                list.Add(new ExcelGridTextColumn(Language.Get("Lang.Channel"), "NAME"));
                list.Add(new ExcelGridTextColumn(Language.Get("Lang.TrackingNetwork"), "TRACKING_NETWORK"));
                list.Add(new ExcelGridTextColumn(Language.Get("Lang.ForwardStatus"), "FORWARDSTATUS"));
                list.Add(new ExcelGridTextColumn(Language.Get("Lang.Info"), "FORWARDMEMO"));
            }

            // The export window is shown without blocking, so this method returns at once and the
            // grid stays usable.
            ExportWindow ew = new ExportWindow();
            (ew.DataContext as ExportViewModel).DataSouce = DataList;
            (ew.DataContext as ExportViewModel).Columns = list;
            (ew.DataContext as ExportViewModel).Name = Language.Get("Lang.OutBoundQuery");
            ew.Show();
        }

        /// <summary>
        /// Narrows the grid to the checked rows by copying them into a clone of the schema.
        /// Assigning DataList then recomputes the totals from the kept rows.
        /// </summary>
        private void KeepSelectedItem()
        {
            try
            {
                if (DataList == null)
                {
                    MessageBox.Show(Language.Get("Lang.PleaseCheckTheSata"));
                    return;
                }
                // Boolean.Parse needs "True" or "False" text in every row's IsSelected. A value
                // that does not parse throws, and the catch below shows its message.
                List<DataRow> rows = DataList.AsEnumerable().Where(i => Boolean.Parse(i["IsSelected"].ToString())).ToList();
                DataTable dataTable = new DataTable();
                // Clone copies only the columns, so the new table starts empty with the same
                // schema as DataList.
                dataTable = DataList.Clone();
                TotalMoney = 0;
                TatalWeight = 0;
                foreach (DataRow row in rows)
                {
                    // Rows are added through their value arrays because a DataRow that already
                    // belongs to DataList cannot be added to a second table.
                    dataTable.Rows.Add(row.ItemArray);
                    TotalMoney = TotalMoney + Converter.Convert<double?>(row["AMOUNT"].ToString());
                    TatalWeight = TatalWeight + Converter.Convert<double?>(row["ALL_WEIGHT"].ToString());
                }
                DataList = dataTable;
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        /// <summary>
        /// Drops the checked rows in place. The list is materialised first so that removing rows
        /// does not disturb the enumeration.
        /// </summary>
        private void RemoveSelectedItem()
        {
            try
            {
                if (DataList == null)
                {
                    MessageBox.Show(Language.Get("Lang.PleaseCheckTheSata"));
                    return;
                }
                // IsSelected must parse on every row, as in KeepSelectedItem. One bad value aborts
                // the whole removal before any row is touched.
                List<DataRow> rows = DataList.AsEnumerable().Where(i => Boolean.Parse(i["IsSelected"].ToString())).ToList();
                foreach (var row in rows)
                {
                    TotalMoney = TotalMoney - Converter.Convert<double?>(row["AMOUNT"].ToString());
                    TatalWeight = TatalWeight - Converter.Convert<double?>(row["ALL_WEIGHT"].ToString());
                    // DataRowCollection.Remove takes the row out of the table immediately, rather
                    // than marking it deleted.
                    DataList.Rows.Remove(row);
                    // Assigning the same table again runs the DataList setter, which recomputes
                    // all three totals from the rows still present and tells the grid to refresh.
                    // It does this once for each removed row.
                    DataList = DataList;
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        /// <summary>
        /// Copies the checked rows into SaveData without changing the grid. A non-empty copy makes
        /// the Return control visible.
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
                // Uses the same checked-row selection and parse rule as the keep and remove
                // commands.
                List<DataRow> rows = DataList.AsEnumerable().Where(i => Boolean.Parse(i["IsSelected"].ToString())).ToList();
                DataTable dataTable = new DataTable();
                dataTable = DataList.Clone();
                foreach (var row in rows)
                {
                    dataTable.Rows.Add(row.ItemArray);
                }
                // The copy holds its own rows, so a later keep or remove on DataList leaves
                // SaveData unchanged until Return.
                this.SaveData = dataTable;
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        /// <summary>
        /// Puts the saved rows back into the grid and hides the Return control.
        /// </summary>
        public void Return()
        {
            try
            {
                // DataList now refers to the SaveData table itself, so rows removed from the grid
                // afterwards also vanish from SaveData. If nothing was saved, DataList becomes
                // null and the totals become null.
                this.DataList = SaveData;
                Visible = "Collapsed";
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        /// <summary>
        /// Holds the visibility as text, "Collapsed" or "Visible". It is switched on by the
        /// SaveData setter and off by Return.
        /// </summary>
        private string _visible = "Collapsed";
        public string Visible
        {
            get
            {
                return this._visible;
            }
            set
            {
                this._visible = value;
                RaisePropertyChanged("visible");
            }
        }

        private DataTable _saveData;
        public DataTable SaveData
        {
            get
            {
                return this._saveData;
            }
            // Only a non-empty table switches Visible on. Assigning null or an empty table leaves
            // the current visibility as it is.
            set
            {
                this._saveData = value;
                if (_saveData != null && _saveData.Rows.Count > 0)
                {
                    // The field is written directly, and "Visible" is then raised by hand so that
                    // the change notification carries the property's name.
                    _visible = "Visible";
                    RaisePropertyChanged("Visible");
                }
                RaisePropertyChanged("SaveData");
            }
        }

        private void Query()
        {
            try
            {
                // strSql collects the user filters and strOrderSql the forward-status filter. The
                // two are kept apart because only strSql decides whether the 30-day default
                // applies.
                string strSql = "";
                string strOrderSql = "";
                // A fresh list on every run keeps values from the previous search out of the new
                // marker order. The worker thread later reads this same field.
                parameters = new List<object>();
                if (!String.IsNullOrEmpty(ClientName))
                {
                    // The client text goes in as a bound value, while the '%' wildcards are
                    // concatenated in SQL. Any % or _ the user types also acts as a LIKE wildcard.
                    strSql = strSql + " and cli.name like '%'||?||'%'";
                    parameters.Add(ClientName);
                }
                // A value of 1 keeps only orders whose latest forward record is SUCCESS. Any other
                // non-null value keeps the rest.
                if (IsDelivered != null)
                {
                    // Equals(1) boxes the literal and compares it with the nullable's value, so
                    // only exactly 1 takes this branch. For example, 0 and 2 both go to the else
                    // branch.
                    if (IsDelivered.Equals(1))
                    {
                        strOrderSql = strOrderSql + " and nvl(f.STATUS,'') = 'SUCCESS'";
                    }
                    else
                    {
                        // An order with no forward record gets a null f.STATUS from the outer
                        // join, so it counts as not delivered here.
                        strOrderSql = strOrderSql + " and (f.STATUS is null or f.STATUS <> 'SUCCESS')";
                    }
                }
                if (StartTime != null)
                {
                    // The date is written as invariant yyyy-MM-dd text, to match the 'yyyy-MM-dd'
                    // mask. Both bounds compare trunc(create_date), so the end day is included in
                    // full.
                    string dateTime = StartTime.Value.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                    // The date goes into the SQL text rather than into parameters, so it does not
                    // shift the positions of the "?" markers. Only the day is kept, and any time
                    // of day in StartTime is ignored.
                    string Time = "TO_DATE(" + "'" + dateTime + "'" + "," + "'yyyy-MM-dd')";
                    strSql += string.Format(" AND trunc(t.create_date)>={0}", Time);
                }
                if (EndTime != null)
                {
                    string dateTime = EndTime.Value.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                    string Time = "TO_DATE(" + "'" + dateTime + "'" + "," + "'yyyy-MM-dd')";
                    // A row created at any time on the EndTime day passes, because trunc removes
                    // its time before the comparison.
                    strSql += string.Format(" AND trunc(t.create_date)<={0}", Time);
                }
                //查询SKU
                List<string> skuList = new List<string>();
                // Input is one value per line, split on CRLF. Blank and whitespace-only lines are
                // dropped, and each value is trimmed.
                if (!string.IsNullOrWhiteSpace(SKU))
                {
                    // Only CRLF separates values. Values separated by a bare "\n" or by spaces
                    // stay together as one value after trimming.
                    foreach (var s in Regex.Split(SKU, "\r\n", RegexOptions.IgnoreCase))
                    {
                        if (!s.ToString().Trim().Equals(""))
                        {
                            var skuName = s.ToString().Trim();
                            skuList.Add(skuName);
                        }
                    }
                    // EXISTS matches an order once even when several of its items have a listed
                    // SKU. This check does not look at item status, unlike the detail subquery.
                    strSql += string.Format(" and exists(select null from t_sendout_item i where i.sendout_order_id = t.id and ({0}) ) ", BuildInClause(skuList, " i.sku "));
                }
                //查询运单号
                List<string> wayBillList = new List<string>();
                if (!string.IsNullOrWhiteSpace(WaybillNumber))
                {
                    // Same splitting and trimming as the SKU list. One number per CRLF line.
                    foreach (var w in Regex.Split(WaybillNumber, "\r\n", RegexOptions.IgnoreCase))
                    {
                        if (!w.ToString().Trim().Equals(""))
                        {
                            var wayBillName = w.ToString().Trim();
                            wayBillList.Add(wayBillName);
                        }
                    }
                    // BuildInClause runs three times on the same list, adding the values to
                    // parameters three times. The order WAYBILL_NUM, TRANSFER_NUM, REFER_NO must
                    // match the order of the three groups in the text. A typed number matches any
                    // of the three columns.
                    strSql += string.Format("and ({0} or {1} or {2} )", BuildInClause(wayBillList, " t.WAYBILL_NUM "), BuildInClause(wayBillList, " t.TRANSFER_NUM "), BuildInClause(wayBillList, " t.REFER_NO "));
                }
                if (!String.IsNullOrEmpty(Depot))
                {
                    // Compares against the depot of the order's express model (m.DEPOT_CODE), not
                    // the order's own DEPOT_CODE column.
                    strSql = strSql + " and m.DEPOT_CODE = ? ";
                    parameters.Add(Depot);
                }
                if (ChannelList != null)
                {
                    // Each selected entry's Value is a model code compared with m.code. Entries
                    // whose IsSelected is false or null are ignored.
                    List<string> channels = ChannelList.Where(i => i.IsSelected == true).Select(i => i.Value).ToList();
                    // A null Value among the selected entries means no channel restriction is
                    // applied.
                    if (channels.Count > 0 && !channels.Contains(null))
                    {
                        string channelWhere = "";
                        foreach (var model in channels)
                        {
                            // One bound value and one marker are added per channel. For example,
                            // two channels give ",?,?", and Substring(1) turns that into "?,?".
                            parameters.Add(model);
                            channelWhere = channelWhere + ",?";
                        }
                        if (!channelWhere.Contains(Language.Get("Lang.None")))
                        {
                            strSql = strSql + string.Format("and m.code in ({0}) ", channelWhere.Substring(1));
                        }
                    }
                }
                if (!String.IsNullOrEmpty(HandlePerson))
                {
                    // This is an exact match on the client's manager name, not a LIKE. A partial
                    // name therefore finds nothing.
                    strSql = strSql + " and  cli.MANAGER_NAME= ? ";
                    parameters.Add(HandlePerson);
                }
                if (DataStatus != null)
                {
                    // Same rule as channels: selecting an entry with a null Value turns the status
                    // filter off.
                    List<int?> ints = DataStatus.Where(i => i.IsSelected == true).Select(i => i.Value).ToList();
                    if (ints.Count > 0)
                    {
                        if (!ints.Contains(null))
                        {
                            string intWhere = "";
                            foreach (var temp in ints)
                            {
                                // The status values are added as int? objects, one for each marker
                                // in the IN list, in the order they appear in DataStatus.
                                parameters.Add(temp);
                                intWhere = intWhere + ",?";
                            }
                            if (!intWhere.Contains(Language.Get("Lang.None")))
                            {
                                strSql = strSql + string.Format("and t.STATUS in ({0}) ", intWhere.Substring(1));
                            }
                        }
                    }
                }
                // With no user filter at all, the query is limited to orders created in the last
                // 30 days rather than scanning the whole table. The forward-status filter does not
                // count here, because it lives in strOrderSql.
                if (strSql == "")
                {
                    // Counting today, this is 30 calendar days. For example, run at 10:00, an
                    // order from exactly 30 days ago truncates to midnight, which is not later
                    // than SYSDATE-30 at 10:00, so that day drops out.
                    strSql += string.Format(" AND TRUNC(T.CREATE_DATE)>SYSDATE-30 ");
                }

                // strOrderSql adds no parameters, so placing it before strSql keeps the parameter
                // order aligned with the markers.
                QuerySql = string.Format(BaseSql, strOrderSql, strSql, BaseSqlOrder);

                if (!string.IsNullOrEmpty(QuerySql))
                {
                    // The count and page queries run off the UI thread. If they throw, e.Result
                    // stays null, so DataList becomes null and the empty-result toast appears.
                    DataList?.Clear();
                    // A new worker is made for each search. Its completed event is raised on the
                    // thread that started it when that thread has a WPF dispatcher, so DataList is
                    // assigned there.
                    BackgroundWorker backgroundWorker = new BackgroundWorker();
                    backgroundWorker.DoWork += (object sender, DoWorkEventArgs e) =>
                    {
                        try
                        {
                            IsLoading = true;
                            // GetPageSql also runs the count query, which sets TotalPage and
                            // TotalCount before this page is fetched. Both use the same parameters
                            // list built above.
                            DataTable dataTable = DataRequest.Query(GetPageSql(), parameters.ToArray(), DataColumnUtils.IsSelectedDefaultFalse, true);
                            e.Result = dataTable;
                        }
                        catch (Exception exception)
                        {
                            MessageBox.Show(exception.Message);
                        }
                    };
                    backgroundWorker.RunWorkerCompleted += (object sender, RunWorkerCompletedEventArgs e) =>
                    {
                        DataList = (DataTable)e.Result;
                        if (DataList == null || DataList.Rows.Count == 0)
                        {
                            Toast.Show(Language.Get("Lang.QueryEmpty"));
                        }
                        // The completed handler runs whether or not DoWork threw, so the loading
                        // flag is always cleared.
                        IsLoading = false;
                    };
                    // RunWorkerAsync returns at once. Query finishes before the rows arrive, so
                    // code running straight after it cannot rely on DataList being filled.
                    backgroundWorker.RunWorkerAsync();
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        /// <summary>
        /// Oracle rejects an IN list longer than 1000 expressions, so values are split into groups
        /// of at most 1000 joined with "or". For example, 2500 values give three groups of 1000,
        /// 1000 and 500 markers. The values are appended to parameters here, so call this in the
        /// order its text is placed in the SQL.
        /// </summary>
        private string BuildInClause(List<string> values, string column)
        {
            List<string> groups = new List<string>();
            // Steps through the values in slices of 1000. An empty list gives no groups and
            // returns "".
            for (int start = 0; start < values.Count; start += 1000)
            {
                List<string> chunk = values.Skip(start).Take(1000).ToList();
                parameters.AddRange(chunk);
                // For example, three values with column " i.sku " give " i.sku  in (?,?,?)".
                groups.Add(column + " in (" + string.Join(",", chunk.Select(v => "?")) + ")");
            }
            return string.Join(" or ", groups);
        }

        /// <summary>
        /// Dispatches the context-menu actions by name. Each branch reads the IsSelected column
        /// that the query adds to every row.
        /// </summary>
        private void Menu(string aOperType)
        {
            // Each action is a separate if, but the name can equal only one literal, so at most
            // one branch runs. Any other name does nothing.
            if (aOperType.Equals("ForwardTo"))
            {
                try
                {
                    // Orders are sent by WAYBILL_NUM, each wrapped as {"value": number}, for
                    // example [{"value":"A1"},{"value":"B2"}].
                    List<string> idList = DataList.AsEnumerable().Where(i => Boolean.Parse(i["IsSelected"].ToString())).Select(i => i["WAYBILL_NUM"].ToString()).ToList();
                    // With no checked rows nothing is sent and no message appears.
                    if (idList.Count > 0)
                    {
                        List<object> parames = new List<object>();
                        try
                        {
                            // Menu runs on the calling thread, and the Post returns its result
                            // directly, so the screen waits for the batch call to finish.
                            IsLoading = true;
                            foreach (string item in idList)
                            {
                                var str = new
                                {
                                    value = item,
                                };
                                parames.Add(str);
                            }
                            string data = JsonConvert.SerializeObject(parames);
                            // Timeout of 600000 ms, which is 10 minutes, for the batch call. On a
                            // non-success status, each entry in errorList is listed as
                            // target:message on its own line.
                            var result = DataRequest.Post<BatchResult>(string.Format("/wlms/sendout/transit"), data, 600000);
                            if (result.Status != "success")
                            {
                                string errMsg = "";
                                foreach (var item in result.Data.errorList)
                                {
                                    errMsg = errMsg + item.target + ":" + item.message + "\r\n";
                                }
                                MessageUtils.ShowText(Language.Get("Lang.SendToDepotFailed"), errMsg);

                            }
                            else
                            {
                                // A successful send does not reload the grid, so the
                                // forward-status columns show old values until the next Query.
                                MessageBox.Show(Language.Get("Lang.SendSuccess"));
                            }
                            IsLoading = false;
                        }
                        catch (Exception e)
                        {
                            IsLoading = false;
                            MessageBox.Show("Exception:" + e.Message);
                            return;
                        }
                    }
                }
                catch (Exception e)
                {
                    MessageBox.Show("Exception:" + e.Message);
                }
            }
            if (aOperType.Equals("Mod"))
            {
                try
                {
                    // The null-conditional covers an empty screen: a null DataList leaves idList
                    // null, which the check below handles like a wrong count.
                    List<string> idList = DataList?.AsEnumerable().Where(i => Boolean.Parse(i["IsSelected"].ToString())).Select(i => i["WAYBILL_NUM"].ToString()).ToList();
                    // Editing needs exactly one checked row. Zero or several checked rows show a
                    // message and stop.
                    if (idList == null || idList.Count != 1)
                    {
                        MessageBox.Show(Language.Get("Lang.OnlyOneCanBeSelected"));
                        return;
                    }
                    // The row is reloaded from the database before editing so the editor starts
                    // from current values. It is reloaded again only when the dialog returns true.
                    DataRowView checkedRow = DataList.DefaultView.Cast<DataRowView>().First(i => Boolean.Parse(i["IsSelected"].ToString()));
                    RefreshRow(Converter.Convert<int?>(checkedRow["ID"]));

                    OutBoundRecordEditWindow outBoundRecordEditWindow = new OutBoundRecordEditWindow();
                    (outBoundRecordEditWindow.DataContext as OutboundRecordEditViewModel).Row = checkedRow;
                    outBoundRecordEditWindow.ShowDialog();
                    // DialogResult is read after the modal dialog closes. A cancelled edit
                    // therefore leaves the row as it was reloaded before editing.
                    if (outBoundRecordEditWindow.DialogResult == true)
                    {
                        RefreshRow(Converter.Convert<int?>(checkedRow["ID"]));
                    }
                }
                catch (Exception e)
                {
                    MessageBox.Show("Exception:" + e.Message);
                }
            }
            if (aOperType.Equals("ReCal"))
            {
                try
                {
                    StringBuilder stringBuilder = new StringBuilder();
                    if (DataList != null)
                    {
                        // Builds a comma-separated ID list, for example "12,15,20". IDs that fail
                        // to convert are skipped and the trailing comma is removed. An empty
                        // result stops with a message.
                        foreach (var id in DataList.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).Select(i => i["ID"]).ToList())
                        {
                            // IDs are converted one by one, so a row whose ID does not convert is
                            // left out and the rest still go through.
                            int? temp = Converter.Convert<int?>(id);
                            if (temp != null)
                            {
                                stringBuilder.Append(temp + ",");
                            }
                        }
                        if (stringBuilder.Length > 0)
                        {
                            stringBuilder.Remove(stringBuilder.Length - 1, 1);
                        }
                    }

                    if (stringBuilder.Length == 0)
                    {
                        MessageBox.Show(Language.Get("Lang.PleaseCheckTheSata"));
                        return;
                    }

                    OrderFeeBatchWindow orderFeeBatchWindow = new OrderFeeBatchWindow();
                    (orderFeeBatchWindow.DataContext as OrderFeeBatchViewModel).Ids = stringBuilder.ToString();
                    // The fee window opens without blocking and gets only the ID text. The grid is
                    // not reloaded when it closes.
                    orderFeeBatchWindow.Show();
                }
                catch (Exception e)
                {
                    MessageBox.Show(e.Message);
                }
            }
            if (aOperType.Equals("UpdateBatch"))
            {
                try
                {
                    // Opens batch update with an empty number list, whatever rows are checked.
                    OrderUpdateBatchWindow orderUpdateBatchWindow = new OrderUpdateBatchWindow();
                    (orderUpdateBatchWindow.DataContext as OrderUpdateBatchViewModel).Numbers = "";
                    orderUpdateBatchWindow.ShowDialog();
                }
                catch (Exception e)
                {
                    MessageBox.Show("Exception:" + e.Message);
                }
            }
            if (aOperType.Equals("BatchMod"))
            {
                try
                {
                    OrderUpdateWindow orderUpdateWindow = new OrderUpdateWindow();
                    var selectedRows = DataList?.AsEnumerable().Where(i => Boolean.Parse(i["IsSelected"].ToString())).ToList();
                    // GetDataFilter returns a new table holding copies, so changes made through
                    // ParaRows do not show up in the grid. A null or empty DataList gives null
                    // here, and ParaRows is then null.
                    var dt = GetDataFilter(DataList, "IsSelected = true");
                    (orderUpdateWindow.DataContext as OrderUpdateViewModel).ParaRows = dt?.Rows;
                    orderUpdateWindow.ShowDialog();
                }
                catch (Exception e)
                {
                    MessageBox.Show("Exception:" + e.Message);
                }
            }
            if (aOperType.Equals("Cancel"))
            {
                try
                {
                    // With DataList null this line throws, and the outer catch shows the exception
                    // text.
                    List<DataRow> idList = DataList.AsEnumerable().Where(i => Boolean.Parse(i["IsSelected"].ToString())).ToList();
                    // Nothing is sent unless rows are checked and the first confirmation is
                    // accepted.
                    if (idList.Count > 0 && MessageUtils.ConfirmWithOkCancel(Language.Get("Lang.ConfirmCancelSelected")))
                    {
                        List<object> parames = new List<object>();
                        try
                        {
                            IsLoading = true;
                            String cfm = "";
                            foreach (var item in idList)
                            {
                                var str = new
                                {
                                    value = item["WAYBILL_NUM"].ToString(),
                                };
                                parames.Add(str);
                                // Rows with STATUS 3 are collected and shown in a second
                                // confirmation. Declining it aborts the whole batch, including
                                // rows in other statuses.
                                if (item["STATUS"].ToString().Equals("3"))
                                {
                                    // Builds one line per status-3 order, for example "A1:"
                                    // followed by that status's localised label.
                                    cfm = cfm + item["WAYBILL_NUM"].ToString() + ":" + Language.Get("Lang.Enum.OutboundStatus.3") + "\r\n";
                                }
                            }
                            if (!string.IsNullOrEmpty(cfm))
                            {
                                if (!MessageUtils.ConfirmWithOkCancel(cfm + Language.Get("Lang.SendoutOrderCancelTips")))
                                {
                                    IsLoading = false;
                                    return;
                                }
                            }
                            // The JSON body has the same shape as in ForwardTo, one {"value":
                            // number} object per checked order.
                            string data = JsonConvert.SerializeObject(parames);
                            // Timeout of 300000 ms, which is 5 minutes, for the cancel batch.
                            var result = DataRequest.Post<BatchResult>(string.Format("/wlms/sendout/cancel"), data, 300000);
                            if (result.Status != "success")
                            {
                                String errMsg = "";
                                foreach (var item in result.Data.errorList)
                                {
                                    errMsg = errMsg + item.target + ":" + EH.Parse(item.message) + "\r\n";
                                }
                                MessageUtils.ShowText(Language.Get("Lang.CancelFailed"), errMsg);
                            }
                            else
                            {
                                MessageBox.Show(Language.Get("Lang.CancelSuccess"));
                            }
                            // The grid is not reloaded after cancelling, so STATUS still shows the
                            // old value until the next Query.
                            IsLoading = false;
                        }
                        catch (Exception e)
                        {
                            IsLoading = false;
                            MessageBox.Show("Exception:" + e.Message);
                            return;
                        }
                    }
                }
                catch (Exception e)
                {
                    MessageBox.Show("Exception:" + e.Message);
                }
            }
        }

        /// <summary>
        /// Returns null for a null or empty table and the same instance for a blank condition.
        /// Otherwise it returns a new table with the same schema holding copies of the rows that
        /// match the DataTable.Select expression.
        /// </summary>
        public static DataTable GetDataFilter(DataTable data, string condition)
        {
            if (data != null && data.Rows.Count > 0)
            {
                // A null condition throws at Trim. Only a blank or whitespace condition returns
                // the input table itself.
                if (condition.Trim() == "")
                {
                    return data;
                }
                else
                {
                    DataTable newData = new DataTable();
                    newData = data.Clone();
                    // Uses DataColumn expression syntax. For example, "IsSelected = true" matches
                    // the rows whose boolean IsSelected column is true.
                    DataRow[] rows = data.Select(condition);
                    for (int i = 0; i < rows.Length; i++)
                    {
                        // ImportRow copies each row's values and row state into newData, leaving
                        // the source rows in data.
                        newData.ImportRow(rows[i]);
                    }
                    return newData;
                }
            }
            else
            {
                return null;
            }
        }

        private void UnLoaded()
        {
        }

        /// <summary>
        /// Keeps CurrentPage and rereads the filter fields, so the same page number is fetched
        /// under the current filters.
        /// </summary>
        private void Refresh()
        {
            this.Query();
        }

        public void Search(string str)
        {
        }

        private void RowDoubleClick()
        {
            // This edits the checked row, not the row that was double-clicked. With zero or
            // several rows checked, the one-row message appears.
            this.Menu("Mod");
        }

        /// <summary>
        /// Reloads one order by ID with the base query and copies its values into every grid row
        /// with that ID. The ID is an int, so formatting it into the SQL text adds no parameter. A
        /// null ID does nothing.
        /// </summary>
        private void RefreshRow(int? id)
        {
            if (!id.HasValue)
            {
                return;
            }
            // The ID filter takes the {0} slot, and the user-filter and ORDER BY slots are left
            // empty. This query therefore never gets the 30-day default.
            string sql = string.Format(@"and t.id={0}", id);
            string sql_res = SqlUtils.ConvertSql(string.Format(BaseSql, sql, "", ""), 10, 0);
            var table = DataList.Clone();
            // The reloaded row comes back with IsSelected true, so it stays checked after the
            // copy.
            table = DataRequest.Query(sql_res, DataColumnUtils.IsSelectedDefaultTrue);
            var newRow = table?.Rows[0];
            // The brackets quote the column name. For example, id 12 gives "[ID] = 12", which
            // finds every grid row with that ID.
            var rows = DataList.Select(string.Format("[ID] = {0}", id)).ToList();
            // ItemArray is assigned by position, so this depends on the reloaded table's columns
            // lining up with DataList's columns in the same order.
            rows.ForEach(r => r.ItemArray = newRow.ItemArray);
        }
        /// <summary>
        /// Shows each menu action only when the user holds the matching permission key. Nothing
        /// here hides an item again.
        /// </summary>
        private void MenuInit()
        {
            // Each key is checked on its own, so any combination can be visible. UpdateBatch and
            // BatchMod have no flag in MenuPermition, so this method does not affect them.
            if (UserPermition.HasPermition("SendoutSend"))
            {
                Permition.ForwardToVisible = Visibility.Visible;
            }
            if (UserPermition.HasPermition("SendoutMod"))
            {
                Permition.ModVisible = Visibility.Visible;
            }
            if (UserPermition.HasPermition("SendoutReCal"))
            {
                Permition.ReCalVisible = Visibility.Visible;
            }
            if (UserPermition.HasPermition("SendoutCancel"))
            {
                Permition.CancelVisible = Visibility.Visible;
            }
        }

        private void PagerCtor()
        {
            FirstPageCommand = new DelegateCommand(this.First);
            LastPageCommand = new DelegateCommand(this.Last);
            PreviousPageCommand = new DelegateCommand(this.Previous);
            NextPageCommand = new DelegateCommand(this.Next);
        }

        public DelegateCommand FirstPageCommand { get; set; }
        public DelegateCommand LastPageCommand { get; set; }
        public DelegateCommand PreviousPageCommand { get; set; }
        public DelegateCommand NextPageCommand { get; set; }

        /// <summary>
        /// This is a 1-based page number. It is reset by QueryCommand and by any PageNum change,
        /// and moved by the four paging commands.
        /// </summary>
        private int _currentPage = 1;
        public int CurrentPage
        {
            get
            {
                return _currentPage;
            }
            set
            {
                _currentPage = value;
                RaisePropertyChanged("CurrentPage");
            }
        }

        /// <summary>
        /// Set from GetTotalPage before each page fetch. When the count is 0 it is 0, and then Next
        /// and Last both show the last-page toast.
        /// </summary>
        private int _totalPage;
        public int TotalPage
        {
            get
            {
                return _totalPage;
            }
            set
            {
                _totalPage = value;
                RaisePropertyChanged("TotalPage");
            }
        }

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

        /// <summary>
        /// Rows per page, capped at 50000 with a toast. Any change moves back to page 1 so the
        /// offset cannot point past the new page count.
        /// </summary>
        private int _pageNum = 1000;
        /// <summary>
        /// Values of 0 or less are not rejected here. With 0, GetTotalPage divides by zero to get
        /// infinity or NaN, Convert.ToInt32 throws, and the catch returns {0, 0}.
        /// </summary>
        public int PageNum
        {
            get
            {
                return _pageNum;
            }
            set
            {
                int limitNum = 50000;
                if (value > limitNum)
                {
                    _pageNum = limitNum;
                    Toast.Show(string.Format(Language.Get("Lang.MaxPerPageNum"), limitNum));
                }
                else
                {
                    _pageNum = value;
                }
                // Only the page number is reset. No query runs, and the next Query or Refresh uses
                // page 1 with the new size.
                this.CurrentPage = 1;
                RaisePropertyChanged("PageNum");
            }
        }

        private string _querySql;
        /// <summary>
        /// Holds the last formatted SQL without paging. GetTotalPage and GetPageSql both wrap this
        /// text rather than rebuilding it.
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

        /// <summary>
        /// Moving between pages re-runs the full Query, so the current filter fields are read again
        /// rather than reusing the last SQL.
        /// </summary>
        private void Next()
        {
            // The comparison uses TotalPage from the last count. For example, on page 3 of 3 the
            // toast appears and no query runs.
            if (CurrentPage < TotalPage)
            {
                CurrentPage++;
                Query();
            }
            else
            {
                Toast.Show(Language.Get("Lang.AlreadyTheLastPage"));
            }
        }

        private void Previous()
        {
            if (CurrentPage > 1)
            {
                CurrentPage--;
                Query();
            }
            else
            {
                Toast.Show(Language.Get("Lang.AlreadyTheFirstPage"));
            }
        }

        private void Last()
        {
            // Using >= also covers TotalPage 0 after an empty or failed count, so the page number
            // never moves down to 0.
            if (CurrentPage >= TotalPage)
            {
                Toast.Show(Language.Get("Lang.AlreadyTheLastPage"));
            }
            else
            {
                CurrentPage = TotalPage;
                Query();
            }
        }

        private void First()
        {
            if (CurrentPage == 1)
            {
                Toast.Show(Language.Get("Lang.AlreadyTheFirstPage"));
            }
            else
            {
                CurrentPage = 1;
                Query();
            }
        }

        /// <summary>
        /// Wraps the query in Oracle rownum paging. For example, with PageNum 1000 and CurrentPage
        /// 3, rows with rownum ≤ 3000 are kept and then those with rn &gt; 2000, giving rows 2001
        /// to 3000. This relies on BaseSqlOrder for a stable order across pages.
        /// </summary>
        private string GetPageSql()
        {
            // Runs on the worker thread, so each page costs two round trips: the count first, then
            // the page. Both reuse the parameters list, because neither wrapper adds any markers.
            List<int> ints = GetTotalPage();
            TotalPage = ints[0];
            TotalCount = ints[1];
            return "SELECT * FROM ( select rownum rn, mt.* from (" + QuerySql + ") mt where rownum <= "
                + (Convert.ToInt32(PageNum) * Convert.ToInt32(CurrentPage)) + " ) where rn > "
                + (Convert.ToInt32(PageNum) * (Convert.ToInt32(CurrentPage) - 1));
        }

        /// <summary>
        /// Returns {page count, row count}. For example, 2500 rows at 1000 per page give ceil(2.5)
        /// = 3 pages. Any failure returns {0, 0}, so paging then treats the result as having no
        /// pages.
        /// </summary>
        private List<int> GetTotalPage()
        {
            // count(1) is taken over the same formatted SQL as the page query, so the total
            // reflects every filter, including the 30-day default.
            String sql = "select count(1) CNT from (" + QuerySql + ")";
            DataTable dataTable = null;
            try
            {
                dataTable = DataRequest.Query(sql, parameters.ToArray(), DataColumnUtils.IsSelectedDefaultFalse);
                List<int> datas = new List<int>();
                double rs = Convert.ToDouble(dataTable.Rows[0]["CNT"]) / Convert.ToDouble(PageNum);
                datas.Add(Convert.ToInt32(Math.Ceiling(rs)));
                // For example, 2000 rows at 1000 per page give exactly 2 pages, because Ceiling
                // leaves whole numbers unchanged.
                datas.Add(Convert.ToInt32(dataTable.Rows[0]["CNT"]));
                return datas;
            }
            catch (Exception)
            {
                return new List<int> { 0, 0 };
            }
        }

        public Action<string> SearchAction
        {
            get;
            set;
        }

        /// <summary>
        /// Takes the DataGrid as its command parameter, because Export reads the ColumnManager id
        /// from the grid itself.
        /// </summary>
        public DelegateCommand<DataGrid> ExportsCommand
        {
            get;
            private set;
        }

        public DelegateCommand ForwardingHistoryCommand
        {
            get;
            private set;
        }

        public DelegateCommand SaveSelectedCommand
        {
            get;
            private set;
        }
        public DelegateCommand ReturnCommand
        {
            get;
            private set;
        }

        public DelegateCommand LoadedCommand
        {
            get;
            set;
        }

        public DelegateCommand ClientCommand
        {
            get;
            set;
        }

        public DelegateCommand UnLoadedCommand
        {
            get;
            set;
        }

        public DelegateCommand RefreshCommand
        {
            get;
            set;
        }
        public DelegateCommand QueryCommand
        {
            get;
            set;
        }

        public DelegateCommand ClearCommand
        {
            get;
            set;
        }

        public DelegateCommand RowDoubleClickCommand
        {
            get;
            set;
        }

        /// <summary>
        /// The command parameter names the action: "ForwardTo", "Mod", "ReCal", "UpdateBatch",
        /// "BatchMod" or "Cancel". RowDoubleClick sends "Mod".
        /// </summary>
        public DelegateCommand<string> MenuCommand
        {
            get;
            set;
        }

        public DelegateCommand KeepSelectedItemCommand
        {
            get;
            private set;
        }

        public DelegateCommand RemoveSelectedItemCommand
        {
            get;
            private set;
        }

        private string _selectionFormat;
        public string SelectionFormat
        {
            get
            {
                return this._selectionFormat;
            }
            set
            {
                this._selectionFormat = value;
                RaisePropertyChanged("SelectionFormat");
            }
        }

        public List<StringEntry> _channelList;
        /// <summary>
        /// Query reads each entry's IsSelected and Value at search time, so ticking boxes has no
        /// effect until the next Query.
        /// </summary>
        public List<StringEntry> ChannelList
        {
            get
            {
                return this._channelList;
            }
            set
            {
                this._channelList = value;
                RaisePropertyChanged("ChannelList");
            }
        }

        private List<IntEntry> _dataStatus;
        /// <summary>
        /// Each entry's Value is compared with t.STATUS. An entry with a null Value among the
        /// selected ones disables the status filter.
        /// </summary>
        public List<IntEntry> DataStatus
        {
            get
            {
                return this._dataStatus;
            }
            set
            {
                this._dataStatus = value;
                RaisePropertyChanged("dataStatus");
            }
        }

        private int? _isDelivered;
        /// <summary>
        /// A null value adds no forward-status condition, 1 means delivered, and any other number
        /// means not delivered.
        /// </summary>
        public int? IsDelivered
        {
            get
            {
                return this._isDelivered;
            }
            set
            {
                this._isDelivered = value;
                RaisePropertyChanged("IsDelivered");
            }
        }

        private double? _totalMoney = 0;
        /// <summary>
        /// Set by the DataList setter from sum(amount), and null when DataList is null.
        /// KeepSelectedItem and RemoveSelectedItem also write it before assigning DataList.
        /// </summary>
        public double? TotalMoney
        {
            get
            {
                return this._totalMoney;
            }
            set
            {
                this._totalMoney = value;
                RaisePropertyChanged("TotalMoney");
            }
        }

        private double? _tatalWeight = 0;
        /// <summary>
        /// The same rule as TotalMoney, over ALL_WEIGHT. That is sum(weight * quantity) of active
        /// items, so items of 2 × 0.5 and 3 × 1.0 give 4.0.
        /// </summary>
        public double? TatalWeight
        {
            get
            {
                return this._tatalWeight;
            }
            set
            {
                this._tatalWeight = value;
                RaisePropertyChanged("TatalWeight");
            }
        }

        private double? _totalOrder;
        /// <summary>
        /// This is the grid's row count as a double?, written only by the DataList setter. It is
        /// the count on the current page, not TotalCount.
        /// </summary>
        public double? TotalOrder
        {
            get
            {
                return this._totalOrder;
            }
            set
            {
                this._totalOrder = value;
                RaisePropertyChanged("TotalOrder");
            }
        }
        private DataTable _dataList;
        public DataTable DataList
        {
            get { return _dataList; }
            // Every assignment recomputes TotalMoney, TatalWeight and TotalOrder over all rows in
            // the table. Those totals always follow whatever DataList holds after the set. A null
            // table gives null totals.
            set
            {
                _dataList = value;
                TotalMoney = Converter.Convert<double?>(value?.Compute("sum(amount)", "true"));
                TatalWeight = Converter.Convert<double?>(value?.Compute("sum(all_weight)", "true"));
                TotalOrder = (double?)(value?.Rows.Count);
                RaisePropertyChanged("DataList");
            }
        }

        private DataRowView _row;
        public DataRowView Row
        {
            get
            {
                return this._row;
            }
            set
            {
                this._row = value;
                RaisePropertyChanged("Row");
            }
        }

        private int? _selectedIndex = null;
        public int? SelectedIndex
        {
            get
            {
                return _selectedIndex;
            }
            set
            {
                this._selectedIndex = value;
                RaisePropertyChanged("SelectedIndex");
            }
        }

        /// <summary>
        /// Set to true while a search runs on the worker and during the ForwardTo and Cancel batch
        /// calls. Each of those paths sets it back to false.
        /// </summary>
        private bool? _isLoading = false;
        public bool? IsLoading
        {
            get
            {
                return this._isLoading;
            }
            set
            {
                this._isLoading = value;
                RaisePropertyChanged("IsLoading");
            }
        }

        /// <summary>
        /// Created at field initialisation so that MenuInit in the constructor has an object to
        /// set. A replacement object starts with every flag collapsed again.
        /// </summary>
        private MenuPermition _permition = new MenuPermition();
        public MenuPermition Permition
        {
            get
            {
                return this._permition;
            }
            set
            {
                this._permition = value;
                RaisePropertyChanged("Permition");
            }
        }

        private string _handlePerson;
        /// <summary>
        /// Compared exactly with cli.MANAGER_NAME. Empty or null adds no condition.
        /// </summary>
        public string HandlePerson
        {
            get
            {
                return this._handlePerson;
            }
            set
            {
                this._handlePerson = value;
                RaisePropertyChanged("HandlePerson");
            }
        }

        private string _ClientName;
        /// <summary>
        /// Filled by the client dialog or typed in, and matched as a substring of cli.name.
        /// </summary>
        public string ClientName
        {
            get
            {
                return this._ClientName;
            }
            set
            {
                this._ClientName = value;
                RaisePropertyChanged("ClientName");
            }
        }

        private string _SKU;
        /// <summary>
        /// Multi-line text with one SKU per CRLF line. An order matches when any of its items
        /// carries a listed SKU.
        /// </summary>
        public string SKU
        {
            get
            {
                return this._SKU;
            }
            set
            {
                this._SKU = value;
                RaisePropertyChanged("SKU");
            }
        }

        private string _WaybillNumber;
        /// <summary>
        /// Multi-line text with one number per CRLF line. Each number is tried against the waybill,
        /// transfer and reference columns.
        /// </summary>
        public string WaybillNumber
        {
            get
            {
                return this._WaybillNumber;
            }
            set
            {
                this._WaybillNumber = value;
                RaisePropertyChanged("WaybillNumber");
            }
        }

        private string _Depot;
        /// <summary>
        /// Compared with the express model's DEPOT_CODE, as an exact match.
        /// </summary>
        public string Depot
        {
            get
            {
                return this._Depot;
            }
            set
            {
                this._Depot = value;
                RaisePropertyChanged("Depot");
            }
        }

        private string _Channel;
        public string Channel
        {
            get
            {
                return this._Channel;
            }
            set
            {
                this._Channel = value;
                RaisePropertyChanged("Channel");
            }
        }

        private int? _status;
        public int? Status
        {
            get
            {
                return this._status;
            }
            set
            {
                this._status = value;
                RaisePropertyChanged("Status");
            }
        }

        private DateTime? _startTime;
        /// <summary>
        /// Only the day part is used. The query compares trunc(create_date) with this day at
        /// midnight.
        /// </summary>
        public DateTime? StartTime
        {
            get
            {
                return this._startTime;
            }
            set
            {
                this._startTime = value;
                RaisePropertyChanged("StartTime");
            }
        }

        private DateTime? _endTime;
        /// <summary>
        /// Inclusive of the whole day, because the query compares the truncated creation day with
        /// it.
        /// </summary>
        public DateTime? EndTime
        {
            get
            {
                return this._endTime;
            }
            set
            {
                this._endTime = value;
                RaisePropertyChanged("EndTime");
            }
        }

        /// <summary>
        /// This is a template with three slots: {0} for the forward-status filter, {1} for the user
        /// filters and {2} for the ORDER BY. Query and RefreshRow both format it.
        /// </summary>
        private string BaseSql;
        private string BaseSqlOrder;
        /// <summary>
        /// Rebuilt by each Query and filled in the order the "?" markers appear. GetTotalPage and
        /// the page query read it on the worker thread, and RefreshRow does not use it.
        /// </summary>
        private List<object> parameters;
    }
}
