/*
 * Drives a manual sorting screen where an operator enters or scans order numbers, NOInput looks
 * the orders up, appends them to the Data grid, checks the client for overdue unpaid bills and
 * announces order details by speech according to saved options. Data starts as an empty table that
 * has the result columns, and a search adds its rows to that same table, so the grid, Export and
 * the selected Row share one table. Row or WaybillNum supplies the order for Detail, PreOrder and
 * Print, which open dialogs for editing, pre-recorded orders and label printing. ClearData resets
 * the search inputs after a scan so the next scan starts from blank fields.
 */
using Controls;
using Controls.ViewModels;
using BRIVABEX.Models.Settings;
using Core.Proxy;
using Primary.Models.Settings;
using Newtonsoft.Json;
using Primary.Utils;
using Primary.ViewModels.SystemSetting;
using Primary.ViewModels.WIN;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Primary.Views.CS;
using Primary.Views.OM;
using Primary.Views.WIN;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows;
using Primary.Views;
using System.Speech.Synthesis;
using System.Diagnostics;

namespace Primary.ViewModels.OM {
    /// <summary>
    /// Properties with backing fields store the value and then raise PropertyChanged with their own
    /// name as a string, so that string must match the property name for bindings to update.
    /// </summary>
    public class ManualSortingViewModel : NotificationObject {
        private VideoCaptureWindow _videoCaptureWindow;
        /// <summary>
        /// Command properties for the view; the constructor assigns the ones that map to handler
        /// methods in this class.
        /// </summary>
        public DelegateCommand SaveCommand { get; private set; }
        public DelegateCommand ClientCommand { get; private set; }
        public DelegateCommand PrintCommand { get; private set; }
        public DelegateCommand SettingCommand { get; private set; }
        public DelegateCommand NOInputCommand { get; private set; }
        public DelegateCommand WeightInputCommand { get; private set; }
        public DelegateCommand ShowOrderPreCommand { get; private set; }
        public DelegateCommand DetailCommand { get; private set; }
        public DelegateCommand CaptureCommand { get; private set; }
        public DelegateCommand TestCommand { get; private set; }
        public DelegateCommand ExportCommand { get; private set; }
        public DelegateCommand UnloadedCommand { get; private set; }
        public DelegateCommand InitCommand { get; private set; }
        public DelegateCommand LoadPictureCommand { get; private set; }

        private Dictionary<string, object> _result;
        /// <summary>
        /// Grid source shared by NOInput, which appends rows to this same table instance rather
        /// than going through the setter, and by Export, which hands the table to the export
        /// window.
        /// </summary>
        private DataTable _data;
        public DataTable Data {
            get { return _data; }
            set {
                _data = value;
                this.RaisePropertyChanged("Data");
            }
        }
        /// <summary>
        /// Currently selected grid row, read by upper-case column names such as ID and WAYBILL_NUM;
        /// Detail requires it, Print prefers it over WaybillNum, and PreOrder uses it only when
        /// WaybillNum is empty.
        /// </summary>
        private DataRowView _row;
        public DataRowView Row {
            get { return _row; }
            set {
                _row = value;
                this.RaisePropertyChanged("Row");
            }
        }

        /// <summary>
        /// Display fields filled by NOInput from the last processed row; they are also the texts
        /// spoken when the matching speech option is on.
        /// </summary>
        private string _expressName;
        public string ExpressName {
            get { return _expressName; }
            set {
                _expressName = value;
                this.RaisePropertyChanged("ExpressName");
            }
        }

        private string _serviceType;
        public string ServiceType {
            get { return _serviceType; }
            set {
                _serviceType = value;
                this.RaisePropertyChanged("ServiceType");
            }
        }
        private string _des;
        public string Des {
            get { return _des; }
            set {
                _des = value;
                this.RaisePropertyChanged("Des");
            }
        }

        /// <summary>
        /// Holds the INFO column, which the query sets to a fixed marker text when the order has an
        /// intercept record with status 1 and to an empty string otherwise; it is spoken right
        /// after Des.
        /// </summary>
        private string _interceptStr;
        public string InterceptStr {
            get { return _interceptStr; }
            set {
                _interceptStr = value;
                this.RaisePropertyChanged("InterceptStr");
            }
        }

        /// <summary>
        /// Free text with one order number per line; NOInput splits it on newlines and trims each
        /// piece, so Windows line endings leave no trailing carriage return in a number.
        /// </summary>
        private string _number;
        public string Number {
            get { return _number; }
            set {
                _number = value;
                this.RaisePropertyChanged("Number");
            }
        }
        /// <summary>
        /// Chooses which column NOInput matches the numbers against, compared with NumberTypeEnum
        /// values; a value matching none of the four branches adds no number filter, so only the
        /// client filter applies.
        /// </summary>
        private int _numberType;
        public int NumberType {
            get { return _numberType; }
            set {
                _numberType = value;
                this.RaisePropertyChanged("NumberType");
            }
        }
        /// <summary>
        /// Single waybill number used by PreOrder in preference to Row and by Print as the fallback
        /// when no row is selected; Print also puts it in the saved file name.
        /// </summary>
        private string _waybillNum;
        public string WaybillNum {
            get { return _waybillNum; }
            set {
                _waybillNum = value;
                this.RaisePropertyChanged("WaybillNum");
            }
        }

        /// <summary>
        /// Set by Client and cleared by ClearData; the NOInput query filters on ClientName, not on
        /// this id.
        /// </summary>
        private int? _clientId;
        public int? ClientId {
            get { return _clientId; }
            set {
                _clientId = value;
                this.RaisePropertyChanged("ClientId");
            }
        }

        /// <summary>
        /// Matched case-insensitively as a substring: with ClientName "ab", NOInput binds "AB" to
        /// upper(t2.name) like '%'||?||'%', which matches a client named "xAby".
        /// </summary>
        private string _clientName;
        public string ClientName {
            get { return _clientName; }
            set {
                _clientName = value;
                this.RaisePropertyChanged("ClientName");
            }
        }
        private int? _length;
        public int? Length {
            get { return _length; }
            set {
                _length = value;
                this.RaisePropertyChanged("Length");
            }
        }
        private int? _width;
        public int? Width {
            get { return _width; }
            set {
                _width = value;
                this.RaisePropertyChanged("Width");
            }
        }
        private int? _height;
        public int? Height {
            get { return _height; }
            set {
                _height = value;
                this.RaisePropertyChanged("Height");
            }
        }
        private decimal? _scaleWeight;
        public decimal? ScaleWeight {
            get { return _scaleWeight; }
            set {
                _scaleWeight = value;
                this.RaisePropertyChanged("ScaleWeight");
            }
        }
        private string _scaleWeightText;
        public string ScaleWeightText {
            get { return _scaleWeightText; }
            set {
                _scaleWeightText = value;
                this.RaisePropertyChanged("ScaleWeightText");
                // Setting the text also parses ScaleWeight with decimal.TryParse under the current
                // culture: "12.5" gives 12.5 where the dot is the decimal separator, and "abc"
                // gives null.
                decimal _ScaleWeight = default(decimal);
                if (decimal.TryParse(_scaleWeightText, out _ScaleWeight)) {
                    ScaleWeight = _ScaleWeight;
                } else {
                    ScaleWeight = null;
                }
            }
        }
        private string _message;
        public string Message {
            get { return _message; }
            set {
                _message = value;
                RaisePropertyChanged("Message");
            }
        }
        /// <summary>
        /// Each read calls SerializeUtils.Get again; nothing is cached in this class, so NOInput
        /// fetches it separately for every speech option it checks.
        /// </summary>
        private OrderInputPreSettingModel SettingValue {
            get {
                return SerializeUtils.Get<OrderInputPreSettingModel>();
            }
        }

        private WeighingSettingViewModel _weighingSettingViewModel;
        public int? VolumetricMethod { get; set; }
        public decimal? VolumetricRate { get; set; }
        public int VolumetricType { get; set; }
        /// <summary>
        /// Wires seven commands to their handlers and loads the result table: the query ends in
        /// where 1!=1, which matches no row, so Data gets the column layout of the search query
        /// without any orders and Export finds columns before the first scan.
        /// </summary>
        public ManualSortingViewModel() {
            this.ClientCommand = new DelegateCommand(Client);
            this.PrintCommand = new DelegateCommand(Print);
            this.NOInputCommand = new DelegateCommand(NOInput);
            this.SettingCommand = new DelegateCommand(Setting);
            this.ShowOrderPreCommand = new DelegateCommand(PreOrder);
            this.DetailCommand = new DelegateCommand(Detail);
            this.ExportCommand = new DelegateCommand(Export);

            // This select list must stay identical in order and count to the one in NOInput,
            // because NOInput copies its rows into this table by position through ItemArray.
            string sql = @"  select 
                                                   t1.id,
                                                   t1.client_id,
                                                   t1.des,
                                                   t2.name               as client_name,
                                                   t1.service_type_id,
                                                   t3.name               as service_type_name,
                                                   t1.express_model_code,
                                                   t4.name               as express_model_name,
                                                   t1.waybill_num,
                                                   t1.transfer_num,
                                                   t1.volumetric_weight,
                                                   t1.scale_weight,
                                                   t1.length,
                                                   t1.width,
                                                   t1.height,
                                                   t1.weight,
                                                   t1.total_amount,
                                                   t1.oper_memo,
                                                   case when tt.status=1  then '已截单'
                                                        else '' end INFO
                                              from t_order t1
                                              left join t_order_intercept tt on t1.waybill_num=tt.waybill_num
                                              left join (select * from t_client c where upper( c.feature)!=upper( 'test') or c.feature is null) t2
                                                on t1.client_id = t2.id
                                              left join t_service_type t3
                                                on t1.service_type_id = t3.id
                                              left join t_express_model t4
                                                on t1.express_model_code = t4.code 
                                             where 1!=1";
            this.Data = new DataTable();
            this.Data = DataRequest.Query(sql, DataColumnUtils.IsSelectedDefaultFalse, true);

        }
        /// <summary>
        /// Resets only the search inputs, leaving Data and the displayed order fields untouched, so
        /// the last order's details stay on screen while the next number is scanned.
        /// </summary>
        public void ClearData() {
            this.Number = null;
            this.ClientId = null;
            this.ClientName = null;
        }
        /// <summary>
        /// 运单信息
        /// </summary>
        public void Detail() {
            // Opens the order editor with the selected row's ID, CLIENT_ID and WAYBILL_NUM; the
            // dialog result is not used, so Data is not reloaded after editing.
            int? id = null;
            int? clientId = null;
            string waybillNum = null;
            if (this.Row != null) {
                id = Converter.Convert<int?>(this.Row["ID"]);
                clientId = Converter.Convert<int?>(this.Row["CLIENT_ID"]);
                waybillNum = Converter.Convert<string>(this.Row["WAYBILL_NUM"]);
                OrderEditingWindow win = new OrderEditingWindow();
                (win.DataContext as OrderEditingViewModel).Id = id;
                (win.DataContext as OrderEditingViewModel).Num = waybillNum;
                (win.DataContext as OrderEditingViewModel).ClientId = clientId;
                if (win.ShowDialog() == true) {

                }
            } else {
                MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
            }
        }
        /// <summary>
        /// 免电子称输入
        /// </summary>
        public void NOInput() {
            // Builds one query from the optional client filter and the number filter, appends the
            // matching orders to Data and then handles them in result order: an overdue bill stops
            // processing, otherwise the row's details are shown and spoken. Any exception is shown
            // in a message box and the inputs are cleared.
            try {
                // Each filter adds text starting with "and", which fits after the fixed where 1=1
                // in the final query; with no filters the query returns every order.
                string where = "";
                // Bound values for the ? placeholders in the order they appear; only the client
                // filter uses one, while numbers are embedded as quoted literals.
                List<object> vals = new List<object>();
                if (!string.IsNullOrEmpty(ClientName)) {
                    where += string.Format(@"and upper(t2. name) like '%'||?||'%'");
                    vals.Add(ClientName.ToUpper());
                }
                //配置单选项为运单号或运输单号查询
                if (NumberType == (int)NumberTypeEnum.BY_WAYBILLNUM_TRACKINGNUMBER) {
                    // In this mode the same list is tested against both waybill_num and
                    // transfer_num, so a number matches whichever column holds it.
                    if (!string.IsNullOrWhiteSpace(Number)) {
                        string nums = "";
                        // Each line is trimmed and passed through WaybillNumberRule.ReturnNo, and
                        // a non-empty result replaces the scanned text; quotes are doubled before
                        // wrapping, so input "A1\nB'2" builds 'A1','B''2', with a trailing comma.
                        foreach (string _num in Regex.Split(Number, "\n", RegexOptions.IgnoreCase)) {
                            string num = _num.ToString().Trim();
                            string returnNumber = WaybillNumberRule.ReturnNo(num);
                            if (!string.IsNullOrEmpty(returnNumber)) {
                                num = returnNumber;
                            }
                            nums += string.Format("'{0}',", num.Replace("'", "''"));
                        }
                        // Cuts at the last comma to drop the separator left by the loop; the blank
                        // check above means the loop ran at least once, so a comma is present.
                        nums = nums.Substring(0, nums.LastIndexOf(","));
                        where += string.Format(@"and (t1 .waybill_num in ({0}) or t1.transfer_num in ({1}))", nums, nums);
                    }
                } else if (NumberType == (int)NumberTypeEnum.BY_WAYBILLNUM) {
                    //配置单选项为运单号查询
                    //搜索条件  
                    if (!string.IsNullOrWhiteSpace(Number)) {
                        string nums = "";
                        // Same list building as above, matched only against waybill_num.
                        foreach (string _num in Regex.Split(Number, "\n", RegexOptions.IgnoreCase)) {
                            string num = _num.ToString().Trim();
                            string returnNumber = WaybillNumberRule.ReturnNo(num);
                            if (!string.IsNullOrEmpty(returnNumber)) {
                                num = returnNumber;
                            }
                            nums += string.Format("'{0}',", num.Replace("'", "''"));
                        }
                        nums = nums.Substring(0, nums.LastIndexOf(","));
                        where += string.Format(@"and t1 .waybill_num in ({0})", nums);
                    }
                } else if (NumberType == (int)NumberTypeEnum.BY_TRACKINGNUMBER) {
                    //配置单选项为运输单号查询
                    //搜索条件  
                    if (!string.IsNullOrWhiteSpace(Number)) {
                        string nums = "";
                        // Same list building, matched only against transfer_num.
                        foreach (string _num in Regex.Split(Number, "\n", RegexOptions.IgnoreCase)) {
                            string num = _num.ToString().Trim();
                            string returnNumber = WaybillNumberRule.ReturnNo(num);
                            if (!string.IsNullOrEmpty(returnNumber)) {
                                num = returnNumber;
                            }
                            nums += string.Format("'{0}',", num.Replace("'", "''"));
                        }
                        nums = nums.Substring(0, nums.LastIndexOf(","));
                        where += string.Format(@"and t1.transfer_num in ({0})", nums);
                    }
                } else if (NumberType == (int)NumberTypeEnum.BY_REFERNUM) {
                    //配置单选项为参考号查询
                    //搜索条件  
                    if (!string.IsNullOrWhiteSpace(Number)) {
                        string nums = "";
                        // Same list building, matched only against refer_num; ReturnNo is still
                        // applied to each line here.
                        foreach (string _num in Regex.Split(Number, "\n", RegexOptions.IgnoreCase)) {
                            string num = _num.ToString().Trim();
                            string returnNumber = WaybillNumberRule.ReturnNo(num);
                            if (!string.IsNullOrEmpty(returnNumber)) {
                                num = returnNumber;
                            }
                            nums += string.Format("'{0}',", num.Replace("'", "''"));
                        }
                        nums = nums.Substring(0, nums.LastIndexOf(","));
                        where += string.Format(@"and t1.refer_num in ({0})", nums);
                    }
                }
                // Orders of clients whose feature is 'test' in any case still come back because
                // the client join is a left join, but with a null CLIENT_NAME; the feature is null
                // test keeps clients without a feature, since != against NULL is not true in SQL.
                // When ClientName is set, the name filter drops those test-client orders.
                string sql = string.Format(@"
                                            select 
                                                   t1.id,
                                                   t1.client_id,
                                                   t1.des,
                                                   t2.name               as client_name,
                                                   t1.service_type_id,
                                                   t3.name               as service_type_name,
                                                   t1.express_model_code,
                                                   t4.name               as express_model_name,
                                                   t1.waybill_num,
                                                   t1.transfer_num,
                                                   t1.volumetric_weight,
                                                   t1.scale_weight,
                                                   t1.length,
                                                   t1.width,
                                                   t1.height,
                                                   t1.weight,
                                                   t1.total_amount,
                                                   t1.oper_memo,
                                                   case when tt.status=1 then '已截单'
                                                        else '' end INFO
                                              from t_order t1
                                              left join t_order_intercept tt on t1.waybill_num=tt.waybill_num
                                              left join (select * from t_client c where upper( c.feature)!=upper( 'test') or c.feature is null) t2
                                                on t1.client_id = t2.id
                                              left join t_service_type t3
                                                on t1.service_type_id = t3.id
                                              left join t_express_model t4
                                                on t1.express_model_code = t4.code
                                             where 1=1  {0}
                ", where);

                // Runs the search with the client value bound to its placeholder; a null result
                // skips all row handling and the no-match prompt.
                DataTable dt = DataRequest.Query(sql, vals.ToArray(), DataColumnUtils.IsSelectedDefaultFalse, true);
                if (dt != null) {
                    foreach (DataRow row in dt.Rows) {
                        DataRow _newRow = Data.NewRow();
                        // Copies the row by position, relying on both queries having the same
                        // select list; the row is added before the bill check, so an order that
                        // stops processing still appears in the grid.
                        Data.Rows.Add(row.ItemArray);
                        string waybillNum = Converter.Convert<string>(row["WAYBILL_NUM"]);
                        // Looks for a bill of this order's client with payment_status 0 and status
                        // 2 whose bill date, truncated to the day, is already past; the number is
                        // quoted into the SQL with its quotes doubled, and a null number becomes
                        // an empty literal.
                        string sql_validated = string.Format(@"
                                            select b.id
                                                  from t_client_bill b, t_order o
                                                 where b.client_id = o.client_id
                                                   and b.payment_status = 0
                                                   and b.status = 2
                                                   and sysdate > trunc(b.bill_date)
                                                   and o.waybill_num ='{0}'", (waybillNum ?? "").Replace("'", "''"));
                        DataTable dt_validated = DataRequest.Query(sql_validated, true);
                        // One hit speaks the money-required prompt, clears the inputs and returns,
                        // so later rows of the same result are neither copied into Data nor
                        // announced.
                        if (dt_validated.Rows.Count > 0) {
                            Speech.SpeakAsync(Language.Get("Lang.Speech.CheckOut.MoneyRequired"));
                            ClearData();
                            return;
                        }
                        // Fields come from this row; with several results the screen ends up
                        // showing the last processed row, and each row's announcements are
                        // requested in turn.
                        ExpressName = Converter.Convert<string>(row["EXPRESS_MODEL_NAME"]);
                        ServiceType = Converter.Convert<string>(row["SERVICE_TYPE_NAME"]);
                        ScaleWeight = Converter.Convert<decimal?>(row["SCALE_WEIGHT"]);
                        Des = Converter.Convert<string>(row["DES"]);
                        InterceptStr = Converter.Convert<string>(row["INFO"]);
                        // Each announcement depends on its own saved option and is skipped for an
                        // empty value; they are requested in the order written here, ending with
                        // the scan-success prompt.
                        if (SettingValue.IsReadExpressModel) {
                            if (!string.IsNullOrEmpty(ExpressName)) {
                                Speech.SpeakAsync(ExpressName);
                            }
                        }
                        //播报服务类型
                        if (SettingValue.IsReadServiceType) {
                            if (!string.IsNullOrEmpty(ServiceType)) {
                                Speech.SpeakAsync(ServiceType);
                            }
                        }
                        //播报目的地
                        if (SettingValue.IsReadDes) {
                            // InterceptStr is spoken only together with a non-empty Des, so with
                            // destination reading on, an order without a destination gets no
                            // intercept announcement.
                            if (!string.IsNullOrEmpty(Des)) {
                                Speech.SpeakAsync(Des);
                                Speech.SpeakAsync(InterceptStr);
                            }
                        }
                        //播报称重
                        if (SettingValue.IsReadWeight) {
                            if (ScaleWeight != null || ScaleWeight == default(decimal)) {
                                Speech.SpeakAsync(ScaleWeight.ToString());
                            }
                        }
                        // Requested for every processed row regardless of the options above,
                        // followed by clearing the inputs so the next scan starts blank.
                        Speech.SpeakAsync(Language.Get("Lang.ScanSuccess"));
                        ClearData();
                    }
                    // Data is never emptied here, so results accumulate across searches. The
                    // "order required" prompt fires whenever this search matched nothing.
                    if (dt.Rows.Count == 0) {
                        // Message shows on screen the same prompt text that is spoken.
                        Message = Speech.Setting.CheckIn.OrderRequired;
                        Speech.SpeakAsync(Speech.Setting.CheckIn.OrderRequired);
                        ClearData();
                        return;
                    }
                }
            } catch (Exception ex) {
                // Query or conversion failures land here; rows already copied into Data before the
                // failure remain in the grid.
                MessageBox.Show(ex.Message);
                ClearData();
            }
        }
        /// <summary>
        /// 客户选择
        /// </summary>
        public void Client() {
            // Takes both id and name from the picker only when it returns true; cancelling keeps
            // the previous selection.
            ClientSelectWindow win = new ClientSelectWindow();
            if (win.ShowDialog() == true) {
                this.ClientId = win.ClientId;
                this.ClientName = win.ClientName;
            }
        }
        /// <summary>
        /// 设置
        /// </summary>
        public void Setting() {
            // On confirmation it raises a change notification for IsElectronicBalanceWeight so
            // bindings to that name read it again; SettingValue needs no refresh because it is
            // fetched on every access.
            OrderInputPreSettingWindow win = new OrderInputPreSettingWindow();
            if (win.ShowDialog() == true) {
                //检查电子秤重
                this.RaisePropertyChanged("IsElectronicBalanceWeight");
            }
        }
        /// <summary>
        /// 预录单
        /// </summary>
        public void PreOrder() {
            //格式化单号
            string waybillNum = "";
            // The number comes from WaybillNum when set, otherwise from the selected row; with
            // neither, a tip is shown and no query runs.
            Dictionary<string, object> dic = new Dictionary<string, object>();
            if (!string.IsNullOrEmpty(WaybillNum)) waybillNum = WaybillNum;
            else {
                if (Row == null) {
                    MessageBox.Show(Language.Get("Lang.Tips.DataRequired"));
                    return;
                } else {
                    waybillNum = Converter.Convert<string>(Row["WAYBILL_NUM"]);
                }
            }
            try {
                //查询预录单号
                string sql = @"select t.id,t.client_id from t_order_pre t where t.waybill_num=?";
                // Looks up the pre-recorded order by waybill number through a bound parameter; if
                // the result lacks the ID or CLIENT_ID key, the dictionary lookup throws and the
                // catch below shows the message.
                dic = DataRequest.QueryDictionary(sql, new object[] { waybillNum }, true);
                int? id = Converter.Convert<int?>(dic["ID"]);
                int? clientId = Converter.Convert<int?>(dic["CLIENT_ID"]);
                //打开预录单修改窗口
                PreRecordEditWindow win = new PreRecordEditWindow();
                (win.DataContext as PreRecordEditViewModel).Id = id;
                (win.DataContext as PreRecordEditViewModel).ClientId = clientId;
                (win.DataContext as PreRecordEditViewModel).WaybillNumber = this.WaybillNum;
                if (win.ShowDialog() == true) {

                }
            } catch (Exception ex) {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// 导出
        /// </summary>
        public void Export() {
            // Only a null table or one without columns is refused; after the constructor Data has
            // columns, so an empty grid still opens the export window.
            if (this.Data == null || this.Data.Columns.Count == 0) {
                MessageBox.Show(Language.Get("Lang.Tips.DataRequired"));
                return;
            } else {
                // Each entry pairs a localized header with a Data column name, which must match
                // the query's upper-case column names; the window opens modeless with Show, so
                // this method returns at once.
                List<Export.ExcelGridTextColumn> columns = new List<Export.ExcelGridTextColumn>();
                columns.Add(new Export.ExcelGridTextColumn(Language.Get("Lang.ClientName"), "CLIENT_NAME"));
                columns.Add(new Export.ExcelGridTextColumn(Language.Get("Lang.WaybillNumber"), "WAYBILL_NUM"));
                columns.Add(new Export.ExcelGridTextColumn(Language.Get("Lang.TransportNumber"), "TRANSFER_NUM"));
                columns.Add(new Export.ExcelGridTextColumn(Language.Get("Lang.VolumeWeight"), "VOLUMETRIC_WEIGHT"));
                columns.Add(new Export.ExcelGridTextColumn(Language.Get("Lang.Weighing"), "SCALE_WEIGHT"));
                columns.Add(new Export.ExcelGridTextColumn(Language.Get("Lang.PriceWeight"), "WEIGHT"));
                columns.Add(new Export.ExcelGridTextColumn(Language.Get("Lang.Fee"), "TOTAL_AMOUNT"));
                columns.Add(new Export.ExcelGridTextColumn(Language.Get("Lang.Des"), "DES"));
                columns.Add(new Export.ExcelGridTextColumn(Language.Get("Lang.ExpressModel"), "EXPRESS_MODEL_NAME"));
                columns.Add(new Export.ExcelGridTextColumn(Language.Get("Lang.ServiceType"), "SERVICE_TYPE_NAME"));
                columns.Add(new Export.ExcelGridTextColumn(Language.Get("Lang.OperationMemo"), "OPER_MEMO"));
                ExportWindow win = new ExportWindow();
                (win.DataContext as ExportViewModel).DataSouce = Data;
                (win.DataContext as ExportViewModel).Columns = columns;
                (win.DataContext as ExportViewModel).Name = Language.Get("Lang.CheckIn");
                win.Show();
            }

        }
        /// <summary>
        /// Prefers the selected row's WAYBILL_NUM over WaybillNum, the opposite order from
        /// PreOrder, and stops with a prompt when the chosen number is blank.
        /// </summary>
        private void Print() {
            try {
                string waybillNum = string.Empty;
                if (this.Row != null) {
                    // DBNull.ToString() returns an empty string, so a row without a waybill number
                    // is rejected by the blank check below.
                    waybillNum = this.Row["WAYBILL_NUM"].ToString();
                } else {
                    waybillNum = this.WaybillNum;
                }
                if (string.IsNullOrWhiteSpace(waybillNum)) {
                    MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
                    return;
                }
                // The print dialog supplies paper size, order source and label template; nothing
                // is sent when it is cancelled.
                Dictionary<string, object> _parameters = new Dictionary<string, object>();
                PrintWindow win = new PrintWindow();
                (win.DataContext as PrintViewModel).PaperSizeVisi = "Visible";
                (win.DataContext as PrintViewModel).OrderVisi = "Visible";
                (win.DataContext as PrintViewModel).PrintTempleteVisi = "Visible";
                (win.DataContext as PrintViewModel).Type = "ORDER";
                if (win.ShowDialog() == true) {
                    string size = (win.DataContext as PrintViewModel).PaperSize;
                    string source = (win.DataContext as PrintViewModel).OrderSource;
                    string lableName = (win.DataContext as PrintViewModel).LableName;
                    // The body is a JSON object with keys waybillNum, size, type, source and
                    // labelName, with type fixed to PDF, posted to /label with a timeout argument
                    // of 300000.
                    _parameters.Add("waybillNum", waybillNum);
                    _parameters.Add("size", size);
                    _parameters.Add("type", "PDF");
                    _parameters.Add("source", source);
                    _parameters.Add("labelName", lableName);
                    var input = JsonConvert.SerializeObject(_parameters);
                    var _result = DataRequest.Post<string>("/label", input, 300000, true);
                    // Success needs both a success status and non-empty data; otherwise the
                    // failure text is shown with the server message appended.
                    if (_result.Status == "success" && !string.IsNullOrEmpty(_result.Data)) {
                        string filePath = System.Environment.CurrentDirectory;
                        string isPath = filePath + @"\DownloadTemplate";
                        // The file goes to a DownloadTemplate folder under the current directory,
                        // named from a fixed prefix, the WaybillNum property and a fourteen-digit
                        // yyyyMMddHHmmss timestamp, so repeated prints of one order produce
                        // separate files.
                        string fileName = isPath + @"\面单-" + WaybillNum + DateTime.Now.ToString("yyyyMMddHHmmss") + ".pdf";
                        // Base64 uses '+' but never spaces, so spaces in the response are turned
                        // back into '+' before decoding so each decodes to its original bits; a
                        // decoding failure is caught by the outer handler.
                        _result.Data = _result.Data.Replace(' ', '+');
                        MemoryStream mem = new MemoryStream(Convert.FromBase64String(_result.Data));
                        byte[] buff = mem.ToArray();
                        try {
                            // The folder is created on first use; File.Create makes an empty file,
                            // which the FileStream opened with FileMode.Create then overwrites
                            // with the PDF bytes.
                            bool flag = Directory.Exists(isPath);
                            if (!flag) {
                                Directory.CreateDirectory(isPath);
                            }
                            FileStream _fs = File.Create(fileName);
                            _fs.Close();
                            using (FileStream fs = new FileStream(fileName, FileMode.Create, FileAccess.Write)) {
                                fs.Write(buff, 0, buff.Length);
                                fs.Flush();
                                fs.Close();
                            }
                            // Process.Start with a file path opens the PDF in the program
                            // associated with .pdf files; a failure while writing or opening the
                            // file is shown by the inner catch.
                            Process.Start(fileName);
                        } catch (Exception ex) {
                            MessageBox.Show(ex.Message);
                        }
                    } else {
                        MessageBox.Show(Language.Get("Lang.PrintFail") + _result.Message);
                    }
                }
            } catch (Exception ex) {
                MessageBox.Show(ex.Message);
            }
        }
    }
}
