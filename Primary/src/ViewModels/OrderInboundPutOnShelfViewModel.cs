/*
 * Drives a WPF put-on-shelf screen: the operator scans a shelf location, then a package number.
 * The number is looked up in t_in_order, and if it exists with a non-zero status the record is
 * posted to /inOrder/update with the location and status 2. Feedback goes through Message,
 * IsSuccess and spoken prompts, and focus flags move the cursor between inputs. Id is the shared
 * state: VerifyTheData sets it, and Save both sends it and re-reads that row into the top of the
 * Data grid. VerifyTheData must therefore succeed before Save runs; NOInput and Comfirm keep that
 * order, and ClearData resets the form after each attempt.
 */
using BRIVABEX.Models.Settings;
using Core.Proxy;
using Export;
using Microsoft.Practices.Prism;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Newtonsoft.Json;
using NLog;
using Primary.Models;
using Primary.Models.Settings;
using Primary.Utils;
using Primary.Views.WIN;
using Primary.ViewModels.SystemSetting;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing.Imaging;
using System.Text;
using System.Windows;


namespace Primary.ViewModels
{
    /// <summary>
    /// 收货入库
    /// </summary>
    public class OrderInboundPutOnShelfViewModel : NotificationObject
    {
        #region INotificationService

        #endregion

        #region Fields

        string _recevieWaybillnumber;
        bool _isWaybillnumberFocus;
        VideoCaptureWindow _videoCaptureWindow;
        Dictionary<string, object> _result;
        /// <summary>
        /// Starts at 3, the third input type listed on InputType.
        /// </summary>
        int _inputType = 3;
        string _volumetricTypeStr;
        int? _volumetricValidated;
        string _expressModelCode;

        string _location;
        bool _isEnabled;
        DataTable _data;
        DataRowView _row;

        string _expressName;
        string _serviceType;
        string _des;
        string _no;
        string _waybillNum;
        /// <summary>
        /// Set only by VerifyTheData on a successful lookup and read by Save for both the update
        /// payload and the read-back query; ClearData does not reset it.
        /// </summary>
        int? _id;
        int? _clientId;
        string _clientName;
        bool _isSizeFocus = false;
        bool _isnUMBERFocus = false;
        int? _length;
        int? _width;
        int? _height;
        decimal? _scaleWeight;
        /// <summary>
        /// Raw text behind ScaleWeight; its setter keeps _scaleWeight in step with it.
        /// </summary>
        string _scaleWeightText;
        decimal? _weight;
        string _memo;
        string _pictureBase64;
        string _message;
        bool? _isSuccess;
        List<Destination> _destinationg;
        Dictionary<string, object> _attributes;
        WeighingSettingViewModel _weighingSettingViewModel;
        Logger _logger = LogManager.GetCurrentClassLogger();
        #endregion

        #region Commands
        /// <summary>
        /// NOInputCommand and SaveCommand both end in NOInput (SaveCommand goes through Comfirm),
        /// so either one runs the full check-then-save path.
        /// </summary>
        public DelegateCommand NOInputCommand { get; private set; }
        /// <summary>
        /// Only checks that a shelf value is present and moves focus on; it does not save anything.
        /// </summary>
        public DelegateCommand LocationInputCommand { get; private set; }
        public DelegateCommand SaveCommand { get; private set; }
        public DelegateCommand ClientCommand { get; private set; }
        public DelegateCommand ExportCommand { get; private set; }
        #endregion

        #region Properties     

        /// <summary>
        /// 快件单号
        /// </summary>
        public string RecevieWaybillnumber
        {
            get { return _recevieWaybillnumber; }
            set
            {
                _recevieWaybillnumber = value;
                RaisePropertyChanged("RecevieWaybillnumber");
            }
        }
        /// <summary>
        /// Focus flags: the setters raise PropertyChanged even when the value is unchanged, and the
        /// methods here only ever assign true, so re-assigning true is what signals the view again.
        /// </summary>
        public bool IsWaybillnumberFocus
        {
            get { return _isWaybillnumberFocus; }
            set
            {
                _isWaybillnumberFocus = value;
                RaisePropertyChanged("IsWaybillnumberFocus");
            }
        }
        public Dictionary<string, object> Result {
            get { return _result; }
            set
            {
                _result = value;
                RaisePropertyChanged("Result");
            }
        }

        public string VolumetricTypeStr {
            get { return _volumetricTypeStr; }
            set
            {
                _volumetricTypeStr = value;
                RaisePropertyChanged("VolumetricTypeStr");
            }
        }

        /// <summary>
        /// 计费体积是否使用了对应货量的一类 0 否 1 是
        /// </summary>
        public int? VolumetricValidated {
            get { return _volumetricValidated; }
            set
            {
                _volumetricValidated = value;
                RaisePropertyChanged("VolumetricValidated");
            }
        }
        /// <summary>
        /// 对应货量的一类编码
        /// </summary>
        public string ExpressModelCode
        {
            get { return _expressModelCode; }
            set
            {
                _expressModelCode = value;
                RaisePropertyChanged("ExpressModelCode");
            }
        }
        /// <summary>
        /// Must be non-empty for NOInput to proceed; it is sent as the shelf by Save and reset to
        /// "" by ClearData.
        /// </summary>
        public string Location
        {
            get { return _location; }
            set
            {
                _location = value;
                RaisePropertyChanged("Location");
            }
        }


        public bool IsEnabled {
            get { return _isEnabled; }
            set
            {
                _isEnabled = value;
                RaisePropertyChanged("IsEnabled");
            }
        }
        /// <summary>
        /// Grid source built in the constructor; Save prepends rows to it and Export hands it to
        /// the export window.
        /// </summary>
        public DataTable Data {
            get { return _data; }
            set
            {
                _data = value;
                RaisePropertyChanged("Data");
            }
        }
        public DataRowView Row
        {
            get { return _row; }
            set
            {
                _row = value;
                RaisePropertyChanged("Row");
            }
        }
        public string ExpressName {
            get { return _expressName; }
            set
            {
                _expressName = value;
                RaisePropertyChanged("ExpressName");
            }
        }
        /// <summary>
        /// 付款方式
        /// </summary>
        public string ServiceType
        {
            get { return _serviceType; }
            set
            {
                _serviceType = value;
                RaisePropertyChanged("ServiceType");
            }
        }
        /// <summary>
        /// 配送方式
        /// </summary>
        public string Des
        {
            get { return _des; }
            set
            {
                _des = value;
                RaisePropertyChanged("Des");
            }
        }
      
        /// <summary>
        /// 运单编号
        /// </summary>
        public string NO {
            get { return _no; }
            set
            {
                _no = value;
                RaisePropertyChanged("NO");
            }
        }
        /// <summary>
        /// 面单号
        /// </summary>
        public string WaybillNum {
            get { return _waybillNum; }
            set
            {
                _waybillNum = value;
                RaisePropertyChanged("WaybillNum");
            }
        }
        public int? Id
        {
            get { return _id; }
            set
            {
                _id = value;
                RaisePropertyChanged("Id");
            }
        }
        public int? ClientId
        {
            get { return _clientId; }
            set
            {
                _clientId = value;
                RaisePropertyChanged("ClientId");
            }
        }
        public string ClientName
        {
            get { return _clientName; }
            set
            {
                _clientName = value;
                RaisePropertyChanged("ClientName");
            }
        }
        /// <summary>
        /// Set true by LocationInput once a shelf value is accepted.
        /// </summary>
        public bool IsSizeFocus
        {
            get { return _isSizeFocus; }
            set
            {
                _isSizeFocus = value;
                RaisePropertyChanged("IsSizeFocus");
            }
        }
        /// <summary>
        /// Set true by NOInput when a number is scanned before any shelf.
        /// </summary>
        public bool IsnUMBERFocus
        {
            get { return _isnUMBERFocus; }
            set
            {
                _isnUMBERFocus = value;
                RaisePropertyChanged("IsnUMBERFocus");
            }
        }
        /// <summary>
        /// 长
        /// </summary>
        public int?  Length
        {
            get { return _length; }
            set
            {
                _length = value;
                RaisePropertyChanged("Length");
            }
        }
        /// <summary>
        /// 宽
        /// </summary>
        public int? Width
        {
            get { return _width; }
            set
            {
                _width = value;
                RaisePropertyChanged("Width");
            }
        }
        /// <summary>
        /// 高
        /// </summary>
        public int? Height
        {
            get { return _height; }
            set
            {
                _height = value;
                RaisePropertyChanged("Height");
            }
        }

        /// <summary>
        /// 称重重量数值
        /// </summary>
        public decimal? ScaleWeight {
            get { return _scaleWeight; }
            set
            {
                _scaleWeight = value;
                RaisePropertyChanged("ScaleWeight");
            }
        }
        /// <summary>
        /// 称重重量
        /// </summary>
        public string ScaleWeightText
        {
            get { return _scaleWeightText; }
            set
            {
                _scaleWeightText = value;
                RaisePropertyChanged("ScaleWeightText");
                // decimal.TryParse uses the current culture: "1.25" gives 1.25 where '.' is the
                // decimal separator, while "", null or "abc" give null. Assigning ScaleWeight
                // directly does not update this text.
                decimal temp;
                if (decimal.TryParse(_scaleWeightText, out temp))
                {
                    ScaleWeight = temp;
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
            set
            {
                _weight = value;
                RaisePropertyChanged("Weight");
            }
        }
        public string Memo
        {
            get { return _memo; }
            set
            {
                _memo = value;
                RaisePropertyChanged("Memo");
            }
        }

        public string PictureBase64
        {
            get { return _pictureBase64; }
            set
            {
                _pictureBase64 = value;
                RaisePropertyChanged("PictureBase64");
            }
        }
        /// <summary>
        /// Feedback text for the operator, paired with IsSuccess, which stays null until the first
        /// check runs.
        /// </summary>
        public string Message
        {
            get { return _message; }
            set
            {
                _message = value;
                RaisePropertyChanged("Message");
            }
        }
        
        public bool? IsSuccess
        {
            get { return _isSuccess; }
            set
            {
                _isSuccess = value;
                RaisePropertyChanged("IsSuccess");
            }
        }
        public List<Destination> Destination
        {
            get { return _destinationg; }
            set
            {
                _destinationg = value;
                RaisePropertyChanged("Destination");
            }
        }

        public Dictionary<string, object> Attributes
        {
            get { return _attributes; }
            set
            {
                _attributes = value;
                RaisePropertyChanged("Attributes");
            }
        }
        /// <summary>
        /// 入库类型(1.单号入库；2.面单入库；3.运单入库)，不同的接口请求参数不太一样
        /// </summary>
        public int InputType
        {
            get { return _inputType; }
            set
            {
                _inputType = value;
                RaisePropertyChanged("InputType");
                // Also signals "FilterClient", so anything bound to that name is re-evaluated
                // whenever the input type changes.
                RaisePropertyChanged("FilterClient");
            
            }
        }
        #endregion

        #region 私有属性

        OrderInputPreSettingModel SettingValue
        {
            get
            {
                // Fetched through SerializeUtils.Get on every access rather than held in a field;
                // NOInput reads IsReadWeight from it once per scan.
                return SerializeUtils.Get<OrderInputPreSettingModel>();
            }
        }

        #endregion

        #region 构造函数
        public OrderInboundPutOnShelfViewModel()
        {
            // Comfirm is the save handler, so SaveCommand runs the whole NOInput path rather than
            // calling Save directly.
            NOInputCommand = new DelegateCommand(NOInput);
            LocationInputCommand = new DelegateCommand(LocationInput);
            ClientCommand = new DelegateCommand(Client);
            SaveCommand = new DelegateCommand(Comfirm);
            ExportCommand = new DelegateCommand(Export);

            // Columns are added without a type, so all are string columns except IsSelected. Save
            // fills them and Export maps them by these exact names, so renaming one needs matching
            // changes in both methods.
            DataTable dataTable = new DataTable();
            dataTable.Columns.Add("ID");
            dataTable.Columns.Add("CLIENT_ID");
            dataTable.Columns.Add("CLIENT_NAME");
            dataTable.Columns.Add("TRACKING_NUMBER");
            dataTable.Columns.Add("LOCATION");
            dataTable.Columns.Add("IN_DATE");
            dataTable.Columns.Add("LENGTH");
            dataTable.Columns.Add("WIDTH");
            dataTable.Columns.Add("HEIGHT");
            dataTable.Columns.Add("WEIGHT");
            dataTable.Columns.Add("ACTUAL_WEIGHT");
            dataTable.Columns.Add("MODIFY_USER");
            dataTable.Columns.Add("MEMO1");
            dataTable.Columns.Add("IsSelected", typeof(bool));
            this.Data = dataTable;
        }
        #endregion

        #region 方法
        /// <summary>
        /// 单号入库
        /// </summary>
        public void NOInput()
        {
            try
            {
                //读取货位
                if (string.IsNullOrEmpty(Location))
                {
                    // No shelf yet: the form is cleared, which drops the scanned number too, and
                    // IsnUMBERFocus is raised.
                    IsSuccess = false;
                    Message = Language.Get("Lang.ScanShelf");
                    Speech.SpeakAsync(Message);
                    ClearData();
                    IsnUMBERFocus = true;
                    return;
                }
                //验证单号
                if (string.IsNullOrEmpty(NO))
                {
                    // Empty number: unlike the shelf case, nothing is cleared, so the scanned
                    // shelf is kept.
                    IsSuccess = false;
                    Message = Language.Get("Lang.PackageNumber");
                    Speech.SpeakAsync(Message);
                    return;
                }
                //校验数据
                var result = VerifyTheData(NO.Trim());
                // Any non-empty text is a failure message; ClearData here also drops the scanned
                // shelf.
                if (result != "")
                {
                    IsSuccess = false;
                    Message = result;
                    Speech.SpeakAsync(Message);
                    ClearData();
                    return;
                }

                //播报称重重量
                if (SettingValue.IsReadWeight)
                {
                    // The condition holds exactly when ScaleWeight has a value, zero included; a
                    // null weight is never spoken.
                    if (ScaleWeight != null || ScaleWeight == 0)
                    {
                        Speech.SpeakAsync(ScaleWeight.ToString());
                    }

                }
               

                // Reached only after the shelf, number and lookup checks have passed and Id has
                // been set.
                Save();
            }
            catch (Exception ex)
            {
                // Errors from the checks or the lookup are shown in a message box, and the form is
                // left as it was.
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// 货位入库
        /// </summary>

        public void LocationInput()
        {
            try
            {
                //读取货位
                if (string.IsNullOrEmpty(Location))
                {
                    IsSuccess = false;
                    Message = Language.Get("Lang.ScanShelf");
                    Speech.SpeakAsync(Message);
                    return;
                }
                else
                {
                    // The shelf is accepted as typed, with no lookup; focus then moves to the size
                    // input.
                    IsSuccess = true;
                    Message =Language.Get("Lang.ScanSuccess");
                    Speech.SpeakAsync(Message);

                    IsSizeFocus = true;
                }

            }catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// 保存
        /// </summary>
        public void Save()
        {
            // Payload for /inOrder/update. The number is lower-cased, so a scanned "AB12" is sent
            // as "ab12". inDate is the local clock, status is fixed at 2, and NO must be non-null
            // here, which NOInput guarantees.
            var tmpRow = new
            {
                id=Id,
                no = NO.ToLower(),
                location = Location,
                inDate = DateTime.Now,
                status = 2,
                memo = Memo
            };
            try
            {
                var json = Newtonsoft.Json.JsonConvert.SerializeObject(tmpRow);
                //保存入库
                var  rst= DataRequest.Post<object>("/inOrder/update",json,300000,true);
                // A null response returns at once: no message, no ClearData and no focus change,
                // so the form keeps its values.
                if (rst == null)
                { 
                    return;
                }
                if (rst.Status == "success")
                {
                    
                        // On success the saved record is read back by Id so the grid shows the
                        // values as stored.
                        IsSuccess = true;
                        Message = Speech.Setting.CheckIn.InputSuccess;
                        Speech.SpeakAsync(Speech.Setting.CheckIn.InputSuccess);
                    //获取入库对象
                    var orderObj = DataRequest.QueryDictionary(@"
                          select o.id,
                                   o.tracking_number,
                                   o.in_date,
                                   nvl(o.weight,0)/1000 weight,
                                   nvl(o.actual_weight,0)/1000 actual_weight,
                                   o.location,
                                   o.length,
                                   o.width,
                                   o.height,
                                   o.modify_user,
                                   o.memo1,
                                   decode(nvl(o.actual_weight - o.weight, 1), 0, 1, 2) Weight_difference,
                                   c.name client_Name
                              from t_in_order o
                              left join t_client c
                                on o.client_id = c.id
                                                 where o.id = ?", new object[] { Id.Convert<int>() }, true);
                        // Weights come back divided by 1000, with nvl turning null into 0, so 1500
                        // becomes 1.5 and null becomes 0. Only the columns assigned below are
                        // filled, and IsSelected starts false.
                        var row = this.Data.NewRow();
                        row["ID"] = orderObj["ID"];
                        row["TRACKING_NUMBER"] = orderObj["TRACKING_NUMBER"];
                        row["IN_DATE"] = orderObj["IN_DATE"];
                        row["ACTUAL_WEIGHT"] = orderObj["ACTUAL_WEIGHT"];
                        row["LOCATION"] = orderObj["LOCATION"];
                        row["LENGTH"] = orderObj["LENGTH"];
                        row["WIDTH"] = orderObj["WIDTH"];
                        row["HEIGHT"] = orderObj["HEIGHT"];
                        row["MODIFY_USER"] = orderObj["MODIFY_USER"];
                        row["MEMO1"] = orderObj["MEMO1"];
                        row["CLIENT_NAME"] = orderObj["CLIENT_NAME"];
                        row["IsSelected"] = false;
                        // InsertAt 0 puts the newest record on top; the insert runs synchronously
                        // on the application dispatcher, so the bound table is changed on the UI
                        // thread even if Save is called from another thread.
                        Application.Current.Dispatcher.Invoke(() => { this.Data.Rows.InsertAt(row, 0); });

                }
                else
                {
                    // Failure: the server's message is shown, while a generic localized failure
                    // phrase is spoken.
                    IsSuccess = false;
                    Message = rst.Message;
                    Speech.SpeakAsync(Language.Get("Lang.DoFailed"));
                }
                // Runs after both success and failure and clears the shelf too, so each package
                // needs a fresh shelf scan; focus then returns to the number input.
                ClearData();
                IsWaybillnumberFocus = true;
            }
            catch (Exception ex)
            {
                // Errors from the request, the read-back or the row copy speak the configured
                // exception phrase and show the error, and ClearData is skipped.
                Speech.SpeakAsync(Speech.Setting.Exception);
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// 保存上架
        /// </summary>
        public void Comfirm()
        {
            // This runs NOInput, so the shelf, number and existence checks are made before Save.
            NOInput();
        }

        /// <summary>
        /// 客户选择
        /// </summary>
        public void Client()
        {
            // Modal dialog: ClientId and ClientName change only on a true result, so cancelling
            // keeps the previous client. Save does not send either value.
            var win = new ClientSelectWindow();
            var dialogResult = win.ShowDialog();
            if (dialogResult == true)
            {
                ClientId = win.ClientId;
                ClientName = win.ClientName;
            }
        }

        /// <summary>
        /// 查询校验数据
        /// </summary>
        /// <param name="WaybillNum"></param>
        /// <returns></returns>
        public string VerifyTheData(string WaybillNum)
        {
            // Returns an empty string on success and a localized message otherwise; NOInput treats
            // any non-empty result as failure.
            var messgae = "";
            var databaseRow = new Dictionary<string, object>();
            // Matching is on upper(tracking_number) and the argument is upper-cased here, so case
            // does not matter. For example, "ab12" finds a stored "AB12" or "Ab12". NOInput
            // passes the scanned number trimmed.
            databaseRow = DataRequest.QueryDictionary("select t.id,t.status,t.tracking_number,t.create_date from t_in_order t where upper(t.tracking_number)=?", new object[] { WaybillNum.ToUpper() }, true);

            // A null ID is treated as no matching record; the message quotes the number as passed
            // in, which from NOInput is the trimmed scan.
            if (databaseRow["ID"] == null)
            {
                var tempStr = Language.Get("Lang.Package")+":" + WaybillNum;
                messgae = Language.Get("Lang.Alert.NotExist", tempStr);
            }
            else
            {
                // Status 0 is rejected with the NeverScanWeight message; any other status is
                // accepted, and Id is stored for Save.
                if (databaseRow["STATUS"].Convert<int?>() == 0)
                {
                    messgae = Language.Get("Lang.Package")+":" + WaybillNum + ":"+Language.Get("Lang.NeverScanWeight");
                }
                else
                {
                    Id = databaseRow["ID"].Convert<int?>();
                }
            }
            return messgae;
        }

        /// <summary>
        /// 清空界面数据
        /// </summary>
        public void ClearData()
        {
            // Resets the scan and measurement inputs, Location included, but leaves Id, Message,
            // IsSuccess, Result and the grid untouched, so feedback from the last scan stays on
            // screen.
            NO = null;
            Location = "";
            WaybillNum = null;
            ClientId = null;
            ClientName = null;
            Length = null;
            Width = null;
            Height = null;
            ScaleWeight = null;
            // Assigning "" here also sets ScaleWeight to null through the text setter.
            ScaleWeightText = "";
            Width = null;
            Memo = null;
            IsEnabled = false ;
            Attributes = null;
        }
        /// <summary>
        /// 数据导出
        /// </summary>
        public void Export()
        {
            // Blocks only a null table or one with no columns; a grid with columns but no rows
            // still opens the export window.
            if (this.Data == null || this.Data.Columns.Count == 0)
            {
                MessageBox.Show(Language.Get("Lang.Tips.DataRequired"));
                return;
            }
            // Each entry pairs a localized header with a Data column name; ID, CLIENT_ID, WEIGHT
            // and IsSelected are not exported.
            var columns = new List<ExcelGridTextColumn>();
            columns.Add(new ExcelGridTextColumn(Language.Get("Lang.ClientName"), "CLIENT_NAME"));
            columns.Add(new ExcelGridTextColumn(Language.Get("Lang.PackageNumber"), "TRACKING_NUMBER"));
            columns.Add(new ExcelGridTextColumn(Language.Get("Lang.InOrderDate"), "IN_DATE"));
            columns.Add(new ExcelGridTextColumn(Language.Get("Lang.CargoSpace"), "LOCATION"));
            columns.Add(new ExcelGridTextColumn(Language.Get("Lang.Length"), "LENGTH"));
            columns.Add(new ExcelGridTextColumn(Language.Get("Lang.Width"), "WIDTH"));
            columns.Add(new ExcelGridTextColumn(Language.Get("Lang.Height"), "HEIGHT"));
            columns.Add(new ExcelGridTextColumn(Language.Get("Lang.Weighing"), "ACTUAL_WEIGHT"));
            columns.Add(new ExcelGridTextColumn(Language.Get("Lang.Operator"), "MODIFY_USER"));
            columns.Add(new ExcelGridTextColumn(Language.Get("Lang.OperationMemo"), "MEMO1"));
            // The export view model receives the same Data table instance that the grid is bound
            // to.
            var win = new Controls.ExportWindow();
            (win.DataContext as Controls.ViewModels.ExportViewModel).DataSouce = this.Data;
            (win.DataContext as Controls.ViewModels.ExportViewModel).Columns = columns;
            (win.DataContext as Controls.ViewModels.ExportViewModel).Name = Language.Get("Lang.CheckIn");
            // Show is non-modal, so this method returns while the export window stays open.
            win.Show();
        }

        #endregion





    }
}
