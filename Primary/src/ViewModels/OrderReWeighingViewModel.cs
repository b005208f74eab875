/*
 * Drives a parcel re-weighing screen fed by a scale or scanner device. The device callback
 * ReceiveData fills the barcode, weight, dimension and photo properties and then calls NOInput.
 * NOInput checks the input and the existing t_order and intercept records, and loads the
 * pre-recorded order into Result. It then runs channel and age checks, reads fields aloud and
 * calls Save. Save posts the measurements to /order/reviewWeight and acts on the returned code: it
 * uploads the photo, adds the stored order to the top of Data, may auto-print, and finally resets
 * the inputs through ClearData. The other commands open dialogs for clients, settings, details,
 * pre-record editing, batch check-in, export and label printing.
 */
using BRIVABEX.Models.Settings;
using Core.Proxy;
using Core.Utils;
using Newtonsoft.Json;
using NLog;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Primary.Models;
using Primary.Models.Settings;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Windows;
using System.ComponentModel.Composition.Hosting;
using System.Reflection;
using System.ComponentModel.Composition;
using Primary.Utils;
using Core;
using System.Windows.Threading;
using Primary.Views.WIN;
using Primary.Views.FM;
using Primary.Views.OM;
using Primary.ViewModels.SystemSetting;
using System.Windows.Input;
using Primary.Views.CS;
using Controls;
using Export;

namespace Primary.ViewModels
{

    public class OrderReWeighingViewModel : NotificationObject
    {
        /// <summary>
        /// Set to the raw barcode by ReceiveData. No other member in this class reads it back.
        /// </summary>
        private string _recevieWaybillnumber;
        /// <summary>
        /// Raised to true at the end of Save so the view can move focus back to the number box.
        /// This does not happen on the size-required path, which returns early.
        /// </summary>
        private bool _isWaybillnumberFocus;
        /// <summary>
        /// Bit set tested in NOInput with bitwise AND against each InputTypeEnum flag, so several
        /// lookup modes can be active at once. The default of 3 is what the query uses until the
        /// view changes it.
        /// </summary>
        private int _inputType = 3;
        private VideoCaptureWindow _videoCaptureWindow;

        //按钮

        public DelegateCommand NOInputCommand { get; private set; }

        /// <summary>
        /// Each command is wired in the constructor. SaveCommand goes through Comfirm straight to
        /// Save and skips every NOInput check, while NOInputCommand runs the full lookup.
        /// </summary>
        public DelegateCommand WeightInputCommand { get; private set; }
        public DelegateCommand SaveCommand { get; private set; }
        public DelegateCommand ClientCommand { get; private set; }
        public DelegateCommand PrintCommand { get; private set; }
        public DelegateCommand SettingCommand { get; private set; }
        public DelegateCommand ShowOrderPreCommand { get; private set; }
        public DelegateCommand BatchCheckInCommand { get; private set; }
        public DelegateCommand DetailCommand { get; private set; }
        public DelegateCommand ExportCommand { get; private set; }



        #region Fields
        /// <summary>
        /// Backing field for Result, the single pre-record row loaded by NOInput, indexed by
        /// upper-case column names. Save's size-required branch reads it again to build Attributes,
        /// so it must still hold the current parcel when Save runs.
        /// </summary>
        private Dictionary<string, object> _result;
        /// <summary>
        /// Set by NOInput from VOLUMETRIC_METHOD, with 0 when the column is null. Save shows it
        /// with a leading "÷", so 5000 appears as "÷5000".
        /// </summary>
        private int? _volumetricMethod;
        private string _volumetricTypeStr;
        /// <summary>
        /// Set by NOInput from VOLUMETRIC_TYPE. Only the values 0 and 1 produce a description in
        /// VolumetricTypeStr.
        /// </summary>
        public int VolumetricType { get; set; }
        /// <summary>
        /// Filled from VOLUMETRIC_VALIDATED during NOInput. Nothing else in this class reads it.
        /// </summary>
        private int? _volumetricValidated;
        /// <summary>
        /// Copied from VOLUMETRIC_RATIO by NOInput, with 0 standing in for a null column.
        /// </summary>
        public decimal? VolumetricRate { get; set; }
        /// <summary>
        /// 快递公司编码
        /// </summary>
        private string _expressModelCode;
        /// <summary>
        /// Turned on only when the server answers -1 (dimensions needed) so the size inputs can be
        /// edited. ClearData turns it off again.
        /// </summary>
        private bool _isEnabled;
        /// <summary>
        /// Grid of processed parcels with the newest first. Save inserts rows into it, and Export
        /// and the selection commands read it.
        /// </summary>
        private DataTable _data;
        /// <summary>
        /// Selected grid row, used by Detail and PreOrder. Print uses it as well, except during
        /// auto print.
        /// </summary>
        private DataRowView _row;
        private string _expressName;
        private string _serviceType;
        private string _des;
        private string _no;
        private string _waybillNum;
        private int? _clientId;
        private string _clientName;
        private bool _isSizeFocus;
        private int? _length;
        private int? _width;
        private int? _height;
        /// <summary>
        /// Numeric weight used by every check. It is written directly by ReceiveData or indirectly
        /// through the ScaleWeightText setter.
        /// </summary>
        private decimal? _scaleWeight;
        /// <summary>
        /// Raw text typed for the weight; its setter keeps ScaleWeight in step.
        /// </summary>
        private string _scaleWeightText;
        private decimal? _weight;
        private string _memo;
        private string _pictureBase64;
        private string _message;
        /// <summary>
        /// Three-state result flag: null before the first attempt, then true or false after each
        /// lookup or save.
        /// </summary>
        private bool? _isSuccess;
        private List<Destination> _destinationg;
        private Dictionary<string, object> _attributes;
        /// <summary>
        /// True only while Save's auto print runs Print. It makes Print use WaybillNum instead of
        /// the selected grid row.
        /// </summary>
        private bool _isAutoPrint;

        /// <summary>
        /// Every read calls SerializeUtils.Get again and nothing is kept in this class. A single
        /// NOInput pass therefore performs several separate reads, and changes saved from the
        /// Setting dialog are picked up on the next access.
        /// </summary>
        private OrderInputPreSettingModel SettingValue
        {
            get
            {
                return SerializeUtils.Get<OrderInputPreSettingModel>();
            }
        }
        private WeighingSettingViewModel _weighingSettingViewModel;

        /// <summary>
        /// Used by ReceiveData and Snapshot, and only when LogSetting.IsOpen is true.
        /// </summary>
        NLog.Logger _logger = LogManager.GetCurrentClassLogger();
        #endregion
        #region Proterties
        /// <summary>
        /// 快递单号
        /// </summary>
        public string RecevieWaybillnumber
        {
            get { return _recevieWaybillnumber; }
            set { _recevieWaybillnumber = value; RaisePropertyChanged("RecevieWaybillnumber"); }
        }
        /// <summary>
        /// 焦点
        /// </summary>
        public bool IsWaybillnumberFocus
        {
            get { return _isWaybillnumberFocus; }
            set { _isWaybillnumberFocus = value; RaisePropertyChanged("IsWaybillnumberFocus"); }
        }
        /// <summary>
        /// 查询结果
        /// </summary>
        public Dictionary<string, object> Result
        {
            get { return _result; }
            set { _result = value; RaisePropertyChanged("Result"); }
        }
        /// <summary>
        /// 体积计重方式
        /// </summary>
        public int? VolumetricMethod
        {
            get { return _volumetricMethod; }
            // Unlike most setters here, this one raises no change notification.
            set { _volumetricMethod = value; }
        }
        /// <summary>
        /// 体积计重方式描述
        /// </summary>
        public string VolumetricTypeStr
        {
            get { return _volumetricTypeStr; }
            set { _volumetricTypeStr = value; RaisePropertyChanged("VolumetricTypeStr"); }
        }
        /// <summary>
        /// 是否查证体积值
        /// </summary>
        public int? VolumetricValidated
        {
            get { return _volumetricValidated; }
            set { _volumetricValidated = value; RaisePropertyChanged("VolumetricValidated"); }
        }
        /// <summary>
        /// 快递公司编码
        /// </summary>
        public string ExpressModelCode
        {
            get { return _expressModelCode; }
            set { _expressModelCode = value; RaisePropertyChanged("ExpressModelCode"); }
        }

        public bool IsEnabled
        {
            get { return _isEnabled; }
            set { _isEnabled = value; RaisePropertyChanged("IsEnabled"); }
        }
        /// <summary>
        /// 数据
        /// </summary>
        public DataTable Data
        {
            get { return _data; }
            set { _data = value; RaisePropertyChanged("Data"); }
        }

        /// <summary>
        /// 选中数据
        /// </summary>
        public DataRowView Row
        {
            get { return _row; }
            set { _row = value; RaisePropertyChanged("Row"); }
        }
        /// <summary>
        /// 快递公司名称
        /// </summary>
        public string ExpressName
        {
            get { return _expressName; }
            set { _expressName = value; RaisePropertyChanged("ExpressName"); }
        }
        /// <summary>
        /// 服务类型
        /// </summary>
        public string ServiceType
        {
            get { return _serviceType; }
            set { _serviceType = value; RaisePropertyChanged("ServiceType"); }
        }
        /// <summary>
        /// 目的地
        /// </summary>
        public string Des
        {
            get { return _des; }
            set { _des = value; RaisePropertyChanged("Des"); }
        }
        /// <summary>
        /// 单号
        /// </summary>
        public string NO
        {
            get { return _no; }
            set { _no = value; RaisePropertyChanged("NO"); }
        }
        /// <summary>
        /// 真单号
        /// </summary>
        public string WaybillNum
        {
            get { return _waybillNum; }
            set { _waybillNum = value; RaisePropertyChanged("WaybillNum"); }
        }
        /// <summary>
        /// 客户ID
        /// </summary>
        public int? ClientId
        {
            get { return _clientId; }
            set { _clientId = value; RaisePropertyChanged("ClientId"); }
        }
        /// <summary>
        /// 客户名称
        /// </summary>
        public string ClientName
        {
            get { return _clientName; }
            set { _clientName = value; RaisePropertyChanged("ClientName"); }
        }

        public bool IsSizeFocus
        {
            get { return _isSizeFocus; }
            set { _isSizeFocus = value; RaisePropertyChanged("IsSizeFocus"); }
        }

        /// <summary>
        /// 长
        /// </summary>
        public int? Length
        {
            get { return _length; }
            set { _length = value; RaisePropertyChanged("Length"); }
        }
        /// <summary>
        /// 宽
        /// </summary>
        public int? Width
        {
            get { return _width; }
            set { _width = value; RaisePropertyChanged("Width"); }
        }
        /// <summary>
        /// 高
        /// </summary>
        public int? Height
        {
            get { return _height; }
            set { _height = value; RaisePropertyChanged("Height"); }
        }
        /// <summary>
        /// 扫描重量
        /// </summary>
        public decimal? ScaleWeight
        {
            get { return _scaleWeight; }
            set { _scaleWeight = value; RaisePropertyChanged("ScaleWeight"); }
        }

        public string ScaleWeightText
        {
            get { return _scaleWeightText; }
            set
            {
                // Stores and announces the text first, then derives ScaleWeight from it.
                _scaleWeightText = value;
                RaisePropertyChanged("ScaleWeightText");

                // decimal.TryParse follows the current culture. "12.5" gives 12.5, while "", "abc"
                // or null give a null ScaleWeight. ClearData relies on this by assigning "" to
                // wipe the weight.
                decimal sw = 0;
                var isDecimal = decimal.TryParse(_scaleWeightText, out sw);
                if (isDecimal)
                {
                    ScaleWeight = sw;
                }
                else
                {
                    ScaleWeight = null;
                }

            }

        }
        /// <summary>
        /// 重量
        /// </summary>
        public decimal? Weight
        {
            get { return _weight; }
            set { _weight = value; RaisePropertyChanged("Weight"); }
        }
        /// <summary>
        /// 备注
        /// </summary>
        public string Memo
        {
            get { return _memo; }
            set { _memo = value; RaisePropertyChanged("Memo"); }
        }
        /// <summary>
        /// 拍照照片
        /// </summary>
        public string PictureBase64
        {
            get { return _pictureBase64; }
            set { _pictureBase64 = value; RaisePropertyChanged("PictureBase64"); }
        }
        /// <summary>
        /// 提示信息
        /// </summary>
        public string Message
        {
            get { return _message; }
            set { _message = value; RaisePropertyChanged("Message"); }
        }
        /// <summary>
        /// 预报结果
        /// </summary>
        public bool? IsSuccess
        {
            get { return _isSuccess; }
            set { _isSuccess = value; RaisePropertyChanged("IsSuccess"); }
        }
        /// <summary>
        /// 输入类型（1:运单号，2:转单号，4:客户 ）
        /// </summary>
        public int InputType
        {
            get { return _inputType; }
            // Change notification is raised for a second name as well, so bindings tied to that
            // name refresh when the lookup mode changes.
            set { _inputType = value; RaisePropertyChanged("InputType"); RaisePropertyChanged("FilterClient"); }
        }
        /// <summary>
        /// 面单打印得目的地和走件方式
        /// </summary>
        public List<Destination> Destination
        {
            get { return _destinationg; }
            set { _destinationg = value; RaisePropertyChanged("Destination"); }
        }
        /// <summary>
        /// 订单信息
        /// </summary>
        public Dictionary<string, object> Attributes
        {
            get { return _attributes; }
            set { _attributes = value; RaisePropertyChanged("Attributes"); }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Wires the commands, builds the grid table, then attaches the receive callback to one
        /// scale device. Any return inside the device block leaves the commands and table fully set
        /// up.
        /// </summary>
        public OrderReWeighingViewModel()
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

            // Columns added by name alone are string-typed, so Save's inserted values are held as
            // strings. The names match the t_order columns Save copies, and Export picks from the
            // same names.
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
            // The only typed column. Save sets it to false on every new row.
            Data.Columns.Add("IsSelected", typeof(bool));


            // Device choice: with no saved name the first entry of Global.ScanWeightData is used.
            // With a saved name the first entry whose Name matches is started. If nothing matches,
            // no device is started and no message is shown.
            var model = SerializeUtils.Get<ScanWeightSettingModel>();
            if (model.Name == null)
            {
                // Reached only when no device name is saved. An absent or empty device list shows
                // a notice and leaves the screen without a device.
                if (Global.ScanWeightData == null || Global.ScanWeightData.Count == 0)
                {
                    _ = MessageBox.Show("系统暂未对接任何电子秤");
                    return;
                }

                Global.ScanWeightData[0].Start(ReceiveData);
                return;
            }
            // With a saved name but no device list, the constructor stops silently.
            if (Global.ScanWeightData == null)
            {
                return;
            }

            foreach (var item in Global.ScanWeightData)
            {
                if (item.Name == model.Name)
                {
                    // Starts a single device and returns, so later entries with the same name are
                    // ignored.
                    item.Start(ReceiveData);
                    return;
                }
            }


        }

        /// <summary>
        /// Builds a MEF catalog from the executing assembly plus every *.dll in the application
        /// base directory, then satisfies this instance's imports from it.
        /// </summary>
        private void Compose()
        {
            var path = AppDomain.CurrentDomain.BaseDirectory;
            var catelog = new AggregateCatalog(new AssemblyCatalog(Assembly.GetExecutingAssembly()), new DirectoryCatalog(path, "*.dll"));
            var container = new CompositionContainer(catelog);
            container.ComposeParts(this);
        }


        /// <summary>
        /// 单号预报
        /// </summary>
        public void NOInput()
        {


            // Any exception thrown during the lookup is shown in a message box. In that case the
            // inputs are left as they were, without ClearData.
            try
            {

                // Without a number the operator is prompted, and the entered weight and dimensions
                // are kept.
                if (string.IsNullOrEmpty(NO))
                {
                    IsSuccess = false;
                    Message = Language.Get("Lang.ScanWaybillNumber");
                    Speech.SpeakAsync(Message);
                    return;
                }

                // WaybillNumberRule may map a scanned code to another number. An empty result
                // keeps the number as scanned.
                var no = WaybillNumberRule.ReturnNo(NO);
                if (!string.IsNullOrEmpty(no))
                {
                    NO = no;
                }


                // A missing, zero or negative weight clears all inputs, including the number, so
                // the parcel has to be scanned again.
                if (ScaleWeight == null || ScaleWeight <= 0)
                {
                    IsSuccess = false;
                    Message = Speech.Setting.CheckIn.WeightRequired;
                    Speech.SpeakAsync(Speech.Setting.CheckIn.WeightRequired);
                    ClearData();
                    return;
                }

                // Short-circuit: the dialog appears only for weights up to 0.01. For 0.005,
                // answering Yes drops the weight and returns with the number kept, so a new
                // reading can be taken. Answering No continues with 0.005.
                if (ScaleWeight <= 0.01M && MessageBox.Show(Language.Get("Lang.IsReWeight"), Language.Get("Lang.Title.Alert"), MessageBoxButton.YesNo, MessageBoxImage.Asterisk) == MessageBoxResult.Yes)
                {
                    ScaleWeight = null;
                    return;
                }
                // Both lookups run before either result is examined. Processing continues only
                // when VerifyTheData finds the number in t_order; an empty string means there is
                // no checked-in order to re-weigh.
                var existNo = VerifyTheData(NO.Trim());
                var checkResult = Intercept(NO.Trim());
                if (string.IsNullOrEmpty(existNo))
                {
                    IsSuccess = false;
                    Message = Language.Get("Lang.OrderNotIn");
                    Speech.SpeakAsync(Message);
                    ClearData();
                    return;

                }
                // An active intercept sets and speaks a warning but does not stop the flow. Later
                // steps may overwrite the message.
                if (checkResult != "")
                {
                    IsSuccess = false;
                    Message = checkResult;
                    Speech.SpeakAsync(Speech.Setting.CheckOut.PassRequired);
                }

                // Base query for the pre-record. "where 1 = 1" lets the filters below be appended
                // uniformly with "and". The client subquery drops clients whose feature is 'test'
                // in any case, and keeps clients with a null feature explicitly. Because the join
                // is a left join, such orders still return, only without client columns.
                string text = @"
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
                           t3.status as express_model_status,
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
                // Collects one "or ..." clause per active number flag. Substring(2) removes the
                // first "or". With both flags on, "or t.waybill_num = 'A' or t.transfer_num = 'A'
                // " becomes " t.waybill_num = 'A' or t.transfer_num = 'A' ". With neither flag on,
                // q1 is empty and Substring throws, which the outer catch reports.
                string q1 = "";

                if ((InputType & (int)InputTypeEnum.WAYBILLNUMBER) == (int)InputTypeEnum.WAYBILLNUMBER)//运单号复重
                {
                    // Doubling single quotes keeps a quote inside the number within the SQL string
                    // literal.
                    q1 += "or t.waybill_num = '" + NO.Replace("'", "''") + "' ";
                }
                if ((InputType & (int)InputTypeEnum.TRANSFERNUMBER) == (int)InputTypeEnum.TRANSFERNUMBER)//转单号复重
                {
                    q1 += "or t.transfer_num = '" + NO.Replace("'", "''") + "' ";
                }

                text += " and (" + q1.Substring(2) + ") ";
                // The client filter is added with "and", so it narrows the number match. A null
                // ClientId produces the comparison t.client_id = ''.
                if ((InputType & (int)InputTypeEnum.CLIENTID) == (int)InputTypeEnum.CLIENTID)//客户复重
                {
                    text += " and t.client_id = '" + ClientId + "'";
                }
                // The code treats a null Result as "no pre-record found".
                Result = DataRequest.QueryDictionary(text);
                if (Result == null)
                {

                    IsSuccess = false;
                    Message = Speech.Setting.CheckIn.OrderRequired;
                    Speech.SpeakAsync(Speech.Setting.CheckIn.OrderRequired);
                    try
                    {
                        // Records an IN_NOTEXISTS activity for the number. Both outcomes of the
                        // post clear the inputs. If the post throws, the method returns with the
                        // inputs left in place.
                        var requestData = JsonConvert.SerializeObject(new { type = "IN_NOTEXISTS", num = Converter.Convert<string>(NO), content = "预录单不存在", org_name = Environmental.OrganizationName });
                        if (DataRequest.Post<int?>("/orderActivity/add", requestData).Status == "success")
                        {
                            ClearData();
                        }
                        else
                        {
                            ClearData();
                        }
                    }
                    catch (Exception )
                    {
                        return;
                    }
                    return;
                }
                else if (Converter.Convert<int?>(Result["PIECES"]) > 1)
                {

                    // Pre-records with more than one piece are refused here. Bracket characters
                    // are stripped from the spoken text only; Message keeps them.
                    IsSuccess = false;
                    Message = Language.Get("Lang.Validate.MultiplePieceTips");
                    Speech.SpeakAsync(Message.Replace("【", "").Replace("】", "").Replace("[", "").Replace("]", ""));
                    ClearData();
                    return;
                }



                // Positive when the scale reads heavier than the declared weight. With a declared
                // weight of 4.0, a reading of 5.2 and an allowed error of 1.0, the check 1.0 < 1.2
                // raises the dialog. A lighter reading, or a null declared weight, never raises
                // it. Yes drops the weight and returns; No continues.
                decimal? weightdiscrepancy = ScaleWeight - Converter.Convert<decimal?>(Result["WEIGHT"]);

                if (SettingValue.OrderInWeightError != null && SettingValue.OrderInWeightError < weightdiscrepancy
                      && MessageBox.Show(Language.Get("Lang.IsReWeightforWeightError"), Language.Get("Lang.Title.Alert"), MessageBoxButton.YesNo, MessageBoxImage.Asterisk) == MessageBoxResult.Yes)
                {
                    ScaleWeight = null;
                    return;
                }

                // The real waybill number from the pre-record. It can differ from NO when the
                // match came through the transfer number. Save, Print and PreOrder all use this
                // value.
                WaybillNum = Converter.Convert<string>(Result["WAYBILL_NUM"]);
                VolumetricValidated = Converter.Convert<int?>(Result["VOLUMETRIC_VALIDATED"]);
                // Null volumetric settings are normalised to 0 so later formatting does not print
                // an empty value.
                if (!Converter.Convert<int?>(Result["VOLUMETRIC_METHOD"]).HasValue)
                {
                    VolumetricMethod = 0;
                }
                else
                {
                    VolumetricMethod = Converter.Convert<int>(Result["VOLUMETRIC_METHOD"]);
                }
                if (!Converter.Convert<decimal?>(Result["VOLUMETRIC_RATIO"]).HasValue)
                {
                    VolumetricRate = 0;
                }
                else
                {
                    VolumetricRate = Converter.Convert<decimal>(Result["VOLUMETRIC_RATIO"]);
                }
                // A null type gets the description for 0, and type 1 gets its own description. Any
                // other value keeps the previous parcel's VolumetricTypeStr, which ClearData does
                // not reset. A null type is rejected further down in any case.
                if (!Converter.Convert<decimal?>(Result["VOLUMETRIC_TYPE"]).HasValue)
                {
                    VolumetricType = 0;
                    VolumetricTypeStr = Language.Get("Lang.Enum.VolumetricType.0");
                }
                else
                {
                    VolumetricType = Converter.Convert<int>(Result["VOLUMETRIC_TYPE"]);
                    if (VolumetricType == 1)
                    {
                        VolumetricTypeStr = Language.Get("Lang.Enum.VolumetricType.1");
                    }
                }
                // Age limit for channels listed in the comma-separated ExpressCode resource. The
                // age is the number of whole days since the pre-record was created, plus one.
                // Created 3 days and 5 hours ago gives 4: a limit of 4 passes and a limit of 3
                // rejects the parcel. ZZ-EUB uses DaysForZZEUB as its limit, and every other
                // listed code uses Days.
                if (!string.IsNullOrEmpty(Converter.Convert<string>(Result["EXPRESS_MODEL_CODE"])))
                {
                    ExpressModelCode = Converter.Convert<string>(Result["EXPRESS_MODEL_CODE"]);
                    string codestr = Language.Get("ExpressCode");
                    string day = Language.Get("Days");
                    string dayZZEUB = Language.Get("DaysForZZEUB");
                    string ms = Language.Get("Message");
                    foreach (var item in codestr.Split(','))
                    {
                        if (item == ExpressModelCode)
                        {
                            // A second query fetches the creation time by the real waybill number,
                            // with quotes doubled as above.
                            var res1 = DataRequest.QueryDictionary(string.Format("select t.create_date from t_order_pre t where t.waybill_num='{0}'", WaybillNum?.Replace("'", "''")), true);
                            DateTime currenTime = DateTime.Now;
                            DateTime beginTime = Converter.Convert<DateTime>(res1["CREATE_DATE"].ToString());
                            TimeSpan ts = currenTime.Subtract(beginTime);
                            int sts = (ts.Days) + 1;
                            if (item == "ZZ-EUB")
                            {

                                if (sts <= Converter.Convert<int>(dayZZEUB))
                                {
                                    // Passes the ZZ-EUB limit and moves on to the remaining codes
                                    // in the list.
                                    continue;
                                }
                                else
                                {
                                    IsSuccess = false;
                                    Message = ms;
                                    Speech.SpeakAsync(Message);
                                    ClearData();
                                    return;
                                }

                            }
                            else
                            {
                                if (sts > Converter.Convert<int>(day))
                                {
                                    IsSuccess = false;
                                    Message = ms;
                                    Speech.SpeakAsync(Message);
                                    ClearData();
                                    return;
                                }
                            }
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
                string to = Result["EXPRESS_MODEL_NAME"]?.ToString();
                string se = Result["SERVICE_TYPE_NAME"]?.ToString();
                string de = Result["DES"]?.ToString();


                // Optional spoken read-out of channel, service type, destination and weight, each
                // controlled by its own setting. When channel reading is on and the code is
                // ZZ-EUB, the method appends a notice and returns without saving or clearing.
                if (SettingValue.IsReadExpressModel && !string.IsNullOrEmpty(ExpressName))
                {
                    if (ExpressModelCode == "ZZ-EUB")
                    {
                        Speech.SpeakAsync(Language.Get("Lang.CanNotOpen"));
                        Message += Language.Get("Lang.CanNotOpen");
                        return;
                    }
                    else
                    {
                        Speech.SpeakAsync(ExpressName);
                    }

                }

                if (SettingValue.IsReadServiceType && !string.IsNullOrEmpty(ServiceType))
                {
                    Speech.SpeakAsync(ServiceType);
                }

                if (SettingValue.IsReadDes && !string.IsNullOrEmpty(Des))
                {
                    Speech.SpeakAsync(Des);
                }


                if (SettingValue.IsReadWeight)
                {
                    if (ScaleWeight != null)
                    {
                        Speech.SpeakAsync(ScaleWeight.ToString());
                    }
                }
                // A channel status of 0 stops the parcel with the channel name in the message. The
                // inputs are kept, so nothing has to be scanned again.
                int? expreStatus = Converter.Convert<int?>(Result["EXPRESS_MODEL_STATUS"]);
                if (expreStatus == 0)
                {
                    IsSuccess = false;
                    Message = ExpressName + Speech.Setting.CheckIn.ChanneStop;
                    Speech.SpeakAsync(ExpressName + Speech.Setting.CheckIn.ChanneStop);
                    return;
                }
                // A pre-record whose channel has no volumetric type is refused. Only rows with a
                // type reach Save.
                if (Converter.Convert<int?>(Result["VOLUMETRIC_TYPE"]) == null)
                {
                    IsSuccess = false;
                    Message = Language.Get("Lang.CheckExpressCode");
                    Speech.SpeakAsync(Message);
                    ClearData();
                    return;
                }

                // Save reads WaybillNum, NO, the dimensions, ScaleWeight, Memo and
                // ExpressModelCode as set above.
                Save();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        public void BatchCheckIn()
        {
            try
            {
                // Opens the batch window modally. Failures are shown in a message box.
                BatchCheckInWindow batchCheckInWindow = new BatchCheckInWindow();
                batchCheckInWindow.ShowDialog();
            }
            catch (Exception ex)
            {

                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// 保存
        /// </summary>
        public void Save()
        {
            // The destination is looked up again by NO against waybill_num only. When NO matched
            // only a transfer number, des comes out null.
            var record = new
            {
                waybillNum = Converter.Convert<string>(WaybillNum),
                des = selectDesByNo(NO),
                length = Converter.Convert<int?>(Length),
                width = Converter.Convert<int?>(Width),
                height = Converter.Convert<int?>(Height),
                scaleWeight = Converter.Convert<decimal?>(ScaleWeight),
                memo = Converter.Convert<string>(Memo),
                ExpressModelCode = ExpressModelCode,

            };
            // Reached when SaveCommand is used before any successful lookup, because WaybillNum is
            // set only by NOInput.
            if (string.IsNullOrWhiteSpace(record.waybillNum))
            {
                IsSuccess = false;
                Message = Language.Get("Lang.Tips.DataRequired");
                return;
            }
            try
            {

                var data = JsonConvert.SerializeObject(record);

                // A null reply returns without clearing, so the operator can try again.
                var result = DataRequest.Post<ReturnData>("/order/reviewWeight", data);

                if (result == null)
                {
                    return;
                }
                else if (result.Status == "success")
                {
                    // Codes 1 and 100 are both successes: 1 speaks a size warning and 100 speaks
                    // plain success. Both upload the photo, add the saved order to the grid and
                    // may auto-print.
                    if (Converter.Convert<int>(result.Data.Code) == 1)
                    {
                        IsSuccess = true;
                        Message = Speech.Setting.CheckIn.SizeRequiredWarn;
                        Speech.SpeakAsync(Speech.Setting.CheckIn.SizeRequiredWarn);
                        // Started before the grid query. The photo is serialised immediately and
                        // the upload continues in the background.
                        Snapshot(Converter.Convert<int?>(result.Data.Value));

                        // Reloads the saved order by the id the server returned, using a bound
                        // parameter. The result fills one grid row.
                        var resDic = DataRequest.QueryDictionary(@"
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
                ", new object[] { Converter.Convert<int>(result.Data.Value) }, true);

                        var row = Data.NewRow();
                        row["ID"] = resDic["ID"];
                        row["CLIENT_ID"] = resDic["CLIENT_ID"];
                        row["CLIENT_NAME"] = resDic["CLIENT_NAME"];
                        row["WAYBILL_NUM"] = resDic["WAYBILL_NUM"];
                        row["TRANSFER_NUM"] = resDic["TRANSFER_NUM"];
                        row["VOLUMETRIC_WEIGHT"] = resDic["VOLUMETRIC_WEIGHT"];
                        row["SCALE_WEIGHT"] = resDic["SCALE_WEIGHT"];
                        row["WEIGHT"] = resDic["WEIGHT"];
                        row["TOTAL_AMOUNT"] = resDic["TOTAL_AMOUNT"];
                        row["DES"] = resDic["DES"];
                        row["SERVICE_TYPE_NAME"] = resDic["SERVICE_TYPE_NAME"];
                        row["EXPRESS_MODEL_NAME"] = resDic["EXPRESS_MODEL_NAME"];
                        row["OPER_MEMO"] = resDic["OPER_MEMO"];
                        row["IsSelected"] = false;
                        // The insert goes through the dispatcher so the bound DataTable changes on
                        // the UI thread whichever thread called Save. Position 0 keeps the newest
                        // parcel on top.
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            Data.Rows.InsertAt(row, 0);
                        }));



                        // The automatic print runs on the UI thread and prints this parcel, not
                        // the selected row.
                        if (SettingValue.IsAutoPrint)
                        {
                            Application.Current.Dispatcher.Invoke(new Action(() =>
                            {
                                // Print catches its own exceptions, so the flag is always reset
                                // after it returns.
                                _isAutoPrint = true;
                                Print();
                                _isAutoPrint = false;
                            }));
                        }
                    }
                    else if (Converter.Convert<int?>(result.Data.Code) == 100)
                    {
                        IsSuccess = true;
                        Message = Speech.Setting.CheckIn.InputSuccess;
                        Speech.SpeakAsync(Speech.Setting.CheckIn.InputSuccess);

                        Snapshot(Converter.Convert<int?>(result.Data.Value));


                        var resDic = DataRequest.QueryDictionary(@"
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
                     where t1.id = ?", new object[] { Converter.Convert<int>(result.Data.Value) }, true);

                        var row = Data.NewRow();
                        row["ID"] = resDic["ID"];
                        row["CLIENT_ID"] = resDic["CLIENT_ID"];
                        row["CLIENT_NAME"] = resDic["CLIENT_NAME"];
                        row["WAYBILL_NUM"] = resDic["WAYBILL_NUM"];
                        row["TRANSFER_NUM"] = resDic["TRANSFER_NUM"];
                        row["VOLUMETRIC_WEIGHT"] = resDic["VOLUMETRIC_WEIGHT"];
                        row["SCALE_WEIGHT"] = resDic["SCALE_WEIGHT"];
                        row["WEIGHT"] = resDic["WEIGHT"];
                        row["TOTAL_AMOUNT"] = resDic["TOTAL_AMOUNT"];
                        row["DES"] = resDic["DES"];
                        row["SERVICE_TYPE_NAME"] = resDic["SERVICE_TYPE_NAME"];
                        row["EXPRESS_MODEL_NAME"] = resDic["EXPRESS_MODEL_NAME"];
                        row["OPER_MEMO"] = resDic["OPER_MEMO"];
                        row["IsSelected"] = false;
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            Data.Rows.InsertAt(row, 0);
                        }));



                        if (SettingValue.IsAutoPrint)
                        {
                            Application.Current.Dispatcher.Invoke(new Action(() =>
                            {
                                _isAutoPrint = true;
                                Print();
                                _isAutoPrint = false;
                            }));
                        }
                        // Only code 100 records an IN activity; code 1 does not.
                        var requestDataa = JsonConvert.SerializeObject(new { type = "IN", num = Converter.Convert<string>(WaybillNum), content = "复重成功", org_name = Environmental.OrganizationName });

                        DataRequest.Post<int?>("/orderActivity/add", requestDataa);
                    }
                    else if (Converter.Convert<int?>(result.Data.Code) == -1)
                    {
                        // Code -1 means dimensions are required. Focus moves to the size inputs,
                        // which are enabled, and a summary of the current parcel is built from
                        // Result. The early return skips ClearData so the operator can enter sizes
                        // and press Save. Meanwhile ReceiveData ignores new scans while this
                        // message is shown.
                        IsSuccess = false;
                        Message = Speech.Setting.CheckIn.SizeRequired;
                        Speech.SpeakAsync(Speech.Setting.CheckIn.SizeRequired);
                        IsSizeFocus = true;
                        IsEnabled = true;
                        var dict = new Dictionary<string, object>
                        {
                            { Language.Get("Lang.Des"), Result["DES"] }
                        };

                        // The client is shown as "[id]name", for example "[12]" followed by the
                        // client name.
                        dict.Add(Language.Get("Lang.Client"), ("[" + Result["CLIENT_ID"]?.ToString() + "]" + Result["CLIENT_NAME"]?.ToString()));
                        dict.Add(Language.Get("Lang.HandlePerson"), Result["MANAGER_NAME"]);
                        dict.Add(Language.Get("Lang.WaybillNumber"), Result["WAYBILL_NUM"]);
                        dict.Add(Language.Get("Lang.ExpressModel"), Result["EXPRESS_MODEL_NAME"]);
                        dict.Add(Language.Get("Lang.PreWeight"), Result["WEIGHT"]?.ToString() + "KG");
                        dict.Add(Language.Get("Lang.BubbleCountingMethod"), "÷" + VolumetricMethod.ToString());
                        dict.Add(Language.Get("Lang.VolumetricType"), VolumetricTypeStr);
                        Attributes = dict;
                        return;
                    }
                    else if (Converter.Convert<int?>(result.Data.Code) == 2)
                    {
                        IsSuccess = false;
                        Message = Speech.Setting.CheckIn.PassRequired;
                        Speech.SpeakAsync(Speech.Setting.CheckIn.PassRequired);
                    }
                    else if (Converter.Convert<int?>(result.Data.Code) == 3)
                    {
                        // Code 3 records an IN_OVERSIZED activity and shows the abnormal-cost
                        // notice in a message box. Any code not handled above falls through to
                        // ClearData without a message.
                        var requestData = JsonConvert.SerializeObject(new { type = "IN_OVERSIZED", num = Converter.Convert<string>(WaybillNum), content = "包裹超规", org_name = Environmental.OrganizationName });

                        DataRequest.Post<int?>("/orderActivity/add", requestData);
                        Message = Language.Get("Lang.Speech.CheckIn.AbnormalCost");//异常报价
                        MessageBox.Show(Message);
                    }
                }
                else
                {
                    // On a failed status, an IN_ABNORMAL activity is recorded when a code is
                    // present, plus IN_OVERSIZED for code 3. The abnormal-cost text is then
                    // replaced by the server message.
                    if (Converter.Convert<int?>(result.Data.Code) != null)
                    {
                        if (Converter.Convert<int?>(result.Data.Code) == 3)
                        {
                            var requestData = JsonConvert.SerializeObject(new { type = "IN_OVERSIZED", num = Converter.Convert<string>(WaybillNum), content = "包裹超规", org_name = Environmental.OrganizationName });

                            DataRequest.Post<int?>("/orderActivity/add", requestData);
                            Message = Language.Get("Lang.Speech.CheckIn.AbnormalCost");//异常报价
                        }
                        var requestData1 = JsonConvert.SerializeObject(new { type = "IN_ABNORMAL", num = Converter.Convert<string>(WaybillNum), content = "复重失败", org_name = Environmental.OrganizationName });

                        DataRequest.Post<int?>("/orderActivity/add", requestData1);
                    }
                    IsSuccess = false;
                    Message = result.Message;
                    Speech.SpeakAsync(Language.Get("Lang.DoFailed"));
                }
                // Reached by every outcome except -1 and a null reply. Result and the displayed
                // channel details are kept until the next lookup.
                ClearData();

                IsWaybillnumberFocus = true;
            }
            catch (Exception ex)
            {
                // Speaks the configured exception phrase and shows the error. The inputs are not
                // cleared.
                Speech.SpeakAsync(Speech.Setting.Exception);
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// 确认
        /// </summary>
        public void Comfirm()
        {

            // Skips NOInput, so none of its checks run before posting.
            Save();

        }
        /// <summary>
        /// 选择客户
        /// </summary>
        public void Client()
        {
            // ClientId and ClientName change only when the dialog returns true.
            ClientSelectWindow clientSelectWindow = new ClientSelectWindow();
            if (clientSelectWindow.ShowDialog() == true)
            {
                ClientId = clientSelectWindow.ClientId;
                ClientName = clientSelectWindow.ClientName;
            }
        }
        /// <summary>
        /// 校验订单是否已入库
        /// </summary>
        /// <param name="WaybillNum"></param>
        /// <returns></returns>
        public string VerifyTheData(string WaybillNum)
        {
            string returnStr = "";
            var sql = new Dictionary<string, object>();

            // Matches the number against either column, using bound parameters. The code expects a
            // dictionary back even when nothing matches, and tests the WAYBILL_NUM value.
            sql = DataRequest.QueryDictionary("select t.waybill_num,t.create_date from t_order t where t.waybill_num=? or t.transfer_num=?", new object[] { WaybillNum, WaybillNum }, true);
            if (sql["WAYBILL_NUM"] != null)
            {
                // Builds the number plus the "ordered" text and the creation time in "yyyy-MM-dd
                // HH:mm" format.
                returnStr = WaybillNum + Language.Get("Lang.Ordered") + " " + Language.Get("Lang.OperationTime") + ":" + Converter.Convert<DateTime>(sql["CREATE_DATE"]).ToString("yyyy-MM-dd HH:mm");

            }
            return returnStr;
        }

        /// <summary>
		/// 获取拦截提示信息
		/// </summary>
		/// <param name="WaybillNum"></param>
		/// <returns></returns>
        public string Intercept(string WaybillNum)
        {
            string returnStr = "";
            var sql = new Dictionary<string, object>();
            // Old-style Oracle join: (+) outer-joins t_order, and nvl maps a missing order_id to
            // 0. The client join is an inner join, so pre-records of 'test' clients never produce
            // a hit. Only intercepts whose status is not 0 count, and the intercept's own
            // waybill_num must equal the argument.
            sql = DataRequest.QueryDictionary(@" select t.id,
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
		                                          and t.waybill_num = ?", new object[] { WaybillNum }, true);

            if (sql["WAYBILL_NUM"] != null)
            {
                // The text has the same shape as VerifyTheData's, using the intercept's creation
                // time.
                returnStr = WaybillNum + Language.Get("Lang.AlredyIntercept") + " " + Language.Get("Lang.OperationTime") + ":" + Converter.Convert<DateTime>(sql["CREATE_DATE"]).ToString("yyyy-MM-dd HH:mm");

            }
            return returnStr;
        }

        /// <summary>
        /// 清空数据
        /// </summary>
        public void ClearData()
        {
            // Resets the per-parcel inputs. Message, IsSuccess, Result and the channel, service,
            // destination and volumetric display values are not reset, and stay until the next
            // lookup.
            NO = null;
            WaybillNum = null;
            ClientId = null;
            ClientName = null;
            Length = null;
            Width = null;
            Height = null;
            ScaleWeight = null;
            // Empty text also sets ScaleWeight to null through its setter.
            ScaleWeightText = "";
            Width = null;
            Memo = null;
            PictureBase64 = null;
            IsEnabled = false;
            Attributes = null;
        }

        /// <summary>
        /// 查看详情
        /// </summary>
        public void Detail()
        {

            // Opens the editor for the selected grid row. The view model values are set before
            // ShowDialog so the window starts with them.
            int? id = null;
            int? clientId = null;
            string waybillNum = null;
            if (Row != null)
            {
                id = Converter.Convert<int?>(Row["ID"]);
                clientId = Converter.Convert<int?>(Row["CLIENT_ID"]);
                waybillNum = Converter.Convert<string>(Row["WAYBILL_NUM"]);

                OrderEditingWindow wnd = new OrderEditingWindow();
                (wnd.DataContext as OrderEditingViewModel).Id = id;
                (wnd.DataContext as OrderEditingViewModel).Num = waybillNum;
                (wnd.DataContext as OrderEditingViewModel).ClientId = clientId;
                wnd.ShowDialog();
            }
            else
            {
                MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));

            }
        }

        /// <summary>
        /// 计算重量
        /// </summary>
        public void WeightInput()
        {
            // With no weight, ScaleWeight > 0 is false and nothing is spoken.
            if (SettingValue.IsReadWeight)
            {
                if (ScaleWeight > 0)
                {
                    Speech.SpeakAsync(Language.Get("Lang.Weight") + ScaleWeight);
                }
            }
        }
        /// <summary>
		/// 扫描数据返回
		/// </summary>
		/// <param name="dic"></param>
        void ReceiveData(Core.ScanWeightData dic)
        {
            // The whole device payload, photo included, is logged as JSON when logging is on.
            if (LogSetting.IsOpen)
            {
                _logger.Debug("入库扫描接收:" + JsonConvert.SerializeObject(dic));
            }
            if (dic != null)
            {
                // While the server is waiting for dimensions, incoming scans are dropped so they
                // do not overwrite the pending parcel.
                if (Message == Speech.Setting.CheckIn.SizeRequired)
                {
                    return;
                }
                // Every field is overwritten from the payload, including null dimensions and a
                // null weight.
                NO = dic.Barcode;
                RecevieWaybillnumber = dic.Barcode;
                ScaleWeight = dic.Weight;
                Length = Converter.Convert<int?>(dic.Length);
                Width = Converter.Convert<int?>(dic.Width);
                Height = Converter.Convert<int?>(dic.Height);
                PictureBase64 = dic.Image;
                if (SettingValue.IsElectronicBalanceWeight)
                {
                    Speech.SpeakAsync(Language.Get("Weight") + (ScaleWeight).ToString() + Language.Get("KG"));
                }
                if (!string.IsNullOrEmpty(NO))
                {
                    // A dimension of exactly 0 stops the parcel with a spoken prompt. Null
                    // dimensions compare false here and go on to NOInput.
                    if (Width == 0 || Length == 0 || Height == 0)
                    {
                        Speech.SpeakAsync(Language.Get("Lang.Alert.Required", "Lang.Size"));
                        return;
                    }

                    NOInput();
                }
            }
            else
            {
                // A null payload is shown as a connection problem.
                MessageBox.Show(Language.Get("Lang.CheckSocket"));
            }
        }
        public void Setting()
        {
            // SettingValue re-reads the settings on every access, so saved changes need no reload
            // here.
            OrderInputPreSettingWindow orderInputPreSettingWindow = new OrderInputPreSettingWindow();
            if (orderInputPreSettingWindow.ShowDialog() == true)
            {
                RaisePropertyChanged("IsElectronicBalanceWeight");
            }
        }

        public void PreOrder()
        {
            // Number source in order of preference: the current WaybillNum, then the selected row,
            // otherwise a prompt.
            string waybllNum = "";
            var res = new Dictionary<string, object>();
            if (!string.IsNullOrEmpty(WaybillNum))
            {
                waybllNum = WaybillNum;
            }
            else if (Row != null)
            {
                waybllNum = Converter.Convert<string>(Row["WAYBILL_NUM"]);
            }
            else//运单号和选中行都为空时弹窗
            {
                MessageBox.Show(Language.Get("Lang.Tips.DataRequired"));
                return;
            }
            try
            {
                // The query fills the edit window's Id and ClientId. Errors are shown in a message
                // box.
                res = DataRequest.QueryDictionary("select t.id,t.client_id from t_order_pre t where t.waybill_num=?", new object[] { waybllNum }, true);
                int? id = Converter.Convert<int?>(res["ID"]);
                int? clientId = Converter.Convert<int?>(res["CLIENT_ID"]);
                PreRecordEditWindow wnd = new PreRecordEditWindow();
                (wnd.DataContext as PreRecordEditViewModel).Id = id;
                (wnd.DataContext as PreRecordEditViewModel).ClientId = clientId;
                (wnd.DataContext as PreRecordEditViewModel).WaybillNumber = WaybillNum;
                wnd.ShowDialog();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// 上传照片
        /// </summary>
        /// <param name="OrderId"></param>
        public void Snapshot(int? OrderId)
        {
            // The photo is captured and serialised now. ClearData, which runs soon after Save,
            // cannot empty the upload. A null OrderId is converted before the thread starts.
            var record = new
            {
                id = Converter.Convert<int>(OrderId),
                data = PictureBase64
            };
            var s = JsonConvert.SerializeObject(record);

            var t = new Thread(new ThreadStart(() =>
            {
                // At most two attempts. Success breaks out of the loop. A 500 ms pause follows
                // only an exception; a failed status retries at once.
                for (int i = 0; i < 2; i++)
                {
                    try
                    {
                        if (LogSetting.IsOpen)
                        {
                            _logger.Debug("上传照片..");
                        }
                        // A 60000 timeout value and false are passed to Post.
                        var result = DataRequest.Post<int?>("/order/addImage", s, 60000, false);
                        if (result.Status == "success")
                        {
                            if (LogSetting.IsOpen)
                            {
                                _logger.Debug("上传照片成功");
                            }
                            break;
                        }
                        else
                        {
                            if (LogSetting.IsOpen)
                            {
                                _logger.Debug("上传照片失败");
                            }
                        }



                    }
                    catch (Exception ex)
                    {
                        if (LogSetting.IsOpen)
                        {
                            _logger.Debug("上传照片异常：" + ex.Message);
                        }
                        Thread.Sleep(500);
                    }
                }
            }))
            { IsBackground = true };
            t.Start();
        }

        /// <summary>
        /// 导出excel
        /// </summary>
        public void Export()
        {
            // Checks columns rather than rows, so an empty grid still opens the export window.
            if (Data == null || Data.Columns.Count == 0)
            {
                MessageBox.Show(Language.Get("Lang.Tips.DataRequired"));
                return;
            }
            // The export omits ID, CLIENT_ID and IsSelected, and lists the columns in the order
            // given here.
            List<ExcelGridTextColumn> list = new List<ExcelGridTextColumn>();
            list.Add(new ExcelGridTextColumn(Language.Get("Lang.ClientName"), "CLIENT_NAME"));
            list.Add(new ExcelGridTextColumn(Language.Get("Lang.WaybillNumber"), "WAYBILL_NUM"));
            list.Add(new ExcelGridTextColumn(Language.Get("Lang.TransportNumber"), "TRANSFER_NUM"));
            list.Add(new ExcelGridTextColumn(Language.Get("Lang.VolumeWeight"), "VOLUMETRIC_WEIGHT"));
            list.Add(new ExcelGridTextColumn(Language.Get("Lang.Weighing"), "SCALE_WEIGHT"));
            list.Add(new ExcelGridTextColumn(Language.Get("Lang.PriceWeight"), "WEIGHT"));
            list.Add(new ExcelGridTextColumn(Language.Get("Lang.Fee"), "TOTAL_AMOUNT"));
            list.Add(new ExcelGridTextColumn(Language.Get("Lang.Des"), "DES"));
            list.Add(new ExcelGridTextColumn(Language.Get("Lang.ExpressModel"), "EXPRESS_MODEL_NAME"));
            list.Add(new ExcelGridTextColumn(Language.Get("Lang.ServiceType"), "SERVICE_TYPE_NAME"));
            list.Add(new ExcelGridTextColumn(Language.Get("Lang.OperationMemo"), "OPER_MEMO"));

            ExportWindow wnd = new ExportWindow();
            (wnd.DataContext as Controls.ViewModels.ExportViewModel).DataSouce = Data;
            (wnd.DataContext as Controls.ViewModels.ExportViewModel).Columns = list;
            (wnd.DataContext as Controls.ViewModels.ExportViewModel).Name = Language.Get("Lang.CheckIn");
            // Opened non-modally, so the grid can change while the export window is open.
            wnd.Show();
        }


        public string selectDesByNo(string no)
        {
            string destination = null;
            if (string.IsNullOrEmpty(no))
            {

                return null;
            }
            // When several rows match, the last one's DES wins. No rows gives null, and a database
            // null DES gives "" through ToString.
            foreach (DataRow row in DataRequest.Query(string.Format("select t.des from  t_order_pre t where t.WAYBILL_NUM ='{0}'", no.Trim().Replace("'", "''"))).Rows)
            {

                destination = row["DES"].ToString();
            }
            return destination;
        }
        #endregion
        #region Methods

        private void Print()
        {
            try
            {
                string waybillNum = string.Empty;
                // Manual printing uses the selected row. Auto print, and the case with no
                // selection, use WaybillNum.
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
                var param = new Dictionary<string, object>();

                // The dialog supplies paper size, order source and label name. Nothing is sent
                // unless it returns true.
                PrintWindow win = new PrintWindow();
                (win.DataContext as PrintViewModel).PaperSizeVisi = "Visible";
                (win.DataContext as PrintViewModel).OrderVisi = "Visible";
                (win.DataContext as PrintViewModel).PrintTempleteVisi = "Visible";
                (win.DataContext as PrintViewModel).Type = "ORDER";
                var result = win.ShowDialog();
                if (result == true)
                {
                    string size = (win.DataContext as PrintViewModel).PaperSize;
                    string source = (win.DataContext as PrintViewModel).OrderSource;
                    string lableName = (win.DataContext as PrintViewModel).LableName;
                    param.Add("waybillNum", waybillNum);
                    param.Add("size", size);
                    param.Add("type", "PDF");
                    param.Add("source", source);
                    param.Add("labelName", lableName);

                    var paramJson = JsonConvert.SerializeObject(param);

                    // A successful reply carries the label PDF as a Base64 string in Data.
                    var res = DataRequest.Post<string>("/label", paramJson);
                    if (res.Status == "success" && !string.IsNullOrEmpty(res.Data))
                    {
                        // Files go to a DownloadTemplate folder under the current directory. The
                        // name is built from WaybillNum, not the local number, plus a
                        // yyyyMMddHHmmss timestamp.
                        string path = System.Environment.CurrentDirectory + "\\DownloadTemplate";
                        //创建文件
                        string filepath = path + "\\面单-" + WaybillNum + DateTime.Now.ToString("yyyyMMddHHmmss") + ".pdf";

                        // Spaces are turned back into '+' before decoding, since '+' is a Base64
                        // character and a space is not.
                        res.Data = res.Data.Replace(' ', '+');
                        byte[] arr = new System.IO.MemoryStream(Convert.FromBase64String(res.Data)).ToArray();
                        try
                        {
                            if (!System.IO.Directory.Exists(path))
                            {
                                System.IO.Directory.CreateDirectory(path);//不存在文件夹是创建文件夹  

                            }
                            // The file is created empty first, then the Create mode truncates it
                            // again before the bytes are written.
                            System.IO.File.Create(filepath).Close();//创建文件 
                            using (var fs = new System.IO.FileStream(filepath, System.IO.FileMode.Create, System.IO.FileAccess.Write))
                            {
                                fs.Write(arr, 0, arr.Length);
                                fs.Flush();
                                fs.Close();

                            }
                            // Opens the PDF with whichever application the system associates with
                            // the file.
                            System.Diagnostics.Process.Start(filepath);
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(ex.Message);
                        }
                    }
                    else
                    {
                        // The failure text is followed directly by the server message, with no
                        // separator.
                        MessageBox.Show(Language.Get("Lang.PrintFail") + res.Message);
                    }
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        #endregion
    }
}
