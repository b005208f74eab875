/*
 * Drives an inbound check-in screen where parcels are scanned, weighed and turned into orders from
 * matching pre-orders. A scale device attached in the constructor pushes barcode, weight,
 * dimensions and a photo into ReceiveData, which fills the form properties and calls NOInput;
 * NOInput can also run from its command after a number is typed. NOInput passes the scan through a
 * chain of database checks and, if every one passes, calls Save, which posts to /order/addByPre,
 * reacts to the returned code, adds the created order to the top of the grid, starts a background
 * photo upload through Snapshot and may print a label. The bound properties are the state shared
 * between these steps: NO, WaybillNum and Result carry the current parcel, and Message also serves
 * as a mode flag that ReceiveData checks. The remaining commands open dialogs for settings, client
 * choice, pre-order and order editing, batch check-in, export and label printing.
 */
using Controls;
using ICSharpCode.AvalonEdit.Document;
using Primary.Models;
using Primary.Models.Variable;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Newtonsoft.Json;
using Primary.ViewModels.SystemSetting;
using Primary.Views.FM;
using Primary.Views.WIN;
using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Data;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Primary.Utils;
using System.Diagnostics;
using Primary.Views.CS;
using Primary.Views.OM;
using System.Collections.Generic;
using System.Text;
using NLog;
using Primary.Models.Variable.VolumetricWeight;
using Primary.Models.Settings;
using Core;
using Core.Proxy;
using Core.Utils;

namespace Primary.ViewModels
{
    /// <summary>
    /// Bound as the data context of the scan screen. Every property with a backing field raises a
    /// change notification on each set, even when the value is unchanged, so assigning the same
    /// value again still refreshes the view. The form holds one parcel at a time, and each new scan
    /// overwrites it.
    /// </summary>
    public class OrderInboundScanViewModel : NotificationObject
    {
        /// <summary>
        /// Each command wraps one method and has no can-execute check, so all of them stay enabled.
        /// SaveCommand reaches Save through Comfirm, which skips the weight, duplicate, intercept
        /// and pre-order checks that NOInput runs first.
        /// </summary>
        public DelegateCommand NOInputCommand { get; private set; }
        public DelegateCommand WeightInputCommand { get; private set; }
        public DelegateCommand SaveCommand { get; private set; }
        public DelegateCommand ClientCommand { get; private set; }
        public DelegateCommand PrintCommand { get; private set; }
        public DelegateCommand SettingCommand { get; private set; }
        public DelegateCommand ShowOrderPreCommand { get; private set; }
        public DelegateCommand BatchCheckInCommand { get; private set; }
        public DelegateCommand DetailCommand { get; private set; }
        public DelegateCommand ExportCommand { get; private set; }


        /// <summary>
        /// Set only by ReceiveData, together with NO. ClearData does not reset it, so after the
        /// form is cleared it still shows the last barcode the scale sent.
        /// </summary>
        private string _recevieWaybillnumber;
        public string RecevieWaybillnumber { get { return _recevieWaybillnumber; } set { _recevieWaybillnumber = value; RaisePropertyChanged("RecevieWaybillnumber"); } }

        /// <summary>
        /// Only ever set to true here, at the end of Save when the form is cleared. Because the
        /// setter raises the change on every set, the view can move focus back to the number field
        /// after every scan.
        /// </summary>
        private bool _isWaybillnumberFocus;
        public bool IsWaybillnumberFocus { get { return _isWaybillnumberFocus; } set { _isWaybillnumberFocus = value; RaisePropertyChanged("IsWaybillnumberFocus"); } }

        private VideoCaptureWindow _videoCaptureWindow;

        /// <summary>
        /// The pre-order row found by the last successful NOInput lookup, read through upper-case
        /// column keys such as ID, PIECES and WAYBILL_NUM. Save's code -1 branch reads it to fill
        /// Attributes, so it has to come from the same scan that led to that Save. It is set to
        /// null only when the lookup finds nothing.
        /// </summary>
        private Dictionary<string, object> _result;
        public Dictionary<string, object> Result { get { return _result; } set { _result = value; RaisePropertyChanged("Result"); } }

        /// <summary>
        /// Display text for the pricing type. NOInput sets it only when the type is missing, which
        /// gives the weight text, or when the type equals Quality; any other type value leaves the
        /// text as it was.
        /// </summary>
        private string _volumetricTypeStr;
        public string VolumetricTypeStr { get { return _volumetricTypeStr; } set { _volumetricTypeStr = value; RaisePropertyChanged("VolumetricTypeStr"); } }

        /// <summary>
        /// Filled from the VOLUMETRIC_VALIDATED column of the pre-order in NOInput, for display.
        /// </summary>
        private int? _volumetricValidated;

        public int? VolumetricValidated { get { return _volumetricValidated; } set { _volumetricValidated = value; RaisePropertyChanged("VolumetricValidated"); } }

        /// <summary>
        /// Set in NOInput only when the pre-order has a non-empty model code, and sent to the
        /// server by Save. ClearData does not reset it.
        /// </summary>
        private string _expressModelCode;
        public string ExpressModelCode { get { return _expressModelCode; } set { _expressModelCode = value; RaisePropertyChanged("ExpressModelCode"); } }

        /// <summary>
        /// Turned on only by Save when the server answers code -1, so that the size fields can be
        /// edited. ClearData turns it off again.
        /// </summary>
        private bool _isEnabled = false;
        public bool IsEnabled { get { return _isEnabled; } set { _isEnabled = value; RaisePropertyChanged("IsEnabled"); } }

        /// <summary>
        /// Grid source for the orders created in this session. The constructor defines its columns,
        /// and Save inserts each new order at index 0, so the newest order is on top. Export passes
        /// it to the export window.
        /// </summary>
        private DataTable _data;
        public DataTable Data { get { return _data; } set { _data = value; RaisePropertyChanged("Data"); } }


        /// <summary>
        /// The selected grid row. Detail requires it, PreOrder falls back to it when no waybill has
        /// been scanned, and Print prefers it unless the print is automatic.
        /// </summary>
        private DataRowView _row;
        public DataRowView Row { get { return _row; } set { _row = value; RaisePropertyChanged("Row"); } }


        /// <summary>
        /// ExpressName, ServiceType and Des are filled from the pre-order and read aloud in NOInput
        /// when the matching settings flags are on.
        /// </summary>
        private string _expressName;
        public string ExpressName { get { return _expressName; } set { _expressName = value; RaisePropertyChanged("ExpressName"); } }

        private string _serviceType;
        public string ServiceType { get { return _serviceType; } set { _serviceType = value; RaisePropertyChanged("ServiceType"); } }

        private string _des;
        public string Des { get { return _des; } set { _des = value; RaisePropertyChanged("Des"); } }

        /// <summary>
        /// The number being processed, either typed by the operator or set from the scale barcode.
        /// NOInput may replace it with the normalised form, and selectDesByNo queries by its
        /// trimmed value.
        /// </summary>
        private string _no;
        public string NO { get { return _no; } set { _no = value; RaisePropertyChanged("NO"); } }

        /// <summary>
        /// Taken from the pre-order's waybill_num column, not from NO. When a scan matches the
        /// pre-order through its transfer number the two differ, and Save, PreOrder and Print all
        /// use this value.
        /// </summary>
        private string _waybillNum;
        public string WaybillNum { get { return _waybillNum; } set { _waybillNum = value; RaisePropertyChanged("WaybillNum"); } }

        /// <summary>
        /// Used as a filter in the pre-order lookup when InputType includes the Client flag. The
        /// Client dialog sets it, and ClearData resets it to null after each processed scan.
        /// </summary>
        private int? _clientId;
        public int? ClientId { get { return _clientId; } set { _clientId = value; RaisePropertyChanged("ClientId"); } }

        private string _clientName;
        public string ClientName { get { return _clientName; } set { _clientName = value; RaisePropertyChanged("ClientName"); } }

        /// <summary>
        /// Set to true when the server asks for dimensions (code -1), so the view can move focus to
        /// the size fields.
        /// </summary>
        private bool _isSizeFocus;
        public bool IsSizeFocus { get { return _isSizeFocus; } set { _isSizeFocus = value; RaisePropertyChanged("IsSizeFocus"); } }
        /// <summary>
        /// Length, Width and Height come from the scale reading, or from the operator after code
        /// -1, and are sent in Save's payload as nullable integers.
        /// </summary>
        private int? _length;
        public int? Length { get { return _length; } set { _length = value; RaisePropertyChanged("Length"); } }
        private int? _width;
        public int? Width { get { return _width; } set { _width = value; RaisePropertyChanged("Width"); } }
        private int? _height;
        public int? Height { get { return _height; } set { _height = value; RaisePropertyChanged("Height"); } }
        /// <summary>
        /// The weight in the numeric form that NOInput checks and Save sends. ReceiveData sets it
        /// directly, and ScaleWeightText sets it indirectly.
        /// </summary>
        private decimal? _scaleWeight;
        public decimal? ScaleWeight { get { return _scaleWeight; } set { _scaleWeight = value; RaisePropertyChanged("ScaleWeight"); } }
        private string _scaleWeightText;
        public string ScaleWeightText
        {
            get { return _scaleWeightText; }
            set
            {
                _scaleWeightText = value;
                RaisePropertyChanged("ScaleWeightText");
                // Text that does not parse as a number clears ScaleWeight. This keeps the numeric
                // weight in step with what was typed.
                decimal code = new decimal();
                if (decimal.TryParse(_scaleWeightText, out code))
                {
                    ScaleWeight = code;
                }
                else
                {
                    ScaleWeight = null;
                }
            }
        }
        private decimal? _weight;
        public decimal? Weight { get { return _weight; } set { _weight = value; RaisePropertyChanged("Weight"); } }
        private string _memo;
        public string Memo { get { return _memo; } set { _memo = value; RaisePropertyChanged("Memo"); } }
        /// <summary>
        /// Base64 image from the last scale reading. Snapshot serialises it into its payload before
        /// starting its thread, so the ClearData that follows Save does not empty the upload.
        /// </summary>
        private string _pictureBase64;
        public string PictureBase64 { get { return _pictureBase64; } set { _pictureBase64 = value; RaisePropertyChanged("PictureBase64"); } }
        /// <summary>
        /// Status text for the operator. Its value also acts as state: while it equals the
        /// size-required text, ReceiveData ignores new readings.
        /// </summary>
        private string _message;
        public string Message { get { return _message; } set { _message = value; RaisePropertyChanged("Message"); } }
        /// <summary>
        /// Null before the first scan, then true or false for the outcome of the last step, so the
        /// view can style the message.
        /// </summary>
        private bool? _isSuccess;
        public bool? IsSuccess { get { return _isSuccess; } set { _isSuccess = value; RaisePropertyChanged("IsSuccess"); } }

        private List<Destination> _destinationg;
        public List<Destination> Destination { get { return _destinationg; } set { _destinationg = value; RaisePropertyChanged("Destination"); } }

        /// <summary>
        /// Divisor used for volumetric weight, shown as "÷" followed by the value. This property
        /// and the two below are plain auto-properties, so setting them raises no change
        /// notification.
        /// </summary>
        public int? VolumetricMethod { get; set; }

        public decimal? VolumetricRate { get; set; }
        public int VolumetricType { get; set; }
        /// <summary>
        /// Label and value pairs shown when the server asks for dimensions; the keys are localised
        /// labels. ClearData sets it to null.
        /// </summary>
        private Dictionary<string, object> _attributes;
        public Dictionary<string, object> Attributes { get { return _attributes; } set { _attributes = value; RaisePropertyChanged("Attributes"); } }

        /// <summary>
        /// The default of 3 combines the number flags of EnmInputType, which decides which columns
        /// the pre-order lookup matches.
        /// </summary>
        private int _inputType = 3;
        /// <summary>
        /// The setter also raises a change for FilterClient, so a binding with that name is
        /// re-evaluated whenever the input flags change.
        /// </summary>
        public int InputType
        {
            get { return _inputType; }
            set
            {
                _inputType = value;
                RaisePropertyChanged("InputType");
                RaisePropertyChanged("FilterClient");
            }
        }

        /// <summary>
        /// The settings are read again on every access, so changes saved in the settings window
        /// take effect without recreating this view model.
        /// </summary>
        private BRIVABEX.Models.Settings.OrderInputPreSettingModel SettingValue { get { return SerializeUtils.Get<BRIVABEX.Models.Settings.OrderInputPreSettingModel>(); } }

        private WeighingSettingViewModel _weighingSettingViewModel;

        /// <summary>
        /// NLog logger for this class, used for the raw scale readings and for the photo upload
        /// attempts.
        /// </summary>
        Logger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// True only while the automatic print that Save starts on the dispatcher is running. Print
        /// reads it to ignore the selected row.
        /// </summary>
        private bool _isAutoPrint;

        /// <summary>
        /// Builds the commands and the grid columns, then attaches ReceiveData to one scale device.
        /// From then on, each reading that device delivers enters the scan flow through
        /// ReceiveData.
        /// </summary>
        public OrderInboundScanViewModel()
        {
            NOInputCommand = new DelegateCommand(NOInput);
            WeightInputCommand = new DelegateCommand(WeightInput);
            SettingCommand = new DelegateCommand(Setting);
            ClientCommand = new DelegateCommand(Client);
            PrintCommand = new DelegateCommand(Print);
            SaveCommand = new DelegateCommand(Comfirm);
            ShowOrderPreCommand = new DelegateCommand(PreOrder);
            BatchCheckInCommand = new DelegateCommand(BatchCheckIn);
            DetailCommand = new DelegateCommand(Detail);
            ExportCommand = new DelegateCommand(Export);

            // Column names match the upper-case keys of the order query in Save, so a new row is
            // filled by copying key to key. Columns added by name alone are string-typed, so
            // weights and amounts are held as text; only IsSelected is a bool, for a check box.
            Data = new DataTable();
            Data.Columns.Add("ID");
            Data.Columns.Add("CLIENT_ID");
            Data.Columns.Add("CLIENT_NAME");
            Data.Columns.Add("WAYBILL_NUM");
            Data.Columns.Add("TRANSFER_NUM");
            Data.Columns.Add("VOLUMETRIC_WEIGHT");
            Data.Columns.Add("SCALE_WEIGHT");
            Data.Columns.Add("WEIGHT");
            Data.Columns.Add("TOTAL_AMOUNT");
            Data.Columns.Add("DES");
            Data.Columns.Add("SERVICE_TYPE_NAME");
            Data.Columns.Add("EXPRESS_MODEL_NAME");
            Data.Columns.Add("OPER_MEMO");
            Data.Columns.Add("IsSelected", typeof(bool));

            // If no scale is named in the settings, the first registered scale device is started.
            // Otherwise only the device whose name matches is started. When nothing matches, no
            // device starts.
            ScanWeightSettingModel scanWeightSetting = SerializeUtils.Get<ScanWeightSettingModel>();
            if (scanWeightSetting.Name == null)
            {
                if (Global.ScanWeightData == null)
                {
                    MessageBox.Show("系统暂未对接任何电子秤");
                }
                else
                    Global.ScanWeightData[0].Start(this.ReceiveData);
            }
            else if (Global.ScanWeightData != null)
            {
                foreach (var item in Global.ScanWeightData)
                {
                    if (item.Name == scanWeightSetting.Name)
                    {
                        item.Start(this.ReceiveData);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Builds a MEF catalog from this assembly plus every *.dll in the application base
        /// directory, then composes the container's parts into this object to satisfy any imports
        /// it declares.
        /// </summary>
        private void Compose()
        {
            var pahtString = AppDomain.CurrentDomain.BaseDirectory;
            var catalog = new AggregateCatalog(new AssemblyCatalog(Assembly.GetExecutingAssembly()), new DirectoryCatalog(pahtString, "*.dll"));
            var container = new CompositionContainer(catalog);
            container.ComposeParts(this);
        }

        #region single

        /// <summary>
        /// Runs the gates for one scan in a fixed order: a number is present, the number is
        /// normalised, the weight is positive, the number is not already ordered, a pre-order
        /// matches, it has at most one piece, its model is within the age limit, and it has a
        /// volumetric type. Each failing gate sets IsSuccess to false, sets and speaks a message,
        /// and returns, usually after ClearData. Any exception is shown in a message box.
        /// </summary>
        public void NOInput()
        {
            try
            {
                if (string.IsNullOrEmpty(NO))
                {
                    // An empty number returns without ClearData, so a weight or size already on
                    // the form stays there for the next attempt.
                    IsSuccess = false;
                    Message = Language.Get("Lang.ScanWaybillNumber");

                    Speech.SpeakAsync(Message);

                    return;
                }

                // A non-empty normalised number replaces the scanned one. An empty result keeps
                // the raw scan.
                string re = Primary.Utils.WaybillNumberRule.ReturnNo(NO);

                if (!string.IsNullOrEmpty(re))
                {
                    NO = re;
                }

                // Weight must be positive before any database lookup. Both a zero reading and a
                // missing reading clear the form.
                if (ScaleWeight == null || ScaleWeight <= 0)
                {
                    IsSuccess = false;
                    Message = Speech.Setting.CheckIn.WeightRequired;
                    Speech.SpeakAsync(Speech.Setting.CheckIn.WeightRequired);
                    ClearData();
                    return;
                }

                // Both the duplicate check and the intercept check run before either result is
                // looked at. A duplicate stops the flow. An interception only sets the message and
                // speech, and processing continues.
                string res = VerifyTheData(NO.Trim());
                string ins = Intercept(NO.Trim());
                // When both checks hit, only the duplicate message appears, because the duplicate
                // branch is tested first and returns.
                if (res != "")
                {
                    IsSuccess = false;
                    Message = res;
                    Speech.SpeakAsync(Speech.Setting.CheckIn.OrderProcessed);
                    ClearData();
                    return;
                }
                else if (ins != "")
                {
                    IsSuccess = false;
                    Message = ins;
                    Speech.SpeakAsync(Speech.Setting.CheckOut.PassRequired);
                }

                // All joins are left joins, so a pre-order without a client, service type, model
                // or price still returns a row, with those columns null. The client subquery drops
                // clients whose feature is 'test' in any letter case; for such a client the row
                // still matches and only the client columns are null.
                string sql = @"
                    select t.id,
                           t.client_id,
                           t.express_model_code,
                           t3.volumetric_method,
                           t3.volumetric_ratio,
                           t3.volumetric_type,
                           t4.discount          as price_discount,
                           t4.customs_fee,
                           t4.fuel_fee,
                           t3.name              as express_model_name,
                           t3.volumetric_rule,
                           t3.volumetric_validated,
                           t1.name              as client_name,
                           t1.manager_name,
                           t.cargo_type,
                           t.service_type_id,
                           t2.name              as service_type_name,
                           t.weight,
                           t.des,
                           t.pieces,
                           t.waybill_num,
                           t.transfer_num,
                           t.refer_num,
                           t.source,
                           t.memo
                      from t_order_pre t
                      left join (select * from t_client c where upper( c.feature)!=upper( 'test') or c.feature is null) t1
                        on t.client_id = t1.id
                      left join t_service_type t2
                        on t.service_type_id = t2.id
                      left join t_express_model t3
                        on t.express_model_code = t3.code
                      left join t_price t4 
                        on t3.price_list_id = t4.id
                     where 1 = 1
                        ";

                string temp = "";
                List<object> parameters = new List<object>();
                // InputType is a bit mask tested flag by flag. Each flag that is set adds one "or"
                // clause and one parameter, so the placeholders and the parameter list stay in the
                // same order.
                if ((InputType & (int)EnmInputType.MailNum) == (int)EnmInputType.MailNum)
                {
                    temp = temp + "or t.waybill_num = ? ";
                    parameters.Add(NO);
                }
                if ((InputType & (int)EnmInputType.WayBillNum) == (int)EnmInputType.WayBillNum)
                {
                    temp = temp + "or t.transfer_num = ? ";
                    parameters.Add(NO);
                }
                // Removes the leading "or" from the first clause. For example, with both number
                // flags set, temp is "or t.waybill_num = ? or t.transfer_num = ? " and this yields
                // "t.waybill_num = ? or t.transfer_num = ? ". InputType must include MailNum or
                // WayBillNum, because Substring(2) on an empty temp throws.
                sql = sql + " and (" + temp.Substring(2) + ") ";

                if ((InputType & (int)EnmInputType.Client) == (int)EnmInputType.Client)
                {
                    // The client filter is written into the SQL text and adds no parameter, so the
                    // placeholders and the parameters list still match one to one.
                    sql = sql + " and t.client_id = '" + ClientId + "'";
                }

                // The reads that follow expect the result to be keyed by upper-case column names,
                // with one value per column.
                Result = DataRequest.QueryDictionary(sql, parameters.ToArray(), true);
                object foundId;
                // A missing row, or one without an ID, is treated as "no pre-order". Result is
                // reset so that later steps cannot read stale data from a previous scan.
                if (Result == null || !Result.TryGetValue("ID", out foundId) || foundId == null)
                {
                    Result = null;
                    IsSuccess = false;
                    Message = Speech.Setting.CheckIn.OrderRequired;
                    Speech.SpeakAsync(Speech.Setting.CheckIn.OrderRequired);
                    ClearData();
                    return;
                }
                // A null piece count makes the lifted comparison below false, so a pre-order
                // without a count passes this gate.
                var pieces = Converter.Convert<int?>(Result["PIECES"]);

                // Multi-piece pre-orders are refused on this screen. The bracket characters are
                // stripped only from the spoken copy, so the shown Message keeps them.
                if (pieces > 1)
                {
                    IsSuccess = false;
                    Message = Language.Get("Lang.Validate.MultiplePieceTips");
                    Speech.SpeakAsync(Message.Replace("【", "").Replace("】", "").Replace("[", "").Replace("]", ""));
                    ClearData();
                    return;
                }

                // From here on the form shows the pre-order's own values, which Save later sends.
                WaybillNum = Converter.Convert<string>(Result["WAYBILL_NUM"]);

                VolumetricValidated = Converter.Convert<int?>(Result["VOLUMETRIC_VALIDATED"]);

                var vm = Converter.Convert<int?>(Result["VOLUMETRIC_METHOD"]);
                // A null method or ratio from the left join falls back to 0, so later displays
                // such as "÷" + VolumetricMethod always show a number.
                if (vm == null)
                {
                    VolumetricMethod = 0;
                }
                else
                {
                    VolumetricMethod = Converter.Convert<int>(Result["VOLUMETRIC_METHOD"]);
                }

                var vr = Converter.Convert<decimal?>(Result["VOLUMETRIC_RATIO"]);
                if (vr == null)
                {
                    decimal vrDecimal = new decimal();
                    VolumetricRate = vrDecimal;
                }
                else
                {
                    VolumetricRate = Converter.Convert<decimal>(Result["VOLUMETRIC_RATIO"]);
                }

                // The type is read as a nullable decimal to test for null, then converted to int
                // for comparison with the EnmPriceType values.
                var volumetricType = Converter.Convert<decimal?>(Result["VOLUMETRIC_TYPE"]);
                if (volumetricType == null)
                {
                    VolumetricType = (int)EnmPriceType.Weight;
                    VolumetricTypeStr = Language.Get("Lang.Enum.VolumetricType." + (int)EnmPriceType.Weight);
                }
                else
                {
                    VolumetricType = Converter.Convert<int>(Result["VOLUMETRIC_TYPE"]);
                    if (VolumetricType == (int)EnmPriceType.Quality)
                    {
                        VolumetricTypeStr = Language.Get("Lang.Enum.VolumetricType." + (int)EnmPriceType.Quality);
                    }
                }


                // Without a model code the age-limit check below is skipped entirely.
                if (!string.IsNullOrEmpty(Converter.Convert<string>(Result["EXPRESS_MODEL_CODE"])))
                {
                    ExpressModelCode = Converter.Convert<string>(Result["EXPRESS_MODEL_CODE"]);
                    // These three values come from the language resources and act as configuration
                    // here: ExpressCode is the code list, Days must convert to a whole number of
                    // days, and Message is the text shown on refusal.
                    var expresscode = Language.Get("ExpressCode");

                    var days = Language.Get("Days");
                    var message = Language.Get("Message");
                    // "ExpressCode" holds a comma-separated list of model codes that are subject
                    // to the age limit. Only the first matching code is checked, then the loop
                    // breaks.
                    string[] codes = expresscode.Split(',');
                    foreach (var code in codes)
                    {

                        if (code == ExpressModelCode)
                        {
                            // The creation date is queried again by WaybillNum, which was set from
                            // this pre-order a few steps earlier.
                            var daydic = DataRequest.QueryDictionary(@"select t.create_date from t_order_pre t where t.waybill_num=?", new object[] { WaybillNum }, true);
                            var now = DateTime.Now;
                            var time = Converter.Convert<DateTime>(daydic["CREATE_DATE"].ToString());
                            TimeSpan sp = now.Subtract(time);
                            // Counts the creation day itself as day one. For example, a record
                            // created 30 hours ago gives sp.Days = 1 and an intervalDay of 2. It
                            // is then compared with the configured "Days" limit.
                            int intervalDay = sp.Days + 1;
                            if (intervalDay > Converter.Convert<int>(days))
                            {
                                IsSuccess = false;
                                Message = message;
                                Speech.SpeakAsync(Message);
                                ClearData();
                                return;
                            }
                            break;
                        }
                    }

                }

                if (!string.IsNullOrEmpty(Converter.Convert<string>(Result["EXPRESS_MODEL_NAME"])))
                {
                    ExpressName = Converter.Convert<string>(Result["EXPRESS_MODEL_NAME"]);
                }

                if (!string.IsNullOrEmpty(Converter.Convert<string>(Result["SERVICE_TYPE_NAME"])))
                {
                    ServiceType = Converter.Convert<string>(Result["SERVICE_TYPE_NAME"]);
                }

                if (!string.IsNullOrEmpty(Converter.Convert<string>(Result["DES"])))
                {
                    Des = Converter.Convert<string>(Result["DES"]);
                }
                var ateExpress = Result["EXPRESS_MODEL_NAME"]?.ToString() ?? "";
                var ateServiceType = Result["SERVICE_TYPE_NAME"]?.ToString() ?? "";
                var ateDes = Result["DES"]?.ToString() ?? "";
                // Each announcement runs only when its settings flag is on. Because SettingValue
                // reloads the settings, each of these four checks reads them again.
                if (SettingValue.IsReadExpressModel)
                {
                    if (!string.IsNullOrEmpty(ExpressName))
                    {
                        // For this model code the method announces and returns before Save, so no
                        // inbound record is sent. The scanned fields are also left uncleared.
                        if (ExpressModelCode == "ZZ-EUB")
                        {
                            Speech.SpeakAsync(Language.Get("Lang.CanNotOpen"));
                            Message += Language.Get("Lang.CanNotOpen");
                            return;
                        }
                        Speech.SpeakAsync(ExpressName);
                    }
                }
                if (SettingValue.IsReadServiceType)
                {
                    if (!string.IsNullOrEmpty(ServiceType))
                    {
                        Speech.SpeakAsync(ServiceType);
                    }
                }
                if (SettingValue.IsReadDes)
                {
                    if (!string.IsNullOrEmpty(Des))
                    {
                        Speech.SpeakAsync(Des);
                    }
                }
                if (SettingValue.IsReadWeight)
                {
                    if (ScaleWeight != null || ScaleWeight == 0)
                    {
                        Speech.SpeakAsync(ScaleWeight.ToString());
                    }

                }


                // A missing volumetric type is checked again here, after the announcements, as the
                // last gate before Save. The earlier null branch only gives the display its
                // default.
                var a = Converter.Convert<int?>(Result["VOLUMETRIC_TYPE"]);
                if (a == null)
                {
                    IsSuccess = false;
                    Message = Language.Get("Lang.CheckExpressCode");
                    Speech.SpeakAsync(Message);
                    ClearData();
                    return;
                }
                // Reached only when every gate has passed. Save then reads the properties this
                // method has just filled.
                Save();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        #endregion
        #region batch


        /// <summary>
        /// Opens the batch check-in window modally, so this screen waits until it closes. Any
        /// exception from it is shown in a message box.
        /// </summary>
        public void BatchCheckIn()
        {
            try
            {
                BatchCheckInWindow batchCheckInWindow = new BatchCheckInWindow();
                batchCheckInWindow.ShowDialog();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        #endregion

        /// <summary>
        /// Posts the current form as one inbound record and reacts to the server's answer. The
        /// response status selects success or failure; on success, the numeric code in Data decides
        /// what happens, as the branches below describe. The form is cleared afterwards except
        /// after code -1, an empty waybill or a null response. An exception speaks the exception
        /// text from the speech settings and shows a message box, leaving the form filled.
        /// </summary>
        public void Save()
        {
            // des is looked up again in t_order_pre through selectDesByNo rather than taken from
            // Des, so it is null when the pre-order has no description. The member names become
            // the JSON property names.
            var data = new
            {
                waybillNum = Converter.Convert<string>(WaybillNum),
                des = selectDesByNo(NO),
                length = Converter.Convert<int?>(Length),
                width = Converter.Convert<int?>(Width),
                height = Converter.Convert<int?>(Height),
                scaleWeight = Converter.Convert<decimal?>(ScaleWeight),
                memo = Converter.Convert<string>(Memo),
                expressModelCode = ExpressModelCode,
            };
            // Without a waybill number nothing is posted, nothing is spoken and the form is kept,
            // so the operator can scan again.
            if (string.IsNullOrWhiteSpace(data.waybillNum))
            {
                IsSuccess = false;
                Message = Language.Get("Lang.Tips.DataRequired");
            }
            else
            {
                try
                {
                    var json = JsonConvert.SerializeObject(data);
                    // The answer is read below through Status, Message, Data.Code and Data.Value;
                    // for codes 1 and 100, Data.Value is used as the ID of the new order.
                    var result = DataRequest.Post<ReturnData>("/order/addByPre", json, 300000);
                    // A null response leaves the form as it is, without any message.
                    if (result == null)
                    {
                        return;
                    }
                    // The response codes are not exclusive branches. Each one is tested in turn,
                    // and code -1 returns early so that the form stays filled for size entry.
                    if (result.Status == "success") //POST 成功
                    {
                        // Code 1 and code 100 both create an order: they upload the photo, insert
                        // the new row at the top of the grid, and optionally print. They differ
                        // only in the message that is spoken.
                        if (Converter.Convert<int>(result.Data.Code) == 1)
                        {
                            IsSuccess = true;
                            Message = Speech.Setting.CheckIn.SizeRequiredWarn;
                            Speech.SpeakAsync(Speech.Setting.CheckIn.SizeRequiredWarn);

                            // The photo upload is started before the order row is queried, so it
                            // runs in the background while the grid is being updated.
                            Snapshot(Converter.Convert<int?>(result.Data.Value));

                            // Reads the new order back by ID with the same kind of joins and
                            // test-client filter as the pre-order lookup, so the grid row shows
                            // names instead of IDs.
                            string sql = @"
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
                           t1.weight,
                           t1.total_amount,
                           t1.oper_memo
                      from t_order t1
                      left join (select * from t_client c where upper( c.feature)!=upper( 'test') or c.feature is null) t2
                        on t1.client_id = t2.id
                      left join t_service_type t3
                        on t1.service_type_id = t3.id
                      left join t_express_model t4
                        on t1.express_model_code = t4.code
                     where t1.id = ?
                ";
                            // Each value is copied under the same key into the matching grid
                            // column.
                            var dictionary = DataRequest.QueryDictionary(sql, new object[] { Converter.Convert<int>(result.Data.Value) }, true);
                            var newRow = Data.NewRow();
                            newRow["ID"] = dictionary["ID"];
                            newRow["CLIENT_ID"] = dictionary["CLIENT_ID"];
                            newRow["CLIENT_NAME"] = dictionary["CLIENT_NAME"];
                            newRow["WAYBILL_NUM"] = dictionary["WAYBILL_NUM"];
                            newRow["TRANSFER_NUM"] = dictionary["TRANSFER_NUM"];
                            newRow["VOLUMETRIC_WEIGHT"] = dictionary["VOLUMETRIC_WEIGHT"];
                            newRow["SCALE_WEIGHT"] = dictionary["SCALE_WEIGHT"];
                            newRow["WEIGHT"] = dictionary["WEIGHT"];
                            newRow["TOTAL_AMOUNT"] = dictionary["TOTAL_AMOUNT"];
                            newRow["DES"] = dictionary["DES"];
                            newRow["SERVICE_TYPE_NAME"] = dictionary["SERVICE_TYPE_NAME"];
                            newRow["EXPRESS_MODEL_NAME"] = dictionary["EXPRESS_MODEL_NAME"];
                            newRow["OPER_MEMO"] = dictionary["OPER_MEMO"];
                            // New rows start unticked in the selection column.
                            newRow["IsSelected"] = false;
                            // Rows are added on the UI thread because Save can be reached from
                            // scale callbacks through ReceiveData.
                            Application.Current.Dispatcher.Invoke(new Action(() =>
                            {
                                //添加数据
                                Data.Rows.InsertAt(newRow, 0);
                            }));
                            // Dispatcher.Invoke waits for the delegate, and Print opens a modal
                            // dialog, so Save does not continue until the print dialog is closed.
                            // Print catches its own exceptions, so the flag is reset inside the
                            // same delegate once Print returns.
                            if (SettingValue.IsAutoPrint)
                            {
                                Application.Current.Dispatcher.Invoke(new Action(() =>
                                {
                                    _isAutoPrint = true;
                                    this.Print();
                                    _isAutoPrint = false;
                                }));
                            }
                        }
                        if (Converter.Convert<int?>(result.Data.Code) == 100)
                        {
                            var id = result.Data.Value;
                            IsSuccess = true;
                            Message = Speech.Setting.CheckIn.InputSuccess;
                            Speech.SpeakAsync(Speech.Setting.CheckIn.InputSuccess);

                            Snapshot(Converter.Convert<int?>(result.Data.Value));

                            string sql = @"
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
                           t1.weight,
                           t1.total_amount,
                           t1.oper_memo
                      from t_order t1
                      left join (select * from t_client c where upper( c.feature)!=upper( 'test') or c.feature is null) t2
                        on t1.client_id = t2.id
                      left join t_service_type t3
                        on t1.service_type_id = t3.id
                      left join t_express_model t4
                        on t1.express_model_code = t4.code
                     where t1.id = ?";

                            // Same read-back and row copy as in the code 1 branch.
                            Dictionary<string, object> dic = DataRequest.QueryDictionary(sql, new object[] { Converter.Convert<int>(result.Data.Value) }, true);
                            var newRow = Data.NewRow();
                            newRow["ID"] = dic["ID"];
                            newRow["CLIENT_ID"] = dic["CLIENT_ID"];
                            newRow["CLIENT_NAME"] = dic["CLIENT_NAME"];
                            newRow["WAYBILL_NUM"] = dic["WAYBILL_NUM"];
                            newRow["TRANSFER_NUM"] = dic["TRANSFER_NUM"];
                            newRow["VOLUMETRIC_WEIGHT"] = dic["VOLUMETRIC_WEIGHT"];
                            newRow["SCALE_WEIGHT"] = dic["SCALE_WEIGHT"];
                            newRow["WEIGHT"] = dic["WEIGHT"];
                            newRow["TOTAL_AMOUNT"] = dic["TOTAL_AMOUNT"];
                            newRow["DES"] = dic["DES"];
                            newRow["SERVICE_TYPE_NAME"] = dic["SERVICE_TYPE_NAME"];
                            newRow["EXPRESS_MODEL_NAME"] = dic["EXPRESS_MODEL_NAME"];
                            newRow["OPER_MEMO"] = dic["OPER_MEMO"];
                            newRow["IsSelected"] = false;
                            Application.Current.Dispatcher.Invoke(new Action(() =>
                            {
                                //添加数据
                                Data.Rows.InsertAt(newRow, 0);
                            }));
                            if (SettingValue.IsAutoPrint)
                            {
                                Application.Current.Dispatcher.Invoke(new Action(() =>
                                {
                                    _isAutoPrint = true;
                                    this.Print();
                                    _isAutoPrint = false;
                                }));
                            }
                        }
                        // Code -1 asks for dimensions. Focus moves to the size fields, editing is
                        // enabled, and pre-order details taken from Result are shown. Because of
                        // the early return, ClearData is skipped.
                        if (Converter.Convert<int?>(result.Data.Code) == -1)
                        {
                            IsSuccess = false;
                            Message = Speech.Setting.CheckIn.SizeRequired;
                            Speech.SpeakAsync(Speech.Setting.CheckIn.SizeRequired);
                            IsSizeFocus = true;
                            IsEnabled = true;
                            // The client entry combines ID and name; for example, CLIENT_ID 12 and
                            // CLIENT_NAME "North" give "[12]North". The pre-order weight gets a
                            // "KG" suffix and the method a "÷" prefix, so a method of 6000 shows
                            // as "÷6000".
                            var attributes = new Dictionary<string, object> { { Language.Get("Lang.Des"), Result["DES"] } };
                            attributes.Add(Language.Get("Lang.Client"), "[" + Result["CLIENT_ID"]?.ToString() + "]" + Result["CLIENT_NAME"]?.ToString());
                            attributes.Add(Language.Get("Lang.HandlePerson"), Result["MANAGER_NAME"]);
                            attributes.Add(Language.Get("Lang.WaybillNumber"), Result["WAYBILL_NUM"]);
                            attributes.Add(Language.Get("Lang.ExpressModel"), Result["EXPRESS_MODEL_NAME"]);
                            attributes.Add(Language.Get("Lang.PreWeight"), Result["WEIGHT"]?.ToString() + "KG");
                            attributes.Add(Language.Get("Lang.BubbleCountingMethod"), "÷" + VolumetricMethod);
                            attributes.Add(Language.Get("Lang.VolumetricType"), VolumetricTypeStr);
                            Attributes = attributes;
                            return;
                        }
                        // Code 2 only sets the pass-required message, then falls through to
                        // ClearData like every branch that does not return.
                        if (Converter.Convert<int?>(result.Data.Code) == 2)
                        {
                            IsSuccess = false;
                            Message = Speech.Setting.CheckIn.PassRequired;
                            Speech.SpeakAsync(Speech.Setting.CheckIn.PassRequired);
                        }
                        // The message box is modal, so the form is cleared only after the operator
                        // dismisses it. IsSuccess keeps its previous value in this branch. A
                        // success status with any code not handled here simply clears the form.
                        if (Converter.Convert<int?>(result.Data.Code) == 3)//超出了派件区域 计费标准未知 正常开箱
                        {
                            Message = Language.Get("Lang.Speech.CheckIn.AbnormalCost");
                            MessageBox.Show(Message);
                        }
                    }
                    else
                    {
                        // On a failure status the server's own message is displayed, while only a
                        // generic failure phrase is spoken.
                        IsSuccess = false;
                        Message = result.Message;
                        Speech.SpeakAsync(Language.Get("Lang.DoFailed"));
                    }

                    // Every branch that does not return clears the form and moves focus back to
                    // the waybill field, ready for the next scan.
                    ClearData();
                    IsWaybillnumberFocus = true;
                }
                catch (Exception ex)
                {
                    Speech.SpeakAsync(Speech.Setting.Exception);
                    MessageBox.Show(ex.Message);
                }
            }
        }

        /// <summary>
        /// Handler of SaveCommand. Because it goes straight to Save, the operator can submit the
        /// dimensions entered after a code -1 answer without NOInput's lookups running again.
        /// </summary>
        public void Comfirm()
        {
            Save();
        }

        /// <summary>
        /// The choice is taken only when the dialog returns true; cancelling keeps the previous
        /// client.
        /// </summary>
        public void Client()
        {
            ClientSelectWindow clientSelectWindow = new ClientSelectWindow();
            var r = clientSelectWindow.ShowDialog();
            if (r == true)
            {
                ClientId = clientSelectWindow.ClientId;
                ClientName = clientSelectWindow.ClientName;
            }
        }

        /// <summary>
        /// 校验数据 判断是否重复下单
        /// </summary>
        /// <returns></returns>
        public string VerifyTheData(string WaybillNum)
        {
            // Returns an empty string when no order with this number exists as a waybill or
            // transfer number. Otherwise it returns a message with the time the order was created.
            // Callers compare the result with "".
            var message = "";
            Dictionary<string, object> dictionary = new Dictionary<string, object>();
            // The parameter hides the WaybillNum property. The same value is bound to both
            // placeholders, so the order is found whether the number is its waybill number or its
            // transfer number.
            var sql = @"select t.waybill_num,t.create_date from t_order t where t.waybill_num=? or t.transfer_num=?";
            dictionary = DataRequest.QueryDictionary(sql, new object[] { WaybillNum, WaybillNum }, true);
            // The message ends with the creation time in the "yyyy-MM-dd HH:mm" format.
            if (dictionary["WAYBILL_NUM"] != null)
            {
                message = WaybillNum + Language.Get("Lang.Ordered") + " " + Language.Get("Lang.OperationTime") + ":" + Converter.Convert<DateTime>(dictionary["CREATE_DATE"]).ToString("yyyy-MM-dd HH:mm");
            }
            return message;
        }

        /// <summary>
        /// Returns an empty string unless an intercept record with a non-zero status exists for
        /// this number and is linked to a non-test client's pre-order.
        /// </summary>
        public string Intercept(string WaybillNum)
        {
            var message = "";
            Dictionary<string, object> dictionary = new Dictionary<string, object>();
            // The query uses Oracle syntax: nvl turns a missing p.order_id into 0, and (+) marks
            // an outer join on t_order, so a pre-order without an order still matches. The join to
            // the client subquery is inner, so intercepts on pre-orders without a client, or with
            // a test client, are not reported.
            var sql = @" select t.id,
                                                 t.source,
                                                 t.reason,
                                                 t.description,
                                                 t.create_user,
                                                 t.create_date,
                                                 t.modify_user,
                                                 t.modify_date,
                                                 o.transfer_num,
                                                 t.status,
                                                 t.waybill_num,
                                                 o.client_id,
                                                 o.express_model_code,
                                                 c.name
                                            from t_order_intercept t,
                                                 t_order_pre p,
                                                 t_order o,
                                                 (select *
                                                    from t_client c
                                                   where upper(c.feature) != upper('test')
                                                      or c.feature is null) c
                                           where (t.waybill_num = p.waybill_num or t.waybill_num = p.transfer_num)
                                             and nvl(p.order_id, 0) = o.id(+)
                                             and p.client_id = c.id
                                             and t.status != 0
		                                          and t.waybill_num = ?";
            // Unlike VerifyTheData, this compares the number only with the intercept record's
            // t.waybill_num.
            dictionary = DataRequest.QueryDictionary(sql, new object[] { WaybillNum }, true);
            if (dictionary["WAYBILL_NUM"] != null)
            {
                message = WaybillNum + Language.Get("Lang.AlredyIntercept") + " " + Language.Get("Lang.OperationTime") + ":" + Converter.Convert<DateTime>(dictionary["CREATE_DATE"]).ToString("yyyy-MM-dd HH:mm");
            }
            return message;
        }

        /// <summary>
        /// Resets the scan inputs only. Result, ExpressName, ServiceType and Des keep their
        /// previous values until the next lookup overwrites them.
        /// </summary>
        public void ClearData()
        {
            NO = null;
            WaybillNum = null;
            ClientId = null;
            ClientName = null;
            Length = null;
            Width = null;
            Height = null;
            ScaleWeight = null;
            // Setting the text also sets ScaleWeight to null, because "" does not parse.
            ScaleWeightText = "";
            Width = null;
            Memo = null;
            PictureBase64 = null;
            // Turning IsEnabled off locks the size fields again, and a null Attributes clears the
            // details panel shown for code -1.
            IsEnabled = false;
            Attributes = null;
        }

        /// <summary>
        /// 详情
        /// </summary>
        public void Detail()
        {
            int? id = null;
            int? clientId = null;
            string waybillNum = null;
            if (Row != null)
            {
                // Grid columns hold text, so the IDs are converted back to nullable integers here.
                id = Converter.Convert<int?>(Row["ID"]);
                clientId = Converter.Convert<int?>(Row["CLIENT_ID"]);
                waybillNum = Converter.Convert<string>(Row["WAYBILL_NUM"]);
                OrderEditingWindow orderEditingWindow = new OrderEditingWindow();
                (orderEditingWindow.DataContext as OrderEditingViewModel).Id = id;
                (orderEditingWindow.DataContext as OrderEditingViewModel).Num = waybillNum;
                (orderEditingWindow.DataContext as OrderEditingViewModel).ClientId = clientId;
                var r = orderEditingWindow.ShowDialog();
                if (r == true)
                {
                }
            }
            else
            {
                MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
            }

        }

        /// <summary>
        /// 重量
        /// </summary>
        public void WeightInput()
        {
            // The weight is spoken only when it is positive and reading aloud is enabled.
            if (SettingValue.IsReadWeight)
            {
                // A null weight makes the lifted comparison false, so nothing is spoken.
                if (ScaleWeight > 0)
                {
                    Speech.SpeakAsync(Language.Get("Lang.Weight") + ScaleWeight.ToString());
                }
            }
        }
        /// <summary>
        /// Callback given to the scale device in the constructor. It logs the reading as JSON,
        /// copies its fields onto the form and starts NOInput when a barcode is present. A null
        /// reading shows the message under the Lang.CheckSocket key.
        /// </summary>
        private void ReceiveData(ScanWeightData dic)
        {
            _logger.Debug($"入库扫描接收:" + JsonConvert.SerializeObject(dic));
            if (dic != null)
            {
                // While the screen waits for manual dimensions after a server code of -1, incoming
                // scale readings are dropped. This keeps a new scan from overwriting the parcel
                // whose size is being entered. Leaving that state depends on Message changing.
                if (Message == Speech.Setting.CheckIn.SizeRequired)
                {
                    return;
                }

                // The reading's fields replace the form's values all at once, so a new scan
                // overwrites anything typed for the previous one. PictureBase64 is stored here so
                // that a later Snapshot uploads this reading's image.
                NO = dic.Barcode;
                RecevieWaybillnumber = dic.Barcode;
                ScaleWeight = dic.Weight;
                Length = Converter.Convert<int?>(dic.Length);
                Width = Converter.Convert<int?>(dic.Width);
                Height = Converter.Convert<int?>(dic.Height);
                PictureBase64 = dic.Image;
                // The raw scale weight is announced as it arrives, before any pre-order lookup.
                if (SettingValue.IsElectronicBalanceWeight)
                {
                    Speech.SpeakAsync(Language.Get("Weight") + ScaleWeight.ToString() + Language.Get("KG"));
                }
                // With an empty barcode, the weight, size and image stay on the form until a
                // number is entered and NOInput runs from its command.
                if (!string.IsNullOrEmpty(NO))
                {
                    this.NOInput();
                }
            }
            else
            {
                MessageBox.Show(Language.Get("Lang.CheckSocket"));
            }
        }

        /// <summary>
        /// Opens the settings window modally. On confirmation it only raises a change for
        /// IsElectronicBalanceWeight; because SettingValue reloads the settings on each access, the
        /// other flags take effect without further work.
        /// </summary>
        public void Setting()
        {
            OrderInputPreSettingWindow orderInputPreSettingWindow = new OrderInputPreSettingWindow();
            var r = orderInputPreSettingWindow.ShowDialog();
            if (r == true)
            {
                RaisePropertyChanged("IsElectronicBalanceWeight");
            }
        }

        public void PreOrder()
        {
            string re = "";
            Dictionary<string, object> dictionary = new Dictionary<string, object>();
            // The last scanned waybill is used first. The selected row is used only when nothing
            // has been scanned.
            if (!string.IsNullOrEmpty(WaybillNum))
            {
                re = WaybillNum;
            }
            else
            {
                if (Row == null)
                {
                    MessageBox.Show(Language.Get("Lang.Tips.DataRequired"));
                    return;
                }
                re = Converter.Convert<string>(Row["WAYBILL_NUM"]);
            }
            try
            {
                // Only the pre-order's ID and client are fetched. They are handed to the edit
                // window's view model together with WaybillNum.
                var sql = @"select t.id,t.client_id from t_order_pre t where t.waybill_num=?";
                dictionary = DataRequest.QueryDictionary(sql, new object[] { re }, true);
                int? id = Converter.Convert<int?>(dictionary["ID"]);
                int? clientId = Converter.Convert<int?>(dictionary["CLIENT_ID"]);

                PreRecordEditWindow preRecordEditWindow = new PreRecordEditWindow();
                (preRecordEditWindow.DataContext as PreRecordEditViewModel).Id = id;
                (preRecordEditWindow.DataContext as PreRecordEditViewModel).ClientId = clientId;
                (preRecordEditWindow.DataContext as PreRecordEditViewModel).WaybillNumber = WaybillNum;
                // The dialog result is not acted on. Exceptions from the query or the window go to
                // the catch below.
                var r = preRecordEditWindow.ShowDialog();
                if (r == true)
                {

                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Uploads the photo of the current scan for an order. The payload, made of the order ID
        /// and PictureBase64, is serialised on the calling thread, so later changes to the form do
        /// not reach the upload.
        /// </summary>
        public void Snapshot(int? OrderId)
        {
            var data = new
            {
                orderId = Converter.Convert<int>(OrderId),
                pictureBase64 = PictureBase64
            };
            var json = JsonConvert.SerializeObject(data);
            // The upload runs on a background thread so the scan flow does not wait on it. The
            // thread does not keep the process alive on exit.
            Thread thread = new Thread((ThreadStart)delegate
            {

                // For example, a first attempt that returns a non-success status is followed at
                // once by a second one, while two attempts that throw take two calls with a 500 ms
                // pause after each. The outcome is only logged and is never shown to the operator.
                int tryAgainTimes = 0;
                // The upload is tried at most twice and stops after a successful one. The pause
                // happens only after an exception.
                while (tryAgainTimes < 2)
                {
                    try
                    {
                        _logger.Debug("上传照片..");
                        var returnData = DataRequest.Post<int?>("/order/addImage", json, 60000, false);
                        if (returnData.Status == "success")
                        {
                            _logger.Debug("上传照片成功");
                            break;
                        }
                        else
                        {
                            _logger.Debug("上传照片失败");
                        }
                    }
                    catch (Exception e)
                    {
                        _logger.Debug("上传照片异常：" + e.Message);
                        Thread.Sleep(500);
                    }
                    tryAgainTimes++;
                }
            });
            thread.IsBackground = true;
            thread.Start();
        }

        public void Export()
        {
            // Only the columns are checked, and the constructor always adds them, so an export
            // with no rows still opens the window.
            if (Data == null || Data.Columns.Count == 0)
            {
                MessageBox.Show(Language.Get("Lang.Tips.DataRequired"));
                return;
            }
            // Each column pairs a localised header with a Data column name. ID, CLIENT_ID and
            // IsSelected are not included.
            List<global::Export.ExcelGridTextColumn> ExcelGridTextColumnList = new List<global::Export.ExcelGridTextColumn>();
            ExcelGridTextColumnList.Add(new global::Export.ExcelGridTextColumn(Language.Get("Lang.ClientName"), "CLIENT_NAME"));
            ExcelGridTextColumnList.Add(new global::Export.ExcelGridTextColumn(Language.Get("Lang.WaybillNumber"), "WAYBILL_NUM"));
            ExcelGridTextColumnList.Add(new global::Export.ExcelGridTextColumn(Language.Get("Lang.TransportNumber"), "TRANSFER_NUM"));
            ExcelGridTextColumnList.Add(new global::Export.ExcelGridTextColumn(Language.Get("Lang.VolumeWeight"), "VOLUMETRIC_WEIGHT"));
            ExcelGridTextColumnList.Add(new global::Export.ExcelGridTextColumn(Language.Get("Lang.Weighing"), "SCALE_WEIGHT"));
            ExcelGridTextColumnList.Add(new global::Export.ExcelGridTextColumn(Language.Get("Lang.PriceWeight"), "WEIGHT"));
            ExcelGridTextColumnList.Add(new global::Export.ExcelGridTextColumn(Language.Get("Lang.Fee"), "TOTAL_AMOUNT"));
            ExcelGridTextColumnList.Add(new global::Export.ExcelGridTextColumn(Language.Get("Lang.Des"), "DES"));
            ExcelGridTextColumnList.Add(new global::Export.ExcelGridTextColumn(Language.Get("Lang.ExpressModel"), "EXPRESS_MODEL_NAME"));
            ExcelGridTextColumnList.Add(new global::Export.ExcelGridTextColumn(Language.Get("Lang.ServiceType"), "SERVICE_TYPE_NAME"));
            ExcelGridTextColumnList.Add(new global::Export.ExcelGridTextColumn(Language.Get("Lang.OperationMemo"), "OPER_MEMO"));

            // The window is opened with Show rather than ShowDialog, so scanning can continue
            // while it is open.
            ExportWindow exportWindow = new ExportWindow();
            (exportWindow.DataContext as Controls.ViewModels.ExportViewModel).DataSouce = Data;
            (exportWindow.DataContext as Controls.ViewModels.ExportViewModel).Columns = ExcelGridTextColumnList;
            (exportWindow.DataContext as Controls.ViewModels.ExportViewModel).Name = Language.Get("Lang.CheckIn");
            exportWindow.Show();
        }

        /// <summary>
        /// 根据运单号查询备注
        /// </summary>
        /// <param name="no"></param>
        /// <returns></returns>
        public string selectDesByNo(string no)
        {
            string res = null;
            if (string.IsNullOrEmpty(no))
            {
                return null;
            }
            else
            {
                string sql = @"select t.des from  t_order_pre t where t.WAYBILL_NUM = ?";
                // The query uses the current NO, trimmed, and not the no argument. The argument
                // only guards against an empty value.
                Dictionary<string, object> dic = DataRequest.QueryDictionary(sql, new object[] { NO.Trim() }, true);
                object des;
                if (dic != null && dic.TryGetValue("DES", out des) && des != null)
                {
                    res = des.ToString();
                }
                return res;
            }
        }

        /// <summary>
        /// Asks for paper size, order source and label template in the print dialog, requests the
        /// label as a PDF from /label, saves it and opens the saved file. Cancelling the dialog
        /// does nothing, and every exception ends in a message box.
        /// </summary>
        private void Print()
        {
            try
            {
                string waybillNum = string.Empty;
                // A selected grid row takes precedence over the last scanned waybill when choosing
                // which label to print, except for the automatic print after a save.
                if (Row != null && !_isAutoPrint)
                {
                    waybillNum = Row["WAYBILL_NUM"].ToString();
                }
                else
                {
                    waybillNum = WaybillNum;
                }

                if (string.IsNullOrWhiteSpace(waybillNum))
                {
                    MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
                    return;
                }
                // dic collects the request fields only after the dialog is confirmed; its keys
                // become the JSON property names.
                Dictionary<string, object> dic = new Dictionary<string, object>();

                // The view model is set up before ShowDialog, so the dialog shows its paper size,
                // order and template choices for ORDER labels.
                PrintWindow printWindow = new PrintWindow();
                (printWindow.DataContext as PrintViewModel).PaperSizeVisi = "Visible";
                (printWindow.DataContext as PrintViewModel).OrderVisi = "Visible";
                (printWindow.DataContext as PrintViewModel).PrintTempleteVisi = "Visible";
                (printWindow.DataContext as PrintViewModel).Type = "ORDER";
                var r = printWindow.ShowDialog();
                if (r == true)
                {
                    var size = (printWindow.DataContext as PrintViewModel).PaperSize;
                    var source = (printWindow.DataContext as PrintViewModel).OrderSource;
                    var labelname = (printWindow.DataContext as PrintViewModel).LableName;
                    dic.Add("waybillNum", waybillNum);
                    dic.Add("size", size);
                    dic.Add("type", "PDF");
                    dic.Add("source", source);
                    dic.Add("labelName", labelname);
                    string json = JsonConvert.SerializeObject(dic);
                    // On success, Data is expected to hold the PDF as Base64 text; an empty Data
                    // counts as failure.
                    var result = DataRequest.Post<string>("/label", json, 300000);
                    if (result.Status == "success" && !string.IsNullOrEmpty(result.Data))
                    {
                        var CurrDir = Environment.CurrentDirectory;
                        var CurrPath = CurrDir + @"\DownloadTemplate";
                        // The file goes to a DownloadTemplate folder under the current directory
                        // and is named from WaybillNum and a yyyyMMddHHmmss timestamp. For
                        // example, a WaybillNum of X1 gives "面单-X1" followed by fourteen digits
                        // and ".pdf".
                        var PDFpath = CurrPath + @"\面单-" + WaybillNum + DateTime.Now.ToString("yyyyMMddHHmmss") + ".pdf";
                        // Spaces in the returned label text are turned back into '+' before Base64
                        // decoding. Otherwise FromBase64String fails on any '+' that arrived as a
                        // space.
                        result.Data = result.Data.Replace(' ', '+');
                        // Invalid Base64 text throws here, outside the inner try, so the outer
                        // catch reports it.
                        MemoryStream ms = new MemoryStream(Convert.FromBase64String(result.Data));
                        byte[] Bytes = ms.ToArray();
                        try
                        {
                            if (!Directory.Exists(CurrPath))//如果不存在就创建file文件 
                            {
                                Directory.CreateDirectory(CurrPath);
                            }
                            // The file is created empty first and then overwritten in Create mode.
                            // The timestamp in the name makes each print go to a separate file.
                            FileStream fs = System.IO.File.Create(PDFpath);
                            fs.Close();
                            using (FileStream fsWriter = new FileStream(PDFpath, FileMode.Create, FileAccess.Write))
                            {
                                fsWriter.Write(Bytes, 0, Bytes.Length);
                                fsWriter.Flush();
                                fsWriter.Close();
                            }
                            // Starting a process from a file path opens the file in the
                            // application associated with .pdf files.
                            System.Diagnostics.Process.Start(PDFpath);
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(ex.Message);
                        }
                    }
                    else
                    {
                        // The failure text joins the localised print-failure text with the
                        // server's message.
                        MessageBox.Show(Language.Get("Lang.PrintFail") + result.Message);
                    }
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }
}
