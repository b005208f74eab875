/*
 * Drives the inbound-order search page: it turns the filter properties into an Oracle query with
 * positional parameters and runs it on a BackgroundWorker. It fills DataList, then lets the user
 * keep, remove, snapshot and restore checked rows, and export the list or the selected detail
 * tables. When the detail panel is open, a change of selected row loads two more tables: PreData
 * with the packing lines and ScanData with planned versus scanned quantities. The Menu command
 * posts the checked rows' shipping numbers to the server, writes stored forward requests to XML
 * files, or opens edit dialogs and re-queries when they confirm. Most row actions act on rows
 * whose IsSelected column reads True, so every table placed in DataList needs that column.
 */
using Core.Proxy;
using Export;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Newtonsoft.Json;
using Primary.Data;
using Primary.Models;
using Primary.Utils;
using Primary.Views.WarehouseManage;
using Primary.Views.WIN;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;

namespace Primary.ViewModels.WarehouseManage
{
    /// <summary>
    /// View model bound to the inbound record page. Every public property raises PropertyChanged so
    /// the view can bind to it.
    /// </summary>
    public class InBoundRecordPageViewModel : NotificationObject
    {
        /// <summary>
        /// Wires every command to its handler and prepares the status choices and the query
        /// template. The template must be in place before Query or RefreshRow runs.
        /// </summary>
        public InBoundRecordPageViewModel()
        {
            // The forward-to menu item stays collapsed unless the current user holds the
            // "SendinSend" permission.
            if (Core.Proxy.UserPermition.HasPermition("SendinSend"))
            {
                Permition.ForwardToVisible = Visibility.Visible;
            }
            // DateCommand and MenuCommand lead to most of the page's behaviour. The first switches
            // which date column the range filter uses; the second dispatches on an operation name
            // string to forwarding, status update, edit and pack-edit actions.
            DateCommand = new DelegateCommand(Date);
            BoxExportsCommand = new DelegateCommand(BoxExports);
            ExportsCommand = new DelegateCommand(this.Export);
            RemoveSelectedItemCommand = new DelegateCommand(RemoveSelectedItem);
            KeepSelectedItemCommand = new DelegateCommand(KeepSelectedItem);
            SaveSelectedCommand = new DelegateCommand(SaveSelected);
            ReturnCommand = new DelegateCommand(Return);
            LoadedCommand = new DelegateCommand(Loaded);
            ExportCommand = new DelegateCommand<DataGrid>(this.Export);
            ScanListExportCommand = new DelegateCommand(ScanListExport);
            UnLoadedCommand = new DelegateCommand(UnLoaded);
            RefreshCommand = new DelegateCommand(Refresh);
            QueryCommand = new DelegateCommand<String>(Query);
            ClientCommand = new DelegateCommand(Client);
            RowDoubleClickCommand = new DelegateCommand(RowDoubleClick);
            SelectionChangedCommand = new DelegateCommand(SelectionChanged);
            ShowDetailCommand = new DelegateCommand(ShowDetail);
            // SearchAction points at Search, whose body is empty, so invoking it has no effect.
            SearchAction = Search;
            MenuCommand = new DelegateCommand<string>(Menu);
            // With Optional set, the status list is taken from the provider's InboundStatus
            // entries. Query treats a selected entry whose Value is null as "no status filter".
            EnumProvider provider = new EnumProvider();
            provider.Optional = true;
            DataStatus = provider.InboundStatus;
            // The template has three format slots. {0} takes delivery-status conditions that carry
            // no parameters, {1} takes the filter conditions with '?' placeholders, and {2} takes
            // the ORDER BY clause. pnum counts the order's packages. SKUQ joins each package line
            // into one "SKU=received qty," string sorted by SKU, with a missing quantity read as
            // 0. The alias f is the newest T_ORDER_FORWARD row per client_number (highest id),
            // matched on transport_num.
            BaseSql = @"
               SELECT  i.id,
               i.client_id,
               i.depot_code,
               i.contact,
               i.contact_tel,
               i.status,
               i.memo,
               i.memo1,
               i.memo2,
               i.memo3,
               i.memo4,
               i.memo5,
               i.create_user,
               i.create_date,
               i.modify_user,
               i.modify_date,
               i.source,
               i.provider,
               i.shipping_num,
               i.transport_mode,
               i.transport_num,
               i.transport_param,
               i.out_date,
               i.weight_pram,
               i.WAREHOUSE_ID,
               (SELECT count(1)  FROM t_package where sendin_order_id = i.id) pnum,
               cli.service_user_name,
               cli.Settler_Name,
               cli.id cli_id,
               cli.MANAGER_NAME,
               cli.name cli_name,
               SKQ.SENDINID,
               SKQ.SKUQ,
               f.REQUEST,
               f.status fstatus,
               f.memo fmemo,
               i.CHECK_IN_SITE
               from T_SENDIN_ORDER I
  LEFT JOIN t_client cli on  cli.id = i.client_id
  LEFT JOIN (SELECT SENDINID,
                    xmlagg(xmlparse(content SKU||'='||QUANTITY||',' wellformed) order by SKU).getclobval() SKUQ
               FROM (SELECT P.SENDIN_ORDER_ID SENDINID,
                            PD.SKU            SKU,
                            nvl(PD.RECEIVE_QTY,0)    QUANTITY
                       FROM T_PACKAGE P, T_PACKAGE_DETAIL PD
                      WHERE P.ID = PD.PACKAGE_ID /*and nvl(PD.RECEIVE_QTY,0)>0*/)
              GROUP BY SENDINID) SKQ 
    ON SKQ.SENDINID = I.ID 
    left join (select * from (select t.*,
               row_number() over(partition by T.client_number order by T.id desc) rn
          from T_ORDER_FORWARD t
         where 1 = 1)
 where rn = '1') f 
    on  i.transport_num = f.client_number 
    where 1=1 {0} {1} {2} ";
            // Appended through slot {2}, so the newest orders (highest ID) come first.
            BaseSqlOrder = @" ORDER BY I.ID DESC";
        }

        #region private void KeepSelectedItem()

        /// <summary>
        /// 保留选中数据
        /// </summary>
        private void KeepSelectedItem()
        {
            // Replaces DataList with a new table holding only the checked rows. The rows of the
            // old table are not changed.
            try
            {
                // The same message is shown when nothing has been queried yet.
                if (DataList == null)
                {
                    MessageBox.Show(Core.Proxy.Language.Get("Lang.PleaseCheckTheSata"));
                    return;
                }
                // The row is treated as checked when the text of its IsSelected cell parses as
                // True. Text that cannot be parsed throws FormatException, which the catch below
                // shows to the user.
                List<DataRow> dataRows = DataList.AsEnumerable().Where(i => Convert.ToBoolean(i["IsSelected"].ToString())).ToList();
                DataTable myDataTable = new DataTable();
                // Clone copies only the column schema, so the rows are added again from their
                // ItemArray values. Each new row is detached from the old table.
                myDataTable = DataList.Clone();
                foreach (DataRow item in dataRows)
                {
                    myDataTable.Rows.Add(item.ItemArray);
                }
                // Assigning a new table raises DataList changed, and the grid rebinds to show the
                // kept rows only.
                DataList = myDataTable;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }
        #endregion

        #region private void RemoveSelectedItem()

        /// <summary>
        /// 删除选中数据
        /// </summary>
        private void RemoveSelectedItem()
        {
            // Deletes the checked rows from the current DataList table in place. Unlike
            // KeepSelectedItem, no new table is built.
            try
            {
                if (DataList == null)
                {
                    MessageBox.Show(Core.Proxy.Language.Get("Lang.PleaseCheckTheSata"));
                    return;
                }
                // ToList takes a snapshot of the rows first. Removing rows from the collection
                // while it is still being enumerated would throw.
                var dataRows = DataList.AsEnumerable().Where(i => Convert.ToBoolean(i["IsSelected"].ToString())).ToList();
                foreach (var item in dataRows)
                {
                    DataList.Rows.Remove(item);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }
        #endregion

        #region public void SaveSelected()

        /// <summary>
        /// 保存选中的数据
        /// </summary>
        public void SaveSelected()
        {
            try
            {
                // Copies the checked rows into SaveData, so Return can later put them back in the
                // grid.
                if (DataList == null)
                {
                    MessageBox.Show(Core.Proxy.Language.Get("Lang.PleaseCheckTheSata"));
                    return;
                }
                // Checked rows are collected the same way as in KeepSelectedItem. If nothing is
                // checked, the copy has columns but no rows.
                List<DataRow> dataRows = DataList.AsEnumerable().Where(i => Convert.ToBoolean(i["IsSelected"].ToString())).ToList();
                DataTable myDataTable = new DataTable();
                myDataTable = DataList.Clone();
                foreach (DataRow item in dataRows)
                {
                    myDataTable.Rows.Add(item.ItemArray);
                }
                // The SaveData setter makes the restore control visible only when the copy has at
                // least one row. Saving an empty selection leaves Visible unchanged.
                SaveData = myDataTable;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }
        #endregion

        #region public void Return()

        /// <summary>
        /// 点击还原按钮，，表格中显示保存的数据
        /// </summary>
        public void Return()
        {
            // Puts the saved snapshot back into the grid and hides the restore control.
            try
            {
                // After this, DataList and SaveData refer to the same table. Later row removals or
                // additions therefore show up in SaveData as well.
                DataList = SaveData;
                Visible = "Collapsed";
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        #endregion

        #region 单击行，显示详细信息
        /// <summary>
        /// Toggles the detail panel between shown (height 200) and hidden (height 0).
        /// SelectionChanged loads detail data only while the panel is shown.
        /// </summary>
        private void ShowDetail()
        {
            if (DetailVisuble == Visibility.Collapsed)
            {
                DetailVisuble = Visibility.Visible;
                DetailHeight = 200;
            }
            else if (DetailVisuble == Visibility.Visible)
            {
                DetailVisuble = Visibility.Collapsed;
                DetailHeight = 0;
                // On hide, both detail tables are emptied, so reopening the panel shows nothing
                // until a row selection loads them again.
                PreData?.Clear();
                ScanData?.Clear();
            }
        }
        #endregion

        #region 明细列表导出
        /// <summary>
        /// 明细导出
        /// </summary>
        private void Export(DataGrid DataGrid)
        {
            try
            {
                // Exports the packing-line table PreData through the shared export window. It
                // needs at least one row.
                if (PreData == null || PreData.Rows.Count == 0)
                {
                    MessageBox.Show(Language.Get("Lang.Tips.DataRequired"));
                    return;
                }
                // Each column pairs a localized header with a column name from the PreData query
                // (SKU, GOODS_CN_NAME, BOX_NO, QUANTITY).
                var column = new List<ExcelGridTextColumn>();
                column.Add(new ExcelGridTextColumn(Language.Get("Lang.Sku"), "SKU"));
                column.Add(new ExcelGridTextColumn(Language.Get("Lang.GOODS_CN_NAME"), "GOODS_CN_NAME"));
                column.Add(new ExcelGridTextColumn(Language.Get("Lang.BoxNo"), "BOX_NO"));
                column.Add(new ExcelGridTextColumn(Language.Get("Lang.Quantity"), "QUANTITY"));
                // The export window's DataContext is cast to ExportViewModel three times, and the
                // source, columns and title are set before the window is shown.
                Controls.ExportWindow exportWindow = new Controls.ExportWindow();
                (exportWindow.DataContext as Controls.ViewModels.ExportViewModel).DataSouce = PreData;
                (exportWindow.DataContext as Controls.ViewModels.ExportViewModel).Columns = column;
                (exportWindow.DataContext as Controls.ViewModels.ExportViewModel).Name = Language.Get("Lang.ExportData");
                // Show is non-modal, so the method returns while the export window is still open.
                exportWindow.Show();
            }
            catch (Exception ex)
            {
                // Failures here only go to the console; the user gets no message.
                Console.WriteLine(ex);
            }
        }

        private void ScanListExport()
        {
            try
            {
                // Exports the planned versus scanned comparison table ScanData. Its columns
                // PRE_QTY, SEND_QTY and RECEIVE_QTY come from the second detail query in
                // SelectionChanged.
                if (ScanData == null || ScanData.Rows.Count == 0)
                {
                    MessageBox.Show(Language.Get("Lang.Tips.DataRequired"));
                    return;
                }
                var column = new List<ExcelGridTextColumn>();
                column.Add(new ExcelGridTextColumn(Language.Get("Lang.Sku"), "SKU"));
                column.Add(new ExcelGridTextColumn(Language.Get("Lang.GOODS_CN_NAME"), "GOODS_CN_NAME"));
                column.Add(new ExcelGridTextColumn(Language.Get("Lang.PreNum"), "PRE_QTY"));
                column.Add(new ExcelGridTextColumn(Language.Get("Lang.ScanNum"), "SEND_QTY"));
                column.Add(new ExcelGridTextColumn(Language.Get("Lang.ShiftNum"), "RECEIVE_QTY"));
                Controls.ExportWindow exportWindow = new Controls.ExportWindow();
                (exportWindow.DataContext as Controls.ViewModels.ExportViewModel).DataSouce = ScanData;
                (exportWindow.DataContext as Controls.ViewModels.ExportViewModel).Columns = column;
                (exportWindow.DataContext as Controls.ViewModels.ExportViewModel).Name = Language.Get("Lang.ExportData");
                exportWindow.Show();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
        }
        #endregion
        /// <summary>
        /// 切换日期选项
        /// </summary>
        private void Date()
        {
            // Switches DateType between the two localized labels. Query compares DateType with the
            // same Language.Get results to choose CREATE_DATE or out_date. Any other value is left
            // as it is.
            if (DateType == Language.Get("Lang.CreationDate"))
            {
                DateType = Language.Get("Lang.OUT_DATE");
            }
            else if (DateType == Language.Get("Lang.OUT_DATE"))
            {
                DateType = Language.Get("Lang.CreationDate");
            }
        }
        /// <summary>
        /// 导出装箱明细
        /// </summary>
        private void BoxExports()
        {
            // Collects the ID of every checked row. A null DataList yields null, which leads to
            // the same "check the data" message as an empty selection.
            List<string> ids = DataList?.AsEnumerable().Where(i => Convert.ToBoolean(i["IsSelected"].ToString())).Select(i => i["ID"].ToString()).ToList();
            if (ids == null || ids.Count == 0)
            {
                MessageBox.Show(Language.Get("Lang.PleaseCheckTheSata"));
                return;
            }
            // The loop ends with break, so only the first checked order's box details are
            // requested and saved on each click.
            foreach (string id in ids)
            {
                var _json = JsonConvert.SerializeObject(new { id = id });//转换成JSON格式
                // Posts {"id": ...} to the box-details export endpoint. On success, the response
                // Data holds the workbook as a Base64 string.
                var r = DataRequest.Post<object>("/wlms/sendin/export", _json, 300000, true);
                if (r.Status == "success")
                {
                    // WinForms SaveFileDialog lets the user choose where to save. Cancelling skips
                    // writing, and no message is shown.
                    System.Windows.Forms.SaveFileDialog sfd = new System.Windows.Forms.SaveFileDialog();
                    sfd.Filter = "Excel文件|*.xls;*.xlsx";
                    sfd.RestoreDirectory = true;
                    // The suggested name is the localized box-details label followed by a
                    // DateTime.Now stamp in the given format and ".xlsx".
                    sfd.FileName = Language.Get("Lang.BoxsDetails") + DateTime.Now.ToString("yyyyMMddmmss") + ".xlsx";
                    if (sfd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        // The Base64 text is decoded into file bytes. Text that is not valid
                        // Base64 throws FormatException, and no try/catch surrounds this method.
                        byte[] rs = Convert.FromBase64String((string)r.Data);
                        // An existing file at the chosen path is deleted first. WriteAllBytes then
                        // creates the file fresh with the decoded content.
                        if (System.IO.File.Exists(sfd.FileName))
                        {
                            System.IO.File.Delete(sfd.FileName);
                        }
                        System.IO.File.WriteAllBytes(sfd.FileName, rs);
                        // After a successful write, the user may open the file at once.
                        // Process.Start hands the path to the shell's default program for that
                        // file type.
                        if (MessageBox.Show(Language.Get("Lang.DownloadCompletedOpenNow"), Language.Get("Lang.Title.Alert"), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                        {
                            Process.Start(sfd.FileName);
                        }
                    }
                }
                else
                {
                    MessageBox.Show(Language.Get("Lang.DownloadFailed") + r.Message);
                }
                break;
            }
            return;
        }

        /// <summary>
        /// 列表导出
        /// </summary>
        private void Export()
        {
            // Exports the main result grid. The check is on columns, not rows, so a queried but
            // empty table still opens the export window.
            if (DataList == null || DataList.Columns.Count == 0)
            {
                MessageBox.Show(Language.Get("Lang.Tips.DataRequired"));
                return;
            }
            var column = new List<ExcelGridTextColumn>();
            column.Add(new ExcelGridTextColumn(Language.Get("Lang.Depot"), "DEPOT_CODE", (value) => { return CommonUtils.GetDepotNameByCode(value.ToString()); }));
            column.Add(new ExcelGridTextColumn(Language.Get("Lang.ContactsUser"), "CONTACT"));
            // The numeric status is exported as its text from ResourceUtils.Enum for the
            // "InboundStatus" enum, the same source the status filter draws on.
            column.Add(new ExcelGridTextColumn(Language.Get("Lang.State"), "STATUS", (value) => { return ResourceUtils.Enum("InboundStatus", value); }));
            column.Add(new ExcelGridTextColumn(Language.Get("Lang.ContactPhone"), "CONTACT_TEL"));
            column.Add(new ExcelGridTextColumn(Language.Get("Lang.Memo"), "MEMO"));
            column.Add(new ExcelGridTextColumn(Language.Get("Lang.CREATE_USER"), "CREATE_USER"));
            column.Add(new ExcelGridTextColumn(Language.Get("Lang.CreationDate"), "CREATE_DATE"));
            column.Add(new ExcelGridTextColumn(Language.Get("Lang.Modifier"), "MODIFY_USER"));
            column.Add(new ExcelGridTextColumn(Language.Get("Lang.MODIFY_DATE"), "MODIFY_DATE"));
            column.Add(new ExcelGridTextColumn(Language.Get("Lang.Source"), "SOURCE"));
            column.Add(new ExcelGridTextColumn(Language.Get("Lang.ServiceProvider"), "PROVIDER"));
            column.Add(new ExcelGridTextColumn(Language.Get("Lang.ShippingNumber"), "SHIPPING_NUM"));
            column.Add(new ExcelGridTextColumn(Language.Get("Lang.TransshipmentMode"), "TRANSPORT_MODE"));
            column.Add(new ExcelGridTextColumn(Language.Get("Lang.TransshipmentNumber"), "TRANSPORT_NUM"));
            column.Add(new ExcelGridTextColumn(Language.Get("Lang.TransshipmentParameters"), "TRANSPORT_PARAM"));
            column.Add(new ExcelGridTextColumn(Language.Get("Lang.ClientName"), "CLI_NAME"));
            column.Add(new ExcelGridTextColumn(Language.Get("Lang.CustomerService1"), "SERVICE_USER_NAME"));
            column.Add(new ExcelGridTextColumn(Language.Get("Lang.Settler"), "SETTLER_NAME"));
            column.Add(new ExcelGridTextColumn(Language.Get("Lang.HandlePerson"), "MANAGER_NAME"));
            column.Add(new ExcelGridTextColumn(Language.Get("Lang.IsTransfered"), "FSTATUS"));
            column.Add(new ExcelGridTextColumn(Language.Get("Lang.ReturnValue"), "FMEMO"));
            Controls.ExportWindow exportWindow = new Controls.ExportWindow();
            (exportWindow.DataContext as Controls.ViewModels.ExportViewModel).DataSouce = DataList;
            (exportWindow.DataContext as Controls.ViewModels.ExportViewModel).Columns = column;
            (exportWindow.DataContext as Controls.ViewModels.ExportViewModel).Name = Language.Get("Lang.InboundQuery");
            // The window is titled with the localized inbound-query label and shows DataList
            // itself, not a copy.
            exportWindow.Show();
        }
        /// <summary>
        /// 客户
        /// </summary>
        public void Client()
        {
            // Opens the client picker as a modal dialog. Only a true dialog result copies the
            // chosen name into the ClientName filter; cancelling keeps the previous filter.
            ClientSelectWindow clientSelect = new ClientSelectWindow();
            var r = clientSelect.ShowDialog();
            if (r == true)
            {
                ClientName = clientSelect.ClientName;
            }
        }
        /// <summary>
        /// Loaded and UnLoaded are bound to commands but have empty bodies. Data appears only after
        /// Query runs.
        /// </summary>
        private void Loaded()
        {

        }

        #region 查询

        /// <summary>
        /// The commands with private setters are assigned once in the constructor. The ones with
        /// public setters could be replaced by a binding or a caller.
        /// </summary>
        public DelegateCommand DateCommand { get; private set; }
        public DelegateCommand BoxExportsCommand { get; private set; }
        public DelegateCommand ExportsCommand { get; private set; }

        public DelegateCommand SaveSelectedCommand { get; private set; }
        public DelegateCommand ReturnCommand { get; private set; }

        public DelegateCommand KeepSelectedItemCommand { get; private set; }
        public DelegateCommand RemoveSelectedItemCommand { get; private set; }

        public DelegateCommand LoadedCommand { get; set; }
        public DelegateCommand<DataGrid> ExportCommand { get; set; }
        public DelegateCommand ScanListExportCommand { get; set; }
        public DelegateCommand UnLoadedCommand { get; set; }
        public DelegateCommand RefreshCommand { get; set; }
        public DelegateCommand ClientCommand { get; set; }
        public DelegateCommand<string> QueryCommand { get; set; }
        public DelegateCommand RowDoubleClickCommand { get; set; }
        public DelegateCommand SelectionChangedCommand { get; set; }
        public DelegateCommand ShowDetailCommand { get; set; }
        /// <summary>
        /// Holds Search, which has an empty body.
        /// </summary>
        public Action<string> SearchAction { get; set; }
        public DelegateCommand<string> MenuCommand { get; set; }

        /// <summary>
        /// Bindable string; nothing shown in this class reads or writes it.
        /// </summary>
        private string _selectionFormat;
        public string SelectionFormat
        {
            get { return _selectionFormat; }
            set
            {
                _selectionFormat = value;
                RaisePropertyChanged("SelectionFormat");
            }
        }

        /// <summary>
        /// Starts as the localized creation-date label, so a first query without toggling filters
        /// on CREATE_DATE.
        /// </summary>
        private string _dateType = Language.Get("Lang.CreationDate");
        public string DateType
        {
            get { return _dateType; }
            set
            {
                _dateType = value;
                RaisePropertyChanged("DateType");
            }
        }

        /// <summary>
        /// Bindable visibility switches for context-menu entries. All three start Collapsed; the
        /// constructor may set ForwardToVisible to Visible.
        /// </summary>
        public class MenuPermition : NotificationObject
        {
            /// <summary>
            /// Nothing shown in this class changes ModPackVisible; it remains Collapsed unless set
            /// from outside.
            /// </summary>
            private Visibility _modPackVisible = Visibility.Collapsed;
            public Visibility ModPackVisible
            {
                get { return _modPackVisible; }
                set
                {
                    _modPackVisible = value;
                    RaisePropertyChanged("ModPackVisible");
                }
            }

            /// <summary>
            /// Set to Visible by the constructor only when the user has the "SendinSend"
            /// permission.
            /// </summary>
            private Visibility _forwardToVisible = Visibility.Collapsed;
            public Visibility ForwardToVisible
            {
                get { return _forwardToVisible; }
                set
                {
                    _forwardToVisible = value;
                    RaisePropertyChanged("ForwardToVisible");
                }
            }

            private Visibility _modVisibility = Visibility.Collapsed;
            public Visibility ModVisible
            {
                get { return _modVisibility; }
                set
                {
                    _modVisibility = value;
                    RaisePropertyChanged("ModVisible");
                }
            }
        }

        /// <summary>
        /// Query("1") copies this value into PageArgument.RowsStart before building the paged
        /// statement.
        /// </summary>
        private int _pageCount;
        public int PageCount
        {
            get { return _pageCount; }
            set
            {
                _pageCount = value;
                RaisePropertyChanged("PageCount");
            }
        }

        /// <summary>
        /// Backing field for DetailVisuble, declared apart from its property. Starts Collapsed, so
        /// SelectionChanged does no detail loading until ShowDetail opens the panel.
        /// </summary>
        private Visibility _detailVisuble = Visibility.Collapsed;

        /// <summary>
        /// Status choices for the filter. Query reads each entry's IsSelected and Value.
        /// </summary>
        private List<IntEntry> _dataStatus;
        public List<IntEntry> DataStatus
        {
            get { return _dataStatus; }
            set
            {
                _dataStatus = value;
                RaisePropertyChanged("dataStatus");
            }
        }

        /// <summary>
        /// Together with StartTime, forms the date filter. Both set gives an inclusive day range.
        /// Only one set filters on that single day, and EndTime is used when both are present in
        /// the null-coalescing check.
        /// </summary>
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

        private DateTime? _startTime;
        /// <summary>
        /// Start day of the date filter. Only its yyyy-MM-dd part is used, so the time of day is
        /// ignored.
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

        public Visibility DetailVisuble
        {
            get { return _detailVisuble; }
            set
            {
                _detailVisuble = value;
                RaisePropertyChanged("DetailVisuble");
            }
        }

        /// <summary>
        /// Height of the detail area: ShowDetail sets 200 when opening and 0 when closing.
        /// </summary>
        private float _detailHeight;

        public float DetailHeight
        {
            get { return _detailHeight; }
            set
            {
                _detailHeight = value;
                RaisePropertyChanged("DetailHeight");
            }
        }
        /// <summary>
        /// Delivery filter. Null means no filter, 1 means the latest forward record has STATUS
        /// 'SUCCESS', and any other value means there is no forward record or its status differs.
        /// </summary>
        private int? _isDelivered;
        public int? IsDelivered
        {
            get { return _isDelivered; }
            set
            {
                _isDelivered = value;
                RaisePropertyChanged("IsDelivered");
            }
        }

        /// <summary>
        /// Bindable string that nothing shown in this class puts into the query.
        /// </summary>
        private string _handlePerson;
        public string HandlePerson
        {
            get { return _handlePerson; }
            set
            {
                _handlePerson = value;
                RaisePropertyChanged("HandlePerson");
            }
        }

        #region 明细数据源

        /// <summary>
        /// Bindable detail table that no shown method fills.
        /// </summary>
        private DataTable _goodsData;
        public DataTable GoodsData
        {
            get { return _goodsData; }
            set
            {
                _goodsData = value;
                RaisePropertyChanged("GoodsData");
            }
        }

        /// <summary>
        /// Planned versus scanned totals per goods for the selected order. SelectionChanged fills
        /// it and ScanListExport exports it.
        /// </summary>
        private DataTable _scanData;
        public DataTable ScanData
        {
            get { return _scanData; }
            set
            {
                _scanData = value;
                RaisePropertyChanged("ScanData");
            }
        }

        /// <summary>
        /// Packing lines (box, goods, quantity) of the selected order. SelectionChanged fills it
        /// and Export(DataGrid) exports it.
        /// </summary>
        private DataTable _preData;
        public DataTable PreData
        {
            get { return _preData; }
            set
            {
                _preData = value;
                RaisePropertyChanged("PreData");
            }
        }

        #endregion

        /// <summary>
        /// Bindable status value; Query filters on the selected DataStatus entries, not on this
        /// property.
        /// </summary>
        private int? _status;
        public int? Status
        {
            get { return _status; }
            set
            {
                _status = value;
                RaisePropertyChanged("Status");
            }
        }
        /// <summary>
        /// Visibility of the restore control, kept as a string ("Visible"/"Collapsed") for binding.
        /// The SaveData setter and Return change it.
        /// </summary>
        private string _visible = "Collapsed";
        public string Visible
        {
            get { return _visible; }
            set
            {
                _visible = value;
                RaisePropertyChanged("Visible");
            }
        }

        /// <summary>
        /// BaseSql holds the template with three format slots, set in the constructor. BaseSqlOrder
        /// is the ORDER BY text placed in slot {2}.
        /// </summary>
        private string BaseSql;
        private string BaseSqlOrder;
        private DataTable _saveData;

        /// <summary>
        /// Snapshot of checked rows made by SaveSelected and put back by Return.
        /// </summary>
        public DataTable SaveData
        {
            get { return _saveData; }
            set
            {
                _saveData = value;
                // The backing field is written directly, followed by its own change notice, so
                // Visible turns "Visible" only for a non-empty snapshot. A null or empty snapshot
                // never hides the control here.
                if (_saveData != null && _saveData.Rows.Count > 0)
                {
                    _visible = "Visible";
                    RaisePropertyChanged("Visible");
                }
                RaisePropertyChanged("SaveData");
            }
        }

        /// <summary>
        /// Main grid table. It must carry an IsSelected column, because the keep, remove, save,
        /// export and menu actions all read it.
        /// </summary>
        private DataTable _dataList;
        public DataTable DataList
        {
            get { return _dataList; }
            set
            {
                _dataList = value;
                RaisePropertyChanged("DataList");
            }
        }

        /// <summary>
        /// The grid's current row. SelectionChanged reads its ID to load the detail tables.
        /// </summary>
        private DataRowView _row;
        public DataRowView Row
        {
            get { return _row; }
            set
            {
                _row = value;
                RaisePropertyChanged("Row");
            }
        }

        /// <summary>
        /// Bindable index of the grid selection; nothing shown here reads it.
        /// </summary>
        private int? _selectedIndex;
        public int? SelectedIndex
        {
            get { return _selectedIndex; }
            set
            {
                _selectedIndex = value;
                RaisePropertyChanged("SelectedIndex");
            }
        }

        /// <summary>
        /// True while the main query or a Menu server call is running. The query worker sets it
        /// from its background thread.
        /// </summary>
        private bool? _isLoading = false;
        public bool? IsLoading
        {
            get { return _isLoading; }
            set
            {
                _isLoading = value;
                RaisePropertyChanged("IsLoading");
            }
        }

        /// <summary>
        /// These two flags mark loading of PreData and ScanData. SelectionChanged sets both
        /// together and clears both together.
        /// </summary>
        private bool? _isPreDataLoading = false;
        public bool? IsPreDataLoading
        {
            get { return _isPreDataLoading; }
            set
            {
                _isPreDataLoading = value;
                RaisePropertyChanged("IsPreDataLoading");
            }
        }

        private bool? _isScanDataLoading = false;
        public bool? IsScanDataLoading
        {
            get { return _isScanDataLoading; }
            set
            {
                _isScanDataLoading = value;
                RaisePropertyChanged("IsScanDataLoading");
            }
        }

        /// <summary>
        /// Menu visibility object built with the view model. Replacing it raises PropertyChanged so
        /// bindings follow the new instance.
        /// </summary>
        private MenuPermition _permition = new MenuPermition();
        public MenuPermition Permition
        {
            get { return _permition; }
            set
            {
                _permition = value;
                RaisePropertyChanged("Permition");
            }
        }

        /// <summary>
        /// Client filter, matched as a substring of cli.name. Typed in, or set by the picker in
        /// Client.
        /// </summary>
        private string _ClientName;
        public string ClientName
        {
            get { return _ClientName; }
            set
            {
                _ClientName = value;
                this.RaisePropertyChanged("ClientName");
            }
        }
        /// <summary>
        /// SKU filter, matched as a substring of the aggregated "SKU=qty," string. For example,
        /// "A1" also matches an order whose string holds "A12=3,".
        /// </summary>
        private string _SKU;
        public string SKU
        {
            get { return _SKU; }
            set
            {
                _SKU = value;
                this.RaisePropertyChanged("SKU");
            }
        }

        /// <summary>
        /// One or more waybill numbers, one per line. Query splits them on CR LF or CR and matches
        /// them against transport_num and shipping_num.
        /// </summary>
        private string _WaybillNumber;
        public string WaybillNumber
        {
            get { return _WaybillNumber; }
            set
            {
                _WaybillNumber = value;
                this.RaisePropertyChanged("WaybillNumber");
            }
        }

        /// <summary>
        /// Filters on i.WAREHOUSE_ID by exact equality when not empty.
        /// </summary>
        private string _warehouse;
        public string Warehouse
        {
            get { return _warehouse; }
            set
            {
                _warehouse = value;
                RaisePropertyChanged("Warehouse");
            }
        }

        /// <summary>
        /// Filters on i.depot_code by exact equality when not empty.
        /// </summary>
        private string _Depot;
        public string Depot
        {
            get { return _Depot; }
            set
            {
                _Depot = value;
                this.RaisePropertyChanged("Depot");
            }
        }

        /// <summary>
        /// 查询SQL参数
        /// </summary>
        private List<object> parameters;
        #endregion

        /// <summary>
        /// Row count of DataList after each query, including rows appended by Query("2").
        /// </summary>
        private int _totalCount;
        public int TotalCount
        {
            get { return _totalCount; }
            set
            {
                _totalCount = value;
                RaisePropertyChanged("TotalCount");
            }
        }

        /// <summary>
        /// The final SQL of the last Query call. The worker reads it when it runs, so it is a
        /// property, not a local.
        /// </summary>
        private string _querySql;
        public string QuerySql
        {
            get { return _querySql; }
            set
            {
                _querySql = value;
                RaisePropertyChanged("QuerySql");
            }
        }

        /// <summary>
        /// Builds and runs the inbound query. type "1" starts a new search and replaces the grid;
        /// type "2" fetches the next block and appends its rows. Each '?' placeholder is added in
        /// the same order as its value in parameters, because the values are bound by position.
        /// </summary>
        private void Query(string type)
        {
            try
            {
                // Bsb collects delivery-status conditions without placeholders (slot {0}). Os
                // collects the other conditions, most of them with placeholders (slot {1}).
                string Bsb = "";
                string Os = "";
                // A fresh list for each call, so the values of an earlier search never carry over
                // into this one.
                parameters = new List<object>();
                //单据查询
                if (!string.IsNullOrEmpty(ClientName))
                {
                    // The ClientName value is joined between '%' wildcards in SQL, so it matches
                    // anywhere in the client name.
                    Os = Os + " and cli.name like '%'||?||'%'";
                    parameters.Add(ClientName);
                }
                if (!string.IsNullOrEmpty(SKU))
                {
                    // Matching against the aggregated SKUQ string means one order qualifies if any
                    // of its package lines carries a matching SKU.
                    Os = $"{Os} and SKQ.SKUQ like '%'||?||'%' ";
                    parameters.Add(SKU);
                }
                if (DataStatus != null)
                {
                    // Values of every checked status entry. Example: checking entries with values
                    // 0 and 2 adds 0 and 2 to parameters and builds "i.status in (?,?)".
                    var DataStatuss = DataStatus.Where(i => i.IsSelected).Select(i => i.Value).ToList();//页面上传来的状态
                    if (DataStatuss.Count > 0)
                    {
                        // If any checked entry has a null Value, no status condition is added and
                        // no status values are added to parameters.
                        if (!DataStatuss.Contains(null))
                        {
                            // _in collects one ",?" per value. Substring(1) later drops the
                            // leading comma.
                            var _in = "";
                            foreach (var item in DataStatuss)
                            {
                                parameters.Add(item);
                                _in += ",?";
                            }
                            // The status condition is added only if _in does not contain the
                            // localized "None" text. Status values are still added to parameters
                            // before this check.
                            if (!_in.Contains(Language.Get("Lang.None")))
                            {
                                Os += $"and i.status  in ({_in.Substring(1)}) ";
                            }
                        }
                    }
                }

                // The date column is chosen by comparing DateType with the two localized labels,
                // the same labels Date toggles between.
                if (!string.IsNullOrEmpty(DateType))
                {
                    //入库时间

                    if (DateType == Language.Get("Lang.CreationDate"))
                    {
                        // Both dates are turned into yyyy-MM-dd strings and compared with to_char
                        // of the column. Text in that format sorts like the dates, so the range
                        // includes both end days in full.
                        if (StartTime != null && EndTime != null)
                        {
                            parameters.Add(StartTime?.ToString("yyyy-MM-dd"));
                            Os += $" and to_char(i.CREATE_DATE,'yyyy-MM-dd') >= ?";
                            parameters.Add(EndTime?.ToString("yyyy-MM-dd"));
                            Os += $" and to_char(i.CREATE_DATE,'yyyy-MM-dd') <= ?";
                        }
                        else
                        {
                            // With one date set, only that day matches. EndTime wins when both are
                            // checked here, but this branch runs only when at least one is null.
                            if ((EndTime ?? StartTime) != null)
                            {
                                var m = (EndTime ?? StartTime)?.ToString("yyyy-MM-dd");
                                parameters.Add(m);
                                Os += $" and to_char(i.CREATE_DATE,'yyyy-MM-dd') = ? ";
                            }
                        }
                    }
                    //出库时间

                    if (DateType == Language.Get("Lang.OUT_DATE"))
                    {
                        if (StartTime != null && EndTime != null)
                        {
                            parameters.Add(StartTime?.ToString("yyyy-MM-dd"));
                            Os += $" and to_char(i.out_date,'yyyy-MM-dd') >= ?";
                            parameters.Add(EndTime?.ToString("yyyy-MM-dd"));
                            Os += $" and to_char(i.out_date,'yyyy-MM-dd') <= ?";
                        }
                        else
                        {
                            if ((EndTime ?? StartTime) != null)
                            {
                                var m = (EndTime ?? StartTime)?.ToString("yyyy-MM-dd");
                                parameters.Add(m);
                                Os += $" and to_char(i.out_date,'yyyy-MM-dd') = ? ";
                            }
                        }
                    }
                }

                // These conditions go into Bsb and add no parameters. They act on the latest
                // forward record f joined by transport_num.
                if (IsDelivered != null)
                {
                    // IsDelivered.Equals(1) boxes 1 as an int and compares it with the nullable's
                    // value, so only exactly 1 selects the SUCCESS branch.
                    if (IsDelivered.Equals(1))
                    {
                        Bsb += $" and nvl(f.STATUS,'') = 'SUCCESS'";
                    }
                    else
                    {
                        // Orders with no forward record (f.STATUS null) count as not delivered
                        // together with those whose status differs.
                        Bsb += $" and (f.STATUS is null or f.STATUS <> 'SUCCESS')";
                    }
                }

                //物流单号
                var WaybillNumbers = new List<string>();
                if (!string.IsNullOrWhiteSpace(WaybillNumber))
                {
                    // Splitting on "\r\n" or "\r" leaves one number per line. Blank and
                    // whitespace-only lines are skipped below.
                    var wbs = Regex.Split(WaybillNumber, "\r\n|\r", RegexOptions.IgnoreCase);
                    foreach (var WayNumber in wbs)
                    {
                        // Each value is trimmed before use, so leading or trailing spaces in the
                        // box do not change the match.
                        if (!WayNumber.ToString().Trim().Equals(""))
                        {
                            var thisValueString = WayNumber.ToString().Trim();
                            WaybillNumbers.Add(thisValueString);
                        }
                    }
                    // The IN conditions come from SqlUtils.getOracleSQLIn and add nothing to
                    // parameters. Any row whose transport_num or shipping_num is in the list
                    // passes.
                    Os += $"and ({SqlUtils.getOracleSQLIn(WaybillNumbers, " i.transport_num ")} or {SqlUtils.getOracleSQLIn(WaybillNumbers, " i.shipping_num ")} or {SqlUtils.getOracleSQLIn(WaybillNumbers, " i.transport_num ")})";
                }


                //仓库代码
                if (!string.IsNullOrEmpty(Depot))
                {
                    Os += " and i.depot_code = ? ";
                    parameters.Add(Depot);
                }
                if (!string.IsNullOrEmpty(Warehouse))
                {
                    Os = Os + $" and i.WAREHOUSE_ID = ? ";
                    parameters.Add(Warehouse);
                }

                // With no Os condition, the search is limited to orders created in the last 30
                // days. The delivery filter lives in Bsb, so it alone still leaves this limit in
                // place.
                if (Os == "")
                {
                    Os += $" AND TRUNC(i.CREATE_DATE)>SYSDATE-30 ";
                }


                // PageArgument is a static type, so its row window is shared by every caller. Any
                // other type value leaves the window unchanged.
                switch (type)
                {
                    // New search: the window starts at PageCount, and RowsEnd is set to 0.
                    case "1":
                        PageArgument.RowsStart = _pageCount;
                        PageArgument.RowsEnd = 0;
                        break;
                    // Next block: the old start becomes the end and the start moves 5000 further.
                    // Example: RowsStart 5000 gives RowsEnd 5000 and RowsStart 10000.
                    case "2":
                        PageArgument.RowsEnd = Primary.Utils.PageArgument.RowsStart;
                        PageArgument.RowsStart += 5000;
                        break;
                }

                // The three slots are filled first, then SqlUtils.ConvertSql receives the full
                // statement with the row window. The placeholders stay in the text for the driver
                // to bind.
                QuerySql = String.Format(SqlUtils.ConvertSql(string.Format(BaseSql, Bsb, Os, BaseSqlOrder), PageArgument.RowsStart, PageArgument.RowsEnd));
                if (!string.IsNullOrEmpty(QuerySql))
                {
                    if (type == "1")
                    {
                        // A new search clears the grid and both detail tables at once, so stale
                        // rows do not stay visible while the worker runs.
                        DataList?.Clear();
                        PreData?.Clear();
                        ScanData?.Clear();
                    }
                    // The query runs on a worker thread. RunWorkerCompleted then applies the
                    // result to DataList; with a UI synchronization context, it runs back on the
                    // thread that started the worker.
                    BackgroundWorker worker = new BackgroundWorker();
                    worker.DoWork += (object sender, DoWorkEventArgs e) =>
                    {
                        try
                        {
                            // IsLoading is set from the worker thread, so the PropertyChanged
                            // event is raised there too.
                            IsLoading = true;
                            // The parameters list is copied to an array when the worker runs. A
                            // second Query call before then would have replaced the list.
                            var temp = DataRequest.Query(QuerySql, parameters.ToArray(), DataColumnUtils.IsSelectedDefaultFalse, true);
                            e.Result = temp;
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(ex.Message);
                        }
                    };
                    // If DoWork caught an exception, e.Result stays null. DataList is then left as
                    // it was, and the empty check below may still show a toast.
                    worker.RunWorkerCompleted += (object sender, RunWorkerCompletedEventArgs e) =>
                    {
                        // A block from a "2" call is added row by row from ItemArray values, which
                        // needs the column order of DataList and the new table to match.
                        var temp = (DataTable)e.Result;
                        if (temp != null)
                        {
                            if (type == "1")
                            {
                                DataList = temp;
                            }
                            if (type == "2")
                            {
                                foreach (DataRow item in temp.Rows)
                                {
                                    DataList.Rows.Add(item.ItemArray);
                                }
                            }
                            // Counts the rows now loaded, not a total on the server.
                            TotalCount = DataList.Rows.Count;
                        }
                        // Shown both when the search returned nothing and when DataList was left
                        // empty because the query failed.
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
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Runs one menu operation chosen by the aOperType string. Each matching block catches its
        /// own exceptions and shows them in a message box, and unknown names do nothing.
        /// </summary>
        private void Menu(string aOperType)
        {
            if (aOperType.Equals("ForwardToRequest"))
            {
                try
                {
                    // The ForwardToRequest branch writes the REQUEST text of each checked row to
                    // "<transport_num>.xml" in an XMLFiles folder under the application directory,
                    // creating the folder on first use.
                    string path = AppDomain.CurrentDomain.BaseDirectory + @"XMLFiles\";
                    string FileName = "";
                    // Only checked rows with a non-empty REQUEST are written. A null DataList
                    // throws here, and the catch below shows the full exception text.
                    foreach (DataRow item in DataList.AsEnumerable().Where(i => Convert.ToBoolean(i["IsSelected"].ToString())).ToList())
                    {
                        if (!string.IsNullOrEmpty(item["REQUEST"].ToString()))
                        {
                            if (!System.IO.Directory.Exists(path))
                            {
                                System.IO.Directory.CreateDirectory(path);
                            }
                            // GetFullPath resolves the combined path. Rows whose resolved path
                            // does not start with the XMLFiles folder are skipped, and no file is
                            // written for them.
                            string Address = System.IO.Path.GetFullPath(System.IO.Path.Combine(path, item["transport_num"].ToString() + ".xml"));
                            if (!Address.StartsWith(System.IO.Path.GetFullPath(path), StringComparison.OrdinalIgnoreCase))
                            {
                                continue;
                            }
                            // File.Create creates or truncates the file and is closed at once. The
                            // StreamWriter then writes the request text and flushes it.
                            System.IO.File.Create(Address).Close();
                            System.IO.StreamWriter fs = new System.IO.StreamWriter(Address);
                            fs.WriteLine(item["REQUEST"]); //写自定义文件
                            // FileName is overwritten for each written row, so only the last file
                            // written is offered for opening.
                            FileName = item["transport_num"].ToString() + ".xml";

                            fs.Flush();
                            fs.Close();
                        }
                    }
                    // The prompt appears only if at least one file was written.
                    if (!string.IsNullOrEmpty(FileName))
                    {
                        if (MessageBox.Show(Language.Get("Lang.DownloadCompletedOpenNow"), Language.Get("Lang.Title.Alert"), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                        {
                            Process.Start(path + FileName);
                        }
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.ToString());
                }
            }
            if (aOperType.Equals("ForwardTo"))
            {
                try
                {
                    // The ForwardTo branch sends the SHIPPING_NUM of every checked row in a single
                    // request. With nothing checked, nothing is sent and no message appears.
                    var shippings = DataList?.AsEnumerable().Where(i => Convert.ToBoolean(i["IsSelected"].ToString())).Select(i => i["SHIPPING_NUM"].ToString()).ToList();

                    if (shippings != null && shippings.Count > 0)
                    {
                        List<object> _List = new List<object>();

                        try
                        {
                            IsLoading = true;
                            foreach (string item in shippings)
                            {
                                // Each number becomes {"shippingNum": ...}, and the list is
                                // serialized as a JSON array.
                                object a = new { shippingNum = item.ToString() };
                                _List.Add(a);
                            }

                            var _json = JsonConvert.SerializeObject(_List);//转换成JSON格式

                            // Posts to the transit endpoint with a longer timeout argument than
                            // the delivery call uses. The result carries a BatchResult whose
                            // errorList describes the failed items.
                            var r = DataRequest.Post<BatchResult>(string.Format("/wlms/sendin/transit"), _json, 600000, true);
                            if (r.Status != "success")
                            {
                                string Message = "";
                                // On failure, each error becomes one "target:message" line, shown
                                // together in one text dialog.
                                foreach (ErrorList error in r.Data.errorList)
                                {
                                    Message = Message + error.target?.ToString() + ":" + error.message + "\r\n";
                                }

                                MessageUtils.ShowText(Language.Get("Lang.SendToDepotFailed"), Message);
                            }
                            else
                            {
                                MessageBox.Show(Language.Get("Lang.SendSuccess"));
                            }

                            // Reached after both success and failure messages. An exception inside
                            // the try returns before this line.
                            IsLoading = false;
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show("Exception:" + ex.Message);
                            return;
                        }
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Exception:" + ex.Message);
                }
            }
            if (aOperType.Equals("ModStatus"))
            {
                try
                {

                    var shippings = DataList?.AsEnumerable().Where(i => Convert.ToBoolean(i["IsSelected"].ToString())).Select(i => i["SHIPPING_NUM"].ToString()).ToList();

                    if (shippings != null && shippings.Count > 0)
                    {
                        List<object> _List = new List<object>();

                        try
                        {
                            IsLoading = true;
                            foreach (string item in shippings)
                            {
                                object a = new { shippingNum = item.ToString() };
                                _List.Add(a);
                            }

                            var _json = JsonConvert.SerializeObject(_List);//转换成JSON格式

                            var r = DataRequest.Post<BatchResult>(string.Format("/wlms/sendin/delivery"), _json, 300000, true);
                            if (r.Status != "success")
                            {
                                string Message = "";
                                foreach (ErrorList error in r.Data.errorList)
                                {
                                    Message = Message + error.target?.ToString() + ":" + error.message + "\r\n";
                                }

                                MessageUtils.ShowText(Language.Get("Lang.UpdateFailed"), Message);
                            }
                            else
                            {
                                MessageBox.Show(Language.Get("Lang.UpdateSuccess"));
                            }
                            IsLoading = false;
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show("Exception:" + ex.Message);
                            return;
                        }
                    }

                }
                catch (Exception ex1)
                {
                    MessageBox.Show("Exception:" + ex1.Message);
                }
            }
            if (aOperType.Equals("Mod"))
            {
                try
                {
                    // The Mod branch requires exactly one checked row. Zero, several, or a null
                    // DataList all fall through to the only-one-can-be-selected message.
                    List<string> Ids = DataList?.AsEnumerable().Where(i => Convert.ToBoolean(i["IsSelected"].ToString())).Select(i => i["ID"].ToString()).ToList();
                    if (Ids != null && Ids.Count == 1)
                    {
                        try
                        {
                            // The edit dialog's view model gets the DataRowView from DataList's
                            // default view whose ID matches the checked row.
                            InBoundDetailWindow inBoundDetail = new InBoundDetailWindow();
                            (inBoundDetail.DataContext as InBoundDetailViewModel).Row = DataList.DefaultView.Cast<DataRowView>().First(v => v["ID"].ToString() == Ids[0]);
                            inBoundDetail.ShowDialog();
                            var r = inBoundDetail.DialogResult;
                            if (r == true)
                            {
                                // A confirmed dialog starts a fresh search. Query("1") rebuilds
                                // the statement from the current filters and page window.
                                Query("1");
                            }
                            return;
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show("Exception:" + ex.Message);
                            return;
                        }
                    }

                    // Reached only when the single-selection check fails, because every path
                    // inside that check returns.
                    MessageUtils.OnlyOneCanBeSelected();
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Exception:" + ex.Message);
                }
            }
            if (aOperType.Equals("ModPack"))
            {
                try
                {
                    // ModPack follows the same single-selection rule and flow as Mod, but opens
                    // the pack-detail dialog through its ParaRow property.
                    List<string> Ids = DataList?.AsEnumerable().Where(i => Convert.ToBoolean(i["IsSelected"].ToString())).Select(i => i["ID"].ToString()).ToList();
                    if (Ids != null && Ids.Count == 1)
                    {
                        try
                        {
                            // The dialog is modal, so its DialogResult can be read right after
                            // ShowDialog returns.
                            InBoundPackDetailWindow inBoundDetail = new InBoundPackDetailWindow();
                            (inBoundDetail.DataContext as InBoundPackDetailWindowViewModel).ParaRow = DataList.DefaultView.Cast<DataRowView>().First(v => v["ID"].ToString() == Ids[0]);
                            inBoundDetail.ShowDialog();
                            var r = inBoundDetail.DialogResult;
                            if (r == true)
                            {
                                Query("1");
                            }
                            return;
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show("Exception:" + ex.Message);
                            return;
                        }
                    }

                    MessageUtils.OnlyOneCanBeSelected();
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Exception:" + ex.Message);
                }
            }
        }
        /// <summary>
        /// Bound to the view's unload; the body is empty.
        /// </summary>
        private void UnLoaded()
        {

        }
        /// <summary>
        /// Re-runs the search with the current filters as a new query (type "1").
        /// </summary>
        private void Refresh()
        {
            Query("1");
        }
        /// <summary>
        /// Target of SearchAction; the body is empty.
        /// </summary>
        public void Search(string str)
        {

        }
        /// <summary>
        /// A double-click on a row does the same as the "Mod" menu item, so exactly one row must be
        /// checked, not merely highlighted.
        /// </summary>
        private void RowDoubleClick()
        {
            Menu("Mod");
        }
        /// <summary>
        /// Loads the detail tables for the current Row, but only while the detail panel is shown
        /// and a row exists.
        /// </summary>
        private void SelectionChanged()
        {
            // Skipping while the panel is hidden avoids two queries on every selection change.
            if (DetailVisuble == Visibility.Collapsed)
            {
                return;
            }
            if (Row == null)
            {
                return;
            }
            // The order ID is converted to int and then formatted into both statements as a
            // number.
            int masterId = Core.Proxy.Converter.Convert<int>(Row["ID"]);
            try
            {
                // First detail query: every packing line of the order with its box number and
                // goods fields, sorted by SKU. The result becomes PreData.
                string sql = string.Format(@"SELECT i.id, 
                                             i.sendin_packing_id,
                                             i.goods_id,
                                             i.quantity,
                                             i.status,
                                             i.memo,
                                             i.create_user,
                                             i.create_date,
                                             i.modify_user,
                                             i.modify_date,
                                             p.box_no,
                                             p.sendin_order_id,
                                             g.id g_id,
                                             g.client_id,
                                             g.group_id,
                                             g.goods_cn_name,
                                             g.goods_en_name,
                                             g.goods_img,
                                             g.goods_url,
                                             g.goods_dir,
                                             g.hs_code,
                                             g.sku,
                                             g.declare_value,
                                             g.weight,
                                             g.charged,
                                             g.status g_status,
                                             g.memo g_memo,
                                             g.mark,
                                             g.param,
                                             g.length,
                                             g.width,
                                             g.height
                                        FROM T_SENDIN_PACKING_DETAIL i, T_SENDIN_PACKING_LIST p, t_goods g
                                       where i.sendin_packing_id = p.id and i.goods_id = g.id 
                                         and p.sendin_order_id = {0} order by g.sku", masterId);//准备sql
                // Second detail query: planned quantity per goods, with send and receive totals
                // per SKU from package lines with status 1. The (+) outer join keeps goods that
                // have no scans yet. ZT is '0' only when sent equals planned and received equals
                // sent. For example, 10/10/10 gives '0' and 10/10/8 gives '1'.
                string sql2 = string.Format(@"
                            select pre.quantity pre_qty,
                                    g.send_qty,g.receive_qty,
                                    decode(nvl(g.send_qty,0)-nvl(pre.quantity,0),0,decode(nvl(g.send_qty,0)-nvl(g.receive_qty,0),0,'0','1'),'1') ZT,
                                    s.sku, s.goods_cn_name
                             from (select ii.goods_id, sum(ii.quantity) quantity
                                     from t_sendin_packing_detail ii, t_sendin_packing_list pp
                                    where ii.sendin_packing_id = pp.id  
                                      and pp.sendin_order_id = {0}
                                    group by ii.goods_id) pre,
                                  (select ii.sku,
                                          sum(ii.send_qty) send_qty,
                                          sum(ii.receive_qty) receive_qty
                                     from t_package_detail ii, t_package pp
                                    where ii.package_id = pp.id and ii.status=1
                                      and pp.sendin_order_id = {0}
                                    group by ii.sku) g,
                                  t_goods s
                            where s.sku = g.sku(+)
                              and pre.goods_id = s.id
                           ",
                           masterId);//准备sql
                // Old detail rows are cleared before the worker starts, so a slow load never shows
                // another order's lines.
                PreData?.Clear();
                ScanData?.Clear();
                // The worker returns both tables in one list: index 0 for PreData and index 1 for
                // ScanData.
                BackgroundWorker worker = new BackgroundWorker();
                worker.DoWork += (object sender, DoWorkEventArgs e) =>
                {
                    try
                    {
                        // Both loading flags are set from the worker thread before the two queries
                        // run one after the other.
                        IsPreDataLoading = true;
                        IsScanDataLoading = true;
                        // Unlike Query, these calls pass no parameter array, since the order ID is
                        // already in the SQL text.
                        var temp = DataRequest.Query(sql, DataColumnUtils.IsSelectedDefaultFalse, true);
                        DataTable Scan = DataRequest.Query(sql2, DataColumnUtils.IsSelectedDefaultFalse, true);
                        List<object> result = new List<object>();
                        result.Add(temp);
                        result.Add(Scan);
                        e.Result = result;
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message);
                    }
                };
                worker.RunWorkerCompleted += (object sender, RunWorkerCompletedEventArgs e) =>
                {
                    // A null result means DoWork caught an exception. The flags are reset and the
                    // cleared tables stay empty.
                    if (e.Result == null)
                    {
                        IsPreDataLoading = false;
                        IsScanDataLoading = false;
                        return;
                    }
                    // The casts depend on the order in which DoWork added the two tables.
                    PreData = (DataTable)((List<object>)e.Result)[0];
                    ScanData = (DataTable)((List<object>)e.Result)[1];
                    IsPreDataLoading = false;
                    IsScanDataLoading = false;
                };
                worker.RunWorkerAsync();
            }
            catch (Exception) { }
        }
        /// <summary>
        /// Re-reads one order and copies its values into the matching rows of DataList. A null id
        /// does nothing.
        /// </summary>
        private void RefreshRow(int? id)
        {
            if (id == null)
            {
                return;
            }
            // BaseSql is used as an inline view and filtered by id, with the number formatted into
            // the text.
            string sql = string.Format(@"select * from
                                            ( {0} ) where id={1} ", BaseSql, id);
            // The Clone result is replaced on the next line by the query's table. The query passes
            // DataColumnUtils.IsSelectedDefaultTrue.
            DataTable _tempData = DataList.Clone();
            _tempData = DataRequest.Query(sql, DataColumnUtils.IsSelectedDefaultTrue, true);
            DataRow dRow = _tempData?.Rows[0];
            // Every DataList row whose ID equals id gets the ItemArray of the first returned row.
            // The column layouts must line up, and at least one row must be returned.
            DataList.Select(string.Format("[ID] = {0}", id)).ToList().ForEach(r =>
            {
                r.ItemArray = dRow.ItemArray;
            });
        }
    }
}
