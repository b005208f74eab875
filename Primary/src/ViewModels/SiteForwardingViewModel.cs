/*
 * Drives a WPF screen for site-to-site bag forwarding. The user fills the filter properties, and
 * Query turns them into one Oracle SQL string and loads the newest 5000 matching rows into
 * DataTable on a background worker. The grid feeds the user's choices back through each row's
 * IsSelected column and through the Row property. Send and Delete act on the checked rows by
 * posting JSON to the /siteForwarding endpoints, then call Query again (Delete only on success);
 * the scan and edit dialogs also re-run Query when they return true. The constructor reads two
 * permissions that decide which buttons and the operation column are shown.
 */
using Controls;
using Core.Proxy;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Newtonsoft.Json;
using Primary.Utils;
using Primary.ViewModels.WIN;
using Primary.Views.OM;
using Primary.Views.WIN;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Primary.ViewModels
{
    public class SiteForwardingViewModel : NotificationObject
    {
        /// <summary>
        /// 批量发件-发件时间
        /// </summary>
        private string _sendTime;
        /// <summary>
        /// 查询
        /// </summary>
        public DelegateCommand QueryCommand { get; private set; }
        /// <summary>
        /// 批量发件
        /// </summary>
        public DelegateCommand SendCommand { get; private set; }
        /// <summary>
        /// 集包扫描
        /// </summary>
        public DelegateCommand ScanBagCommand { get; private set; }
        /// <summary>
        /// 修改
        /// </summary>
        public DelegateCommand UpdateCommand { get; private set; }
        /// <summary>
        /// 删除
        /// </summary>
        public DelegateCommand DeleteCommand { get; private set; }
        /// <summary>
        /// 明细
        /// </summary>
        public DelegateCommand DetailedCommand { get; private set; }
        /// <summary>
        /// 收件超市扫描
        /// </summary>
        public DelegateCommand ScanReceptionCommand { get; private set; }
        /// <summary>
        /// 导出
        /// </summary>
        public DelegateCommand ExportCommand { get; private set; }
        /// <summary>
        /// 页面设置
        /// </summary>
        public DelegateCommand SettingCommand { get; private set; }
        /// <summary>
        /// 发件时间选择
        /// </summary>
        public DelegateCommand SelectTimeCommand { get; private set; }
        /// <summary>
        /// 发件时间
        /// </summary>
        public string SendTime
        {
            get { return _sendTime; }
            set
            {
                // Send prefills this with the current time as "yyyy-MM-dd HH:mm" and binds the
                // SelectData dialog to it, then converts whatever text the user left here into the
                // send date.
                _sendTime = value;
                this.RaisePropertyChanged("SendTime");
            }
        }

        /// <summary>
        /// Query sets this to true before starting its worker and back to false in the completion
        /// handler, whether or not the load produced a table.
        /// </summary>
        private bool? _isLoading = false;
        /// <summary>
        /// 是否正在加载
        /// </summary>
        public bool? IsLoading
        {
            get { return _isLoading; }
            set
            {
                _isLoading = value;
                this.RaisePropertyChanged("IsLoading");
            }
        }
        /// <summary>
        /// Set once in the constructor from the "W_SiteSend" permission; it drives SiteSend and,
        /// together with IsDisplayR, the operation column.
        /// </summary>
        private bool _isDisplayS = false;
        /// <summary>
        /// 是否有发件权限
        /// </summary>
        public bool IsDisplayS
        {
            get { return _isDisplayS; }
            set
            {
                _isDisplayS = value;
                this.RaisePropertyChanged("IsDisplayS");
            }
        }
        /// <summary>
        /// Set once in the constructor from the "W_SiteReceive" permission; it drives SiteReceive
        /// and can turn on the operation column by itself.
        /// </summary>
        private bool _isDisplayR = false;
        /// <summary>
        /// 是否有收件权限
        /// </summary>
        public bool IsDisplayR
        {
            get { return _isDisplayR; }
            set
            {
                _isDisplayR = value;
                this.RaisePropertyChanged("IsDisplayR");
            }
        }

        /// <summary>
        /// Holds the name of a System.Windows.Visibility value ("Visible" or "Collapsed") rather
        /// than the enum, so the view's binding has to convert the text.
        /// </summary>
        private string _siteSend;
        /// <summary>
        /// 发件按钮是否可见 对流程有异议，故分开控制
        /// </summary>
        public string SiteSend
        {
            get { return _siteSend; }
            set
            {
                _siteSend = value;
                this.RaisePropertyChanged("SiteSend");
            }
        }

        /// <summary>
        /// Shown when the user has either permission and collapsed only when both are missing. For
        /// example, send without receive gives "Visible", as does receive without send, and neither
        /// gives "Collapsed".
        /// </summary>
        private string _visibility;
        /// <summary>
        /// 操作列是否可见
        /// </summary>
        public string Visibility
        {
            get { return _visibility; }
            set
            {
                _visibility = value;
                this.RaisePropertyChanged("Visibility");
            }
        }

        private string _siteReceive;
        /// <summary>
        /// 收件按钮是否可见 对流程有异议，故分开控制
        /// </summary>
        public string SiteReceive
        {
            get { return _siteReceive; }
            set
            {
                _siteReceive = value;
                this.RaisePropertyChanged("SiteReceive");
            }
        }

        public SiteForwardingViewModel()
        {
            string str1 = "W_SiteSend";
            // The send branch sets Visibility first, and the receive branch below may overwrite
            // it, so the order of these two blocks decides the final value.
            IsDisplayS = UserPermition.HasPermition(str1);
            if (IsDisplayS)
            {
                SiteSend = "Visible";
                Visibility = "Visible";
            }
            else
            {
                SiteSend = "Collapsed";
                Visibility = "Collapsed";
            }

            string str2 = "W_SiteReceive";
            IsDisplayR = UserPermition.HasPermition(str2);
            if (IsDisplayR)
            {
                SiteReceive = "Visible";
                // With receive permission the operation column is shown whatever the send branch
                // set.
                Visibility = "Visible";
            }
            else
            {
                SiteReceive = "Collapsed";
                // Without receive permission the operation buttons follow the send permission.
                Visibility = SiteSend;
            }

            // Each command is built without a can-execute check, so the buttons never disable
            // themselves; permissions act only through the visibility properties above.
            QueryCommand = new DelegateCommand(Query);
            SendCommand = new DelegateCommand(Send);
            ScanBagCommand = new DelegateCommand(ScanBag);
            UpdateCommand = new DelegateCommand(Update);
            DeleteCommand = new DelegateCommand(Delete);
            DetailedCommand = new DelegateCommand(Detailed);
            ScanReceptionCommand = new DelegateCommand(ScanReception);
            ExportCommand = new DelegateCommand(Export);
            SettingCommand = new DelegateCommand(Setting);
            SelectTimeCommand = new DelegateCommand(SelectTime);

            // The send and receive site choices: "无" (no filter, selected at first), then the sites.
            SiteList = new List<string> { "无" };
            // Appends the Name of each site from the data provider after "无", keeping the
            // no-filter choice at index 0 of the list.
            SiteList.AddRange(new Primary.Data.DynamicDataProvider().Site.Select(i => i.Name));
            SendSite = "无";
            ReceiveSite = "无";
        }

        /// <summary>
        /// 站点选项（“无”在前）
        /// </summary>
        public List<string> SiteList { get; private set; }

        /// <summary>
        /// 打开弹框
        /// </summary>
        public void Setting()
        {
            // Opens the output settings dialog modally after hiding its inbound part through its
            // view model.
            OutSettingWindow win = new OutSettingWindow();
            var vm = win.DataContext as Primary.ViewModels.OM.OutSettingViewModel;
            // The cast with "as" gives null if the window's DataContext is another type, and this
            // line would then throw.
            vm.VisiIn = "Collapsed";
            var t = win.ShowDialog();
            if (t == true)
            {

            }
        }

        /// <summary>
        /// 发件时间
        /// </summary>
        public void SelectTime()
        {
            // Overwrites SendTime with the current time, to the minute, in the same text format
            // that Send later converts back.
            SendTime = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm");
        }

        /// <summary>
        /// 批量发件
        /// </summary>
        public void Send()
        {
            // Stays null until the user confirms the dialog; cancelling returns before any row is
            // touched.
            DateTime? sendDate;
            SelectData win = new SelectData();
            SendTime = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm");
            // The dialog binds to this view model, so editing its time field writes straight into
            // SendTime.
            win.DataContext = this;
            win.ShowDialog();
            if (win.DialogResult == true)
            {
                // The typed text is converted here, so a value the converter cannot read decides
                // what sendDate becomes before any post is made.
                sendDate = Converter.Convert<DateTime?>(SendTime);                
            }
            else
            {
                return;
            }

            try
            {
                // DataTable is null before the first query, or after a load whose worker caught an
                // exception, because no result is set then.
                if (DataTable == null)
                {
                    MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
                    return;
                }
                string message = "";
                // Checked rows are those whose IsSelected text parses as true; bool.Parse throws
                // on anything but "True"/"False" text, and the outer catch shows that error.
                var rows = DataTable.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).ToList();
                if (rows.Count > 0)
                {
                    foreach (var item in rows)
                    {
                        // Rows already at send status 2 (the value this method writes) are skipped
                        // silently, so sending a mix only posts the unsent rows.
                        if (Converter.Convert<int?>(item["send_status"]) == 2)
                        {
                            continue;
                        }
                        // One update request is posted per row: it marks the row with send status
                        // 2 and the confirmed date, and carries its bag number.
                        SiteForwardingEditViewModel.SiteForwardingUpdateParam data = new SiteForwardingEditViewModel.SiteForwardingUpdateParam();
                        data.id = Converter.Convert<int?>(item["ID"]);
                        data.sendStatus = 2;
                        data.bagNum = Converter.Convert<string>(item["BAG_NUM"]);
                        data.sendDate = sendDate;
                        try
                        {
                            string json = JsonConvert.SerializeObject(data);
                            var res = DataRequest.Post<int?>("/siteForwarding/update", json, 300000, true);
                            if (res.Status == "success")
                            {

                            }
                            else
                            {
                                // Failure messages from the server are collected rather than shown
                                // at once, so one bad row does not stop the others.
                                message += res.Message;
                            }

                        }
                        catch (Exception ex)
                        {
                            // An exception while posting ends the loop at once: the remaining rows
                            // are not posted and the grid is not re-queried.
                            MessageBox.Show(ex.Message);
                            return;
                        }
                    }
                    // All collected failures are shown together in one text window after the loop.
                    if (message != "")
                    {
                        TextWindow textWin = new TextWindow();
                        textWin.Text = message;
                        textWin.ShowDialog();
                    }
                    // Re-reads the grid so the new send states and dates appear; the checked flags
                    // come back from the query's default.
                    Query();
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
        /// Doubles every single quote so the value stays inside the quoted literal it is placed in:
        /// a'b becomes a''b, and null stays null.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// 查询
        /// </summary>
        public void Query()
        {
            try
            {
                // Collects one condition per filled filter; each starts with "and" and is inserted
                // after the outer join in the WHERE clause of the query below.
                string str = "";
                if (!string.IsNullOrWhiteSpace(BatchNum))
                {
                    str += string.Format("and t.batch_num='{0}'", EscapeSql(BatchNum));
                }

                if (!string.IsNullOrWhiteSpace(WaybillNumber))
                {
                    var wn = "";
                    // The waybill box takes one number per line; splitting on "\n" leaves a
                    // trailing "\r" on Windows line ends, which the Trim below removes.
                    string[] arrary = Regex.Split(WaybillNumber, "\n", RegexOptions.IgnoreCase);
                    foreach (var item in arrary)
                    {
                        var waybillNumber = item.ToString().Trim();
                        // When the rule helper returns a non-empty number, it replaces the trimmed
                        // line; otherwise the line is used as typed.
                        var waybill = WaybillNumberRule.ReturnNo(waybillNumber);
                        if (!string.IsNullOrEmpty(waybill))
                        {
                            waybillNumber = waybill;
                        }
                        // Each number is quoted and followed by a comma, and an empty line still
                        // adds an empty literal.
                        wn += string.Format("'{0}',", EscapeSql(waybillNumber));
                    }
                    // Cuts the trailing comma: for the lines "A1" and "B2" the list is 'A1','B2',
                    // before this step and 'A1','B2' after it.
                    wn = wn.Substring(0, wn.LastIndexOf(","));

                    // Keeps only forwarding rows whose bag holds one of the listed waybills,
                    // matched against an order's waybill number or its transfer number.
                    str += string.Format(@"and st.bag_num in (select ti.bag_num
                                                      from t_site_forwarding_item ti, t_order o
                                                     where(ti.waybill_num = o.waybill_num or ti.waybill_num = o.transfer_num)
                                                     and ti.waybill_num in ({0}))", wn);
                }

                if (!string.IsNullOrWhiteSpace(BagNum))
                {
                    str += string.Format("and t.BAG_NUM='{0}'", EscapeSql(BagNum));
                }

                // "无" is the list's no-filter choice, so the site is only compared when a real
                // site is picked.
                if (SendSite != "无")
                {
                    str += string.Format("and t.send_site='{0}'", EscapeSql(SendSite));
                }

                if (!string.IsNullOrWhiteSpace(Sender))
                {
                    str += string.Format("and t.sender='{0}'", EscapeSql(Sender));
                }

                // Dates are written with the invariant culture and compared with trunc() on the
                // column, so the time of day drops out on both sides and the start and end days
                // are included in full.
                if (StartSendDate.HasValue)
                {
                    string start = StartSendDate.Value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                    var startCondition = "TO_DATE('" + start + "','yyyy-MM-dd')";
                    str += string.Format(" AND trunc(T .SEND_DATE)>={0}", startCondition);
                }

                if (EndSendDate.HasValue)
                {
                    string end = EndSendDate.Value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                    var endCondition = "TO_DATE('" + end + "','yyyy-MM-dd')";
                    str += string.Format(" AND trunc(T .SEND_DATE)<={0}", endCondition);
                }

                if (StartReceiveDate.HasValue)
                {
                    string start = StartReceiveDate.Value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                    var startCondition = "TO_DATE('" + start + "','yyyy-MM-dd')";
                    str += string.Format(" AND trunc(T .RECEIVE_DATE)>={0}", startCondition);
                }

                if (EndReceiveDate.HasValue)
                {
                    string end = EndReceiveDate.Value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                    var endCondition = "TO_DATE('" + end + "','yyyy-MM-dd')";
                    str += string.Format(" AND trunc(T .RECEIVE_DATE)<={0}", endCondition);
                }

                if (ReceiveSite != "无")
                {
                    str += string.Format("and t.receive_site='{0}'", EscapeSql(ReceiveSite));
                }

                if (!string.IsNullOrWhiteSpace(Receiver))
                {
                    str += string.Format("and t.receiver='{0}'", EscapeSql(Receiver));
                }

                // Status filters are whole numbers and are placed in quotes as text; null means no
                // filter.
                if (SendStatus != null)
                {
                    str += string.Format("and t.send_status='{0}'", SendStatus);
                }

                if (ReceiveStatus != null)
                {
                    str += string.Format("and t.receive_status='{0}'", ReceiveStatus);
                }

                if (ReceiveResult != null)
                {
                    str += string.Format("and t.receive_result='{0}'", ReceiveResult);
                }

                // The inner query sums per bag over the items joined to orders, counting a missing
                // weight as 0 and missing pieces as 1. For example, one order of weight 2 with 3
                // pieces and one with neither give weight 6, pieces 4 and 2 waybills. The (+)
                // outer join keeps forwarding rows that have no items, with empty totals. The
                // outer rownum cut then keeps the 5000 latest by send date.
                string sql = string.Format(@"
                                select *
                                      from (select t.id,
                                                   t.batch_num,
                                                   wm_concat(distinct t.bag_num) bag_num,
                                                   t.send_site,
                                                   t.send_status,
                                                   t.sender,
                                                   t.send_date,
                                                   t.send_memo,
                                                   t.receive_site,
                                                   t.receive_status,
                                                   t.receiver,
                                                   t.receive_date,
                                                   t.receive_memo,
                                                   st.totalscaleweight,
                                                   st.totalpieces,
                                                   st.totalwaybillnum,
                                                   t.receive_result
                                              from t_site_forwarding t,
                                                   (select ti.bag_num,
                                                           sum(nvl(o.scale_weight, 0) * nvl(o.pieces, 1)) totalscaleweight,
                                                           sum(nvl(o.pieces, 1)) totalpieces,
                                                           count(ti.waybill_num) totalwaybillnum
                                                      from t_site_forwarding_item ti, t_order o
                                                     where (ti.waybill_num = o.waybill_num or ti.waybill_num = o.transfer_num)
                                                     group by ti.bag_num) st
                                             where t.bag_num = st.bag_num(+) {0}
                                             group by t.id,
                                                      t.batch_num,
                                                      t.send_site,
                                                      t.send_status,
                                                      t.sender,
                                                      t.send_date,
                                                      t.send_memo,
                                                      t.receive_site,
                                                      t.receive_status,
                                                      t.receiver,
                                                      t.receive_date,
                                                      t.receive_memo,
                                                      st.totalscaleweight,
                                                      st.totalpieces,
                                                      st.totalwaybillnum,
                                                      t. receive_result
                                             order by t.send_date desc) where rownum <= 5000 ", str);

                if (!string.IsNullOrEmpty(sql))
                {
                    // Empties the grid while the new rows load; the old table is replaced when the
                    // worker finishes.
                    DataTable?.Clear();
                    //正在加载
                    IsLoading = true;
                    // The database call runs off the UI thread; the completion handler runs back
                    // on the thread that started the worker, which is where DataTable is set.
                    BackgroundWorker backgroundWorker = new BackgroundWorker();
                    backgroundWorker.DoWork += (sender, e) =>
                    {
                        try
                        {

                            // Each loaded row gets the IsSelected column that Send and Delete
                            // read, starting unchecked per the helper's name.
                            var data = DataRequest.Query(sql, DataColumnUtils.IsSelectedDefaultFalse, true);

                            e.Result = data;
                        }
                        catch (Exception ex)
                        {
                            // The exception is caught here, so the completion handler still runs
                            // with no Result and DataTable becomes null.
                            MessageBox.Show(ex.Message);
                        }
                    };
                    backgroundWorker.RunWorkerCompleted += (sender, e) =>
                    {
                        // Anything other than a DataTable result, including a failed load, leaves
                        // DataTable null.
                        DataTable = e.Result as DataTable;
                        IsLoading = false;
                    };

                    //异步开始
                    backgroundWorker.RunWorkerAsync();
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// 删除
        /// </summary>
        public void Delete()
        {
            // Deletes the checked rows in one request after a confirmation, refusing the whole
            // batch if any of them is already sent.
            try
            {
                if (DataTable == null)
                {
                    MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
                    return;
                }

                // Uses the same IsSelected test as Send, with the same bool.Parse behaviour.
                var rows = DataTable.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).ToList();
                if (rows.Count > 0)
                {
                    // Cancelling the confirmation ends the method without a message.
                    MessageBoxResult messageBoxResult = MessageBox.Show(Language.Get("Lang.Alert.ConfirmDeleteSelected", "Lang.Order"), Language.Get("Lang.Title.Alert"), System.Windows.MessageBoxButton.OKCancel, MessageBoxImage.Question);
                    if (messageBoxResult == MessageBoxResult.OK)
                    {
                        string message = "";
                        List<object> param = new List<object>();
                        foreach (var item in rows)
                        {
                            // A sent row (status 2, the value Send writes) is listed by bag number
                            // and blocks the delete of every checked row, not just itself.
                            if (Converter.Convert<int?>(item["SEND_STATUS"]) == 2)
                            {
                                message += Language.Get("Lang.BagNumber") + ":" + item["BAG_NUM"]?.ToString() + Language.Get("Lang.Sent") + "\r\n";
                            }
                            else
                            {
                                // Each id goes in its own single-key dictionary; long.Parse throws
                                // if the ID cell is empty, and the outer catch shows it.
                                Dictionary<string, long> DicPasser = new Dictionary<string, long>();
                                DicPasser.Add("id", long.Parse(item["ID"].ToString()));
                                param.Add(DicPasser);
                            }
                        }

                        // Returns before any request when a sent row was found, so nothing is
                        // deleted.
                        if (!string.IsNullOrEmpty(message))
                        {
                            MessageBox.Show(message);
                            return;
                        }

                        try
                        {
                            // The body is a JSON array of id objects, such as [{"id":5},{"id":9}]
                            // for two checked rows.
                            string json = JsonConvert.SerializeObject(param);
                            var res = DataRequest.Post<int?>("/siteForwarding/delete", json, 300000, true);
                            if (res.Status == "success")
                            {
                                // The grid is only re-queried after a successful delete; on
                                // failure the rows stay as they were.
                                Primary.Utils.Toast.Show(Language.Get("Lang.DeleteSuccess"));
                                Query();
                            }
                            else
                            {
                                MessageBox.Show(Language.Get("Lang.DeleteFailed") + " " + res.Message);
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
                    MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }


        /// <summary>
        /// The grid's data source. Query replaces it, Send and Delete read the checked rows from
        /// it, and Export hands it to the export window.
        /// </summary>
        private DataTable _dataTable;
        /// <summary>
        /// 条码扫描明细
        /// </summary>
        public DataTable DataTable
        {
            get { return _dataTable; }
            set
            {
                _dataTable = value;
                this.RaisePropertyChanged("DataTable");
            }
        }

        /// <summary>
        /// The grid's current row. Update and Detailed read its ID and BAG_NUM columns, and both
        /// show the "check data" prompt when it is null.
        /// </summary>
        private DataRowView _row;

        public DataRowView Row
        {
            get { return _row; }
            set
            {
                _row = value;
                this.RaisePropertyChanged("Row");
            }
        }

        /// <summary>
        /// 修改
        /// </summary>
        public void Update()
        {
            int? Id = null;
            // This local shadows the BagNum filter property, so the edit window gets the row's bag
            // number and the filter stays unchanged.
            string BagNum = "";
            if (Row != null)
            {
                Id = Converter.Convert<int?>(Row["ID"]);
                BagNum = Converter.Convert<string>(Row["BAG_NUM"]);

                // The edit window's DataContext must be a SiteForwardingEditViewModel, or the
                // casts below throw; Id and BagNum are set on it before the dialog opens.
                SiteForwardingEditWindow win = new Primary.Views.OM.SiteForwardingEditWindow();
                ((SiteForwardingEditViewModel)win.DataContext).Id = Id;
                ((SiteForwardingEditViewModel)win.DataContext).BagNum = BagNum;
                var t = win.ShowDialog();
                if (t == true)
                {
                    this.Query();
                }
            }
            else
            {
                MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
            }
        }

        /// <summary>
        /// 明细
        /// </summary>
        public void Detailed()
        {
            // Local that shadows the BagNum filter property; it carries the selected row's bag
            // number to the detail window.
            string BagNum = "";
            if (Row != null)
            {
                BagNum = Converter.Convert<string>(Row["BAG_NUM"]);

                // The detail view model gets the bag number before the dialog opens; the dialog
                // result brings no refresh.
                SiteForwardingDetailedWindow win = new Primary.Views.OM.SiteForwardingDetailedWindow();
                ((SiteForwardingDetailedViewModel)win.DataContext).BagNum = BagNum;
                var t = win.ShowDialog();
                if (t == true)
                {

                }
            }
            else
            {
                MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
            }
        }

        /// <summary>
        /// Matched exactly against t.batch_num after quote escaping; blank or whitespace means no
        /// filter.
        /// </summary>
        private string _batchNum;
        /// <summary>
        /// 批次号
        /// </summary>
        public string BatchNum
        {
            get { return _batchNum; }
            set
            {
                _batchNum = value;
                this.RaisePropertyChanged("BatchNum");
            }
        }

        /// <summary>
        /// Multi-line text, one waybill number per line, that Query turns into an IN list.
        /// </summary>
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
                this.RaisePropertyChanged("WaybillNumber");
            }
        }

        /// <summary>
        /// Matched exactly against t.BAG_NUM; blank or whitespace means no filter.
        /// </summary>
        private string _bagNum;
        /// <summary>
        /// 袋号
        /// </summary>
        public string BagNum
        {
            get { return _bagNum; }
            set
            {
                _bagNum = value;
                this.RaisePropertyChanged("BagNum");
            }
        }

        /// <summary>
        /// Holds a SiteList entry; "无" (the initial value) turns the send-site filter off.
        /// </summary>
        private string _sendSite;
        /// <summary>
        /// 发件超市
        /// </summary>
        public string SendSite
        {
            get { return _sendSite; }
            set
            {
                _sendSite = value;
                this.RaisePropertyChanged("SendSite");
            }
        }

        /// <summary>
        /// Matched exactly against t.sender; blank or whitespace means no filter.
        /// </summary>
        private string _sender;
        /// <summary>
        /// 发件人
        /// </summary>
        public string Sender
        {
            get { return _sender; }
            set
            {
                _sender = value;
                this.RaisePropertyChanged("Sender");
            }
        }

        /// <summary>
        /// Only the day part is used; Query compares it with trunc(SEND_DATE).
        /// </summary>
        private DateTime? _startSendDate;
        /// <summary>
        /// 起始发件日期
        /// </summary>
        public DateTime? StartSendDate
        {
            get { return _startSendDate; }
            set
            {
                _startSendDate = value;
                this.RaisePropertyChanged("StartSendDate");
            }
        }

        private DateTime? _endSendDate;
        /// <summary>
        /// 截止发件日期
        /// </summary>
        public DateTime? EndSendDate
        {
            get { return _endSendDate; }
            set
            {
                _endSendDate = value;
                this.RaisePropertyChanged("EndSendDate");
            }
        }

        private DateTime? _startReceiveDate;
        /// <summary>
        /// 起始收件日期
        /// </summary>
        public DateTime? StartReceiveDate
        {
            get { return _startReceiveDate; }
            set
            {
                _startReceiveDate = value;
                this.RaisePropertyChanged("StartReceiveDate");
            }
        }

        private DateTime? _endReceiveDate;
        /// <summary>
        /// 截止收件日期
        /// </summary>
        public DateTime? EndReceiveDate
        {
            get { return _endReceiveDate; }
            set
            {
                _endReceiveDate = value;
                this.RaisePropertyChanged("EndReceiveDate");
            }
        }

        /// <summary>
        /// Holds a SiteList entry; "无" (the initial value) turns the receive-site filter off.
        /// </summary>
        private string _receiveSite;
        /// <summary>
        /// 收件超市
        /// </summary>
        public string ReceiveSite
        {
            get { return _receiveSite; }
            set
            {
                _receiveSite = value;
                this.RaisePropertyChanged("ReceiveSite");
            }
        }

        private string _receiver;
        /// <summary>
        /// 收件人
        /// </summary>
        public string Receiver
        {
            get { return _receiver; }
            set
            {
                _receiver = value;
                this.RaisePropertyChanged("Receiver");
            }
        }

        /// <summary>
        /// Null means no filter; any value is written into the query as quoted text.
        /// </summary>
        private int? _sendStatus;
        /// <summary>
        /// 发件状态
        /// </summary>
        public int? SendStatus
        {
            get { return _sendStatus; }
            set
            {
                _sendStatus = value;
                this.RaisePropertyChanged("SendStatus");
            }
        }

        private int? _receiveStatus;
        /// <summary>
        /// 收件状态
        /// </summary>
        public int? ReceiveStatus
        {
            get { return _receiveStatus; }
            set
            {
                _receiveStatus = value;
                this.RaisePropertyChanged("ReceiveStatus");
            }
        }

        private int? _receiveResult;
        /// <summary>
        /// 收件结果
        /// </summary>
        public int? ReceiveResult
        {
            get { return _receiveResult; }
            set
            {
                _receiveResult = value;
                this.RaisePropertyChanged("ReceiveResult");
            }
        }

        /// <summary>
        /// 条码集包
        /// </summary>
        public void ScanBag()
        {
            // Opens the bag scan dialog modally and reloads the grid only when it returns true.
            SiteForwardingScanBagWindow win = new Primary.Views.OM.SiteForwardingScanBagWindow();
            var t = win.ShowDialog();
            if (t == true)
            {
                Query();
            }
        }

        /// <summary>
        /// 条码收件
        /// </summary>
        public void ScanReception()
        {
            // Opens the reception scan dialog modally and reloads the grid only when it returns
            // true.
            SiteForwardingScanReceptionWindow win = new SiteForwardingScanReceptionWindow();
            var t = win.ShowDialog();
            if (t == true)
            {
                Query();
            }
        }

        /// <summary>
        /// 导出
        /// </summary>
        public void Export()
        {
            // A table with no columns is treated like no table, so nothing is exported before a
            // successful query.
            if (DataTable == null || DataTable.Columns.Count == 0)
            {
                MessageBox.Show(Language.Get("Lang.Tips.DataRequired"));
            }
            else
            {
                List<Export.ExcelGridTextColumn> columns = new List<Export.ExcelGridTextColumn>();
                columns.Add(new Export.ExcelGridTextColumn(Language.Get("Lang.BatchNumber"), "BATCH_NUM"));
                columns.Add(new Export.ExcelGridTextColumn(Language.Get("Lang.BagNumber"), "BAG_NUM"));
                columns.Add(new Export.ExcelGridTextColumn(Language.Get("Lang.SendingSite"), "SEND_SITE"));
                // The status columns are exported through ResourceUtils.Status with their resource
                // key, so the sheet shows text from that lookup rather than the stored number; the
                // other columns keep their raw values.
                columns.Add(new Export.ExcelGridTextColumn(Language.Get("Lang.SendStatus"), "SEND_STATUS", (object value) => { return ResourceUtils.Status("SiteForwarding.SendStatus", value); }));
                columns.Add(new Export.ExcelGridTextColumn(Language.Get("Lang.Sendering"), "SENDER"));
                columns.Add(new Export.ExcelGridTextColumn(Language.Get("Lang.SendingTime"), "SEND_DATE"));
                columns.Add(new Export.ExcelGridTextColumn(Language.Get("Lang.ReceivingSite"), "RECEIVE_SITE"));
                columns.Add(new Export.ExcelGridTextColumn(Language.Get("Lang.ReceivingStatus"), "RECEIVE_STATUS", (object value) => { return ResourceUtils.Status("SiteForwarding.ReceiveStatus", value); }));
                columns.Add(new Export.ExcelGridTextColumn(Language.Get("Lang.Receiver"), "RECEIVER"));
                columns.Add(new Export.ExcelGridTextColumn(Language.Get("Lang.ReceivingTime"), "RECEIVE_DATE"));
                columns.Add(new Export.ExcelGridTextColumn(Language.Get("Lang.ReceivingResult"), "RECEIVE_RESULT"));
                columns.Add(new Export.ExcelGridTextColumn(Language.Get("Lang.SendANote"), "SEND_MEMO"));
                columns.Add(new Export.ExcelGridTextColumn(Language.Get("Lang.ReceivingNotes"), "RECEIVE_MEMO"));

                // The casts below expect the window's DataContext to be an ExportViewModel; its
                // source, columns and name must be set before the window is shown.
                ExportWindow win = new ExportWindow();
                ((Controls.ViewModels.ExportViewModel)win.DataContext).DataSouce = this.DataTable;
                ((Controls.ViewModels.ExportViewModel)win.DataContext).Columns = columns;
                ((Controls.ViewModels.ExportViewModel)win.DataContext).Name = Language.Get("Lang.SiteForwarding");
                // Show rather than ShowDialog, so the export window opens without blocking this
                // screen.
                win.Show();
            }
        }
    }
}
