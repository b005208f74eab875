/*
 * Drives a scan-and-weigh station. A connected scale reports a barcode, weight and image through
 * ReceiveData, which fills NO and ScaleWeight and calls NOInput. NOInput posts the tracking
 * number, the weight scaled by 1000 and any dimensions to /out_order/out, compares the server's
 * actual weight with what was sent, speaks the outcome and records the order in DataList with the
 * newest first. Weights edited in the grid go back through UpdateWeight, DataList can be handed to
 * an export window, Print fetches a PDF label and opens it, and ClearData resets the input fields
 * between scans.
 */
using Controls;
using Controls.ViewModels;
using Core;
using Core.Proxy;
using Core.Utils;
using Export;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Microsoft.Win32;
using Newtonsoft.Json;
using NLog;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using Primary.Utils;
using Primary.Views.WIN;
using Spire.Pdf;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Data;
using System.Diagnostics;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Speech.Synthesis;
using System.Text;
using System.Windows;

namespace Primary.ViewModels.OM
{
    public class SyncretismViewModel : NotificationObject
    {
        NLog.Logger _logger = LogManager.GetCurrentClassLogger();

        public DelegateCommand NOInputCommand
        {
            get;
            private set;
        }

        public DelegateCommand SaveCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// 明细
        /// </summary>
        private DataTable _dataList;

        /// <summary>
        /// 明细
        /// </summary>
        public DataTable DataList
        {
            get { return _dataList; }
            set
            {
                _dataList = value;
                RaisePropertyChanged("DataList");
            }
        }

        private DataTable _details;

        public DataTable Details
        {
            get { return _details; }
            set
            { _details = value; RaisePropertyChanged("Details"); }
        }

        /// <summary>
        /// 运单号
        /// </summary>
        private string _recevieWaybillnumber;

        /// <summary>
        /// Mirrors the last scanned barcode; unlike NO, it is not reset by ClearData.
        /// </summary>
        public string RecevieWaybillnumber
        {
            get { return _recevieWaybillnumber; }
            set { _recevieWaybillnumber = value; RaisePropertyChanged("RecevieWaybillnumber"); }
        }

        private bool _isWaybillnumberFocus;

        public bool IsWaybillnumberFocus
        {
            get { return _isWaybillnumberFocus; }
            set { _isWaybillnumberFocus = value; RaisePropertyChanged("IsWaybillnumberFocus"); }
        }

        private Dictionary<string, object> _result;

        public Dictionary<string, object> Result
        {
            get { return _result; }
            set
            {
                _result = value;
                RaisePropertyChanged("Result");
            }
        }

        private string _volumetricTypeStr;

        public string VolumetricTypeStr
        {
            get { return _volumetricTypeStr; }
            set
            {
                _volumetricTypeStr = value;
                RaisePropertyChanged("VolumetricTypeStr");
            }
        }

        private int? _volumetricValidated;

        public int? VolumetricValidated
        {
            get { return _volumetricValidated; }
            set
            {
                _volumetricValidated = value;
                RaisePropertyChanged("VolumetricValidated");
            }
        }

        private string _expressModelCode;

        public string ExpressModelCode
        {
            get { return _expressModelCode; }
            set
            {
                _expressModelCode = value;
                RaisePropertyChanged("ExpressModelCode");
            }
        }

        private bool _isEnabled;

        public bool IsEnabled
        {
            get { return _isEnabled; }
            set
            {
                _isEnabled = value;
                RaisePropertyChanged("IsEnabled");
            }
        }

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
        /// 渠道码，后者单号
        /// </summary>
        private string _no;

        /// <summary>
        /// Holds the number being processed; NOInput may shorten it to 14 characters, and ClearData
        /// sets it back to null.
        /// </summary>
        public string NO
        {
            get { return _no; }
            set
            {
                _no = value;
                RaisePropertyChanged("NO");
            }
        }

        /// <summary>
        /// 运单号
        /// </summary>
        private string _waybillNum;

        public string WaybillNum
        {
            get { return _waybillNum; }
            set
            {
                _waybillNum = value;
                RaisePropertyChanged("WaybillNum");
            }
        }

        private int? _clientId;

        public int? ClientId
        {
            get { return _clientId; }
            set { _clientId = value; RaisePropertyChanged("ClientId"); }
        }

        private string _clientName;

        public string ClientName
        {
            get { return _clientName; }
            set { _clientName = value; RaisePropertyChanged("ClientName"); }
        }

        /// <summary>
        /// Dimensions are sent as integers with the outgoing order; null means not entered and is
        /// sent as null.
        /// </summary>
        private int? _length;

        /// <summary>
        /// 长
        /// </summary>
        public int? Length
        {
            get { return _length; }
            set { _length = value; RaisePropertyChanged("Length"); }
        }

        private int? _width;

        /// <summary>
        /// 宽
        /// </summary>
        public int? Width
        {
            get { return _width; }
            set { _width = value; RaisePropertyChanged("Width"); }
        }

        private int? _height;

        /// <summary>
        /// 高
        /// </summary>
        public int? Height
        {
            get { return _height; }
            set { _height = value; RaisePropertyChanged("Height"); }
        }

        /// <summary>
        /// 体积重方式
        /// </summary>
        public int? VolumetricMethod { get; set; }
        /// <summary>
        /// 体积重比率
        /// </summary>
        public decimal? VolumetricRate { get; set; }
        /// <summary>
        /// 体积重类型
        /// </summary>
        public int VolumetricType { get; set; }

        private bool _isSizeFocus;

        public bool IsSizeFocus
        {
            get { return _isSizeFocus; }
            set { _isSizeFocus = value; RaisePropertyChanged("IsSizeFocus"); }
        }

        private decimal? _scaleWeight;

        /// <summary>
        /// Expressed in the unit that NOInput labels KG in its success message; NOInput requires it
        /// to be above zero.
        /// </summary>
        public decimal? ScaleWeight
        {
            get { return _scaleWeight; }
            set { _scaleWeight = value; RaisePropertyChanged("ScaleWeight"); }
        }

        private string _scaleWeightText;

        /// <summary>
        /// Setting the text also parses it into ScaleWeight: "1.25" gives 1.25, while empty or
        /// non-numeric text gives null, so ClearData's empty string leaves ScaleWeight null.
        /// Decimal.TryParse without a format provider uses the current culture, so the decimal
        /// separator follows that culture.
        /// </summary>
        public string ScaleWeightText
        {
            get { return _scaleWeightText; }
            set
            {

                _scaleWeightText = value;
                RaisePropertyChanged("ScaleWeightText");
                if (Decimal.TryParse(_scaleWeightText, out decimal weight))
                {
                    ScaleWeight = weight;
                }
                else
                {
                    ScaleWeight = null;
                }
            }
        }

        private decimal? _weight;

        public decimal? Weight
        {
            get { return _weight; }
            set { _weight = value; RaisePropertyChanged("Weight"); }
        }

        private string _memo;

        public string Memo
        {
            get { return _memo; }
            set { _memo = value; RaisePropertyChanged("Memo"); }
        }

        private string _pictureBase64;
        /// <summary>
        /// 转base64字符串
        /// </summary>
        public string PictureBase64
        {
            get { return _pictureBase64; }
            set { _pictureBase64 = value; this.RaisePropertyChanged("PictureBase64"); }
        }
       
        /// <summary>
        /// Also acts as a gate: while it equals the size-required prompt, ReceiveData drops
        /// incoming readings.
        /// </summary>
        private string _message;

        public string Message
        {
            get { return _message; }
            set { _message = value; RaisePropertyChanged("Message"); }
        }

        /// <summary>
        /// Outcome of the last scan: null before any scan, false on a validation, weight or server
        /// error, and true when the weight matches.
        /// </summary>
        private bool? _isSuccess;

        public bool? IsSuccess
        {
            get { return _isSuccess; }
            set { _isSuccess = value; RaisePropertyChanged("IsSuccess"); }
        }

        private Dictionary<string, object> _attributes;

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
        /// 渠道商 运单生成方式：1-向运输商获取，2-透传运输商数据，3-引用运输商数据
        /// </summary>
        private int _inputType = 3;

        /// <summary>
        /// The setter also raises a change for FilterClient, so bound views re-read that property
        /// whenever InputType changes.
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
        /// Builds the DataList columns that NOInput fills, then starts one scale with ReceiveData
        /// as its callback. With no saved scale name, the first entry of Global.ScanWeightData is
        /// started; if that list is null or empty, a message box is shown and no scale starts. With
        /// a saved name, only the first entry whose Name matches is started, and no match starts
        /// none.
        /// </summary>
        public SyncretismViewModel()
        {
            NOInputCommand = new DelegateCommand(NOInput);

            ExportCommand = new DelegateCommand(Export);

            UpdateWeightCommand = new DelegateCommand(UpdateWeight);

            DataList = new System.Data.DataTable();
            DataList.Columns.Add("ID");
            DataList.Columns.Add("TRACKING_NUMBER");
            DataList.Columns.Add("REFERENCE_NO");
            DataList.Columns.Add("NAME");
            DataList.Columns.Add("SERVICE_USER_NAME");
            DataList.Columns.Add("LENGTH");
            DataList.Columns.Add("WIDTH");
            DataList.Columns.Add("HEIGHT");
            DataList.Columns.Add("WEIGHT");
            DataList.Columns.Add("INORDER_WEIGHT");
            DataList.Columns.Add("MEMO");
            DataList.Columns.Add("RECEIVER_COUNTRY");
            DataList.Columns.Add("LABEL_URL");
            DataList.Columns.Add("CARRIER_NAME");
            DataList.Columns.Add("OUT_DATE");
            // Columns added by name alone default to string, so values placed in them are stored
            // as text; IsSelected is the only Boolean column.
            DataList.Columns.Add("IsSelected", typeof(Boolean));

            var scanWeightSetting = SerializeUtils.Get<ScanWeightSettingModel>();
            if (scanWeightSetting.Name == null)
            {
                if (Global.ScanWeightData == null || Global.ScanWeightData.Count == 0)
                {
                    MessageBox.Show("系统暂未对接任何电子秤");
                    return;
                }
                Global.ScanWeightData[0].Start((dic) =>
                {
                    ReceiveData(dic);
                });

            }
            else if (Global.ScanWeightData != null)
            {
                foreach (var scanWeight in Global.ScanWeightData)
                {
                    if (scanWeight.Name == scanWeightSetting.Name)
                    {
                        scanWeight.Start((dic) =>
                        {
                            ReceiveData(dic);
                        });
                        break;
                    }
                }
            }

        }

        #region 导入

        /// <summary>
        /// Uses MEF to satisfy this instance's imports from the executing assembly plus every *.dll
        /// in the application's base directory.
        /// </summary>
        void Compose()
        {
            var path = System.AppDomain.CurrentDomain.BaseDirectory;
            var catalog = new AggregateCatalog();
            catalog.Catalogs.Add(new AssemblyCatalog(Assembly.GetExecutingAssembly()));
            catalog.Catalogs.Add(new DirectoryCatalog(path, "*.dll"));
            var container = new CompositionContainer(catalog);
            container.ComposeParts(this);

        }
        #endregion

        #region 导出
        public DelegateCommand ExportCommand
        {
            get; private set;
        }
        #endregion

        public DelegateCommand UpdateWeightCommand
        {
            get; private set;
        }
        /// <summary>
        /// Order matters here. NO and ScaleWeight are checked before any request is made, a
        /// 28-character NO is then cut down, and only then is the order posted. Every failing check
        /// speaks Message through Utils.Speech.
        /// </summary>
        public void NOInput()
        {
            // _point converts ScaleWeight to the server's unit and back: 1.25 becomes 1250 in the
            // request, and 1250 is divided back to 1.25 for the grid.
            int _point = 1000;
            try
            {
                if (string.IsNullOrEmpty(NO))
                {
                    IsSuccess = false;
                    Message = Language.Get("Lang.ScanWaybillNumber");
                    Utils.Speech.SpeakAsync(Message);
                    return;
                }
                // Null, zero and negative weights all stop here. ClearData also empties NO, so the
                // barcode has to be scanned again.
                if (ScaleWeight == null || ScaleWeight <= 0)
                {
                    IsSuccess = false;
                    //重量不能为空
                    Message = Primary.Utils.Speech.Setting.CheckIn.WeightRequired;
                    Utils.Speech.SpeakAsync(Primary.Utils.Speech.Setting.CheckIn.WeightRequired);
                    ClearData();
                    return;
                }

                // A 28-character code is reduced to the 14 characters that start at index 8, i.e.
                // the 9th through the 22nd; a code of any other length is sent unchanged.
                if (NO.Length == 28)
                {
                    NO = NO.Substring(8, 14);
                }

                #region 分离订单
                // Dimensions are sent as they stand, null when not entered; only the weight is
                // scaled.
                var obj = new
                {
                    trackingNumber = NO,
                    weight = ScaleWeight * _point,
                    length = Length,
                    width = Width,
                    height = Height
                };
                var body = JsonConvert.SerializeObject(obj);
                Result<Dictionary<string, object>> result = DataRequest.Post<Dictionary<string, object>>("/out_order/out", body, 300000, true);
                if (result.Status == "success")
                {
                    var actualWeight = Converter.Convert<decimal?>(result.Data["actualWeight"]);
                    // Both values are in the scaled unit, so the limit of 10 applies after
                    // scaling. Sending 1250 against an actual 1245 gives a difference of 5 and
                    // passes; against 1230 it gives 20, which is reported as a weight error with
                    // the difference appended.
                    Decimal diff = Math.Abs(Converter.Convert<Decimal>(actualWeight - obj.weight));
                    if (diff >= 10)
                    {
                        IsSuccess = false;
                        Message = result.Data["carrierName"]?.ToString() + "\t" + Language.Get("Lang.WeightError") + diff.ToString() + "克";
                    }
                    else
                    {
                        IsSuccess = true;
                        Message = result.Data["carrierName"]?.ToString() + "\t" + ScaleWeight.ToString() + "KG";
                    }
                    Utils.Speech.SpeakAsync(Message);

                    // If the number already has a row, only that row's WEIGHT is overwritten, e.g.
                    // 1250 / 1000 = 1.25. The match uppercases the stored number but not NO. On
                    // this path ClearData is not called, so the inputs keep their values.
                    var flag = false;
                    if (DataList != null && DataList.Rows.Count > 0)
                    {
                        foreach (DataRow row in DataList.Rows)
                        {
                            if (row["TRACKING_NUMBER"].ToString().ToUpper() == NO.ToString())
                            {
                                row["WEIGHT"] = obj.weight / _point;
                                flag = true;
                                break;
                            }
                        }
                    }
                    // A new order gets a row built from the response, with both weight fields
                    // divided by _point. It is inserted at index 0 so the latest scan is listed
                    // first.
                    if (!flag)
                    {
                        DataRow dataRow = DataList.NewRow();
                        dataRow["ID"] = result.Data["id"];
                        dataRow["TRACKING_NUMBER"] = result.Data["trackingNumber"];
                        dataRow["REFERENCE_NO"] = result.Data["referenceNo"];
                        dataRow["NAME"] = result.Data["clientName"];
                        dataRow["SERVICE_USER_NAME"] = result.Data["serviceUserName"];
                        dataRow["LENGTH"] = result.Data["length"];
                        dataRow["WIDTH"] = result.Data["width"];
                        dataRow["HEIGHT"] = result.Data["height"];
                        dataRow["WEIGHT"] = Converter.Convert<decimal?>(result.Data["weight"]) / _point;
                        dataRow["INORDER_WEIGHT"] = Converter.Convert<decimal?>(result.Data["actualWeight"]) / _point;
                        dataRow["MEMO"] = result.Data["memo"];
                        dataRow["RECEIVER_COUNTRY"] = result.Data["receiverCountryCode"];
                        dataRow["LABEL_URL"] = result.Data["labelUrl"];
                        dataRow["CARRIER_NAME"] = result.Data["carrierName"];
                        dataRow["OUT_DATE"] = result.Data["outDate"];
                        dataRow["IsSelected"] = false;
                        DataList.Rows.InsertAt(dataRow, 0);
                        // ToTable copies the default view into a new DataTable in the view's
                        // order. Assigning that new instance raises the DataList change, so the
                        // grid rebinds.
                        DataList = DataList.DefaultView.ToTable();
                        ClearData();
                    }


                }
                else
                {
                    // A non-success status shows and speaks the server's message and then clears
                    // the inputs.
                    IsSuccess = false;
                    Message = result.Message;
                    Utils.Speech.SpeakAsync(Message);
                    ClearData();
                }

                #endregion
            }
            catch (Exception ex)
            {
                // Exceptions, including a key missing from result.Data (the Dictionary indexer
                // throws), only set Message; nothing is spoken or cleared here.
                IsSuccess = false;
                Message = ex.Message;
            }
        }

        /// <summary>
        /// 清除数据
        /// </summary>
        public void ClearData()
        {
            // Resets every scan input, including NO and both weight fields, and disables editing
            // through IsEnabled. DataList, Message, IsSuccess, PictureBase64 and
            // RecevieWaybillnumber are left as they are.
            NO = null;
            WaybillNum = null;
            ClientId = null;
            ClientName = null;
            Length = null;
            Width = null;
            Height = null;
            ScaleWeight = null;
            ScaleWeightText = "";
            Width = null;
            Memo = null;

            IsEnabled = false;
            Attributes = null;
        }

        /// <summary>
        /// 接收返回数据
        /// </summary>
        /// <param name="dic"></param>
        private void ReceiveData(ScanWeightData dic)
        {
            // Called by the scale for each reading. A null reading shows a message asking to check
            // the socket connection. Otherwise the barcode, weight and image are copied in, and
            // NOInput runs only when a barcode is present and no dimension equals 0.
            bool isOpen = Core.Proxy.LogSetting.IsOpen;
            if (dic != null)
            {
                // While the size prompt is the current message, every reading is dropped, so
                // Message must change before scanning resumes.
                if (this.Message == Primary.Utils.Speech.Setting.CheckIn.SizeRequired)
                {
                    return;
                }

                this.NO = dic.Barcode;
                RecevieWaybillnumber = dic.Barcode;
                this.ScaleWeight = dic.Weight;
                this.PictureBase64 = dic.Image;

                if (!string.IsNullOrEmpty(NO))
                {
                    // In C#, a null int? does not compare equal to 0, so dimensions that were
                    // never entered pass this check. Only an explicit 0 stops the scan with a
                    // spoken size prompt, and the values copied above stay set.
                    if (Width == 0 || Length == 0 || Height == 0)
                    {
                        Speech.SpeakAsync(Language.Get("Lang.Alert.Required", "Lang.Size"));
                        return;
                    }
                    NOInput();
                    return;
                }
            }
            else
            {
                MessageBox.Show(Language.Get("Lang.CheckSocket"));
                return;
            }
        }

        #region 设置   

        public void Setting()
        {
        }

        #endregion

        #region 保存        

        /// <summary>
        /// Hands DataList itself, not a copy, to a non-modal ExportWindow, together with a fixed
        /// list of caption and column pairs. The check stops the export only when the table is null
        /// or has no columns.
        /// </summary>
        public void Export()
        {
            if (DataList == null || DataList.Columns.Count == 0)
            {
                System.Windows.MessageBox.Show(Language.Get("Lang.Tips.DataRequired"));
                return;
            }

            //设置导出列
            List<ExcelGridTextColumn> exportExcelWeight = new List<ExcelGridTextColumn>();
            // Each entry pairs a caption from Language.Get with the DataList column it reads, so
            // the captions follow the current language.
            exportExcelWeight.Add(new ExcelGridTextColumn(Language.Get("Lang.ClientName"), "NAME"));
            exportExcelWeight.Add(new ExcelGridTextColumn(Language.Get("Lang.WaybillNumber"), "TRACKING_NUMBER"));
            exportExcelWeight.Add(new ExcelGridTextColumn(Language.Get("Lang.TransportNumber"), "REFERENCE_NO"));
            exportExcelWeight.Add(new ExcelGridTextColumn(Language.Get("Lang.VolumeWeight"), "VOLUMETRIC_WEIGHT"));
            exportExcelWeight.Add(new ExcelGridTextColumn(Language.Get("Lang.Weighing"), "WEIGHT"));
            exportExcelWeight.Add(new ExcelGridTextColumn(Language.Get("Lang.PriceWeight"), "INORDER_WEIGHT"));
            exportExcelWeight.Add(new ExcelGridTextColumn(Language.Get("Lang.Fee"), "TOTAL_AMOUNT"));//金额(元)                                 
            exportExcelWeight.Add(new ExcelGridTextColumn(Language.Get("Lang.Des"), "RECEIVER_COUNTRY"));//目的地
            exportExcelWeight.Add(new ExcelGridTextColumn(Language.Get("Lang.ExpressModel"), "CARRIER_NAME"));
            exportExcelWeight.Add(new ExcelGridTextColumn(Language.Get("Lang.ServiceType"), "SERVICE_TYPE_NAME"));
            exportExcelWeight.Add(new ExcelGridTextColumn(Language.Get("Lang.OperationMemo"), "MEMO"));
            Controls.ExportWindow exportView = new Controls.ExportWindow();
            (exportView.DataContext as ExportViewModel).DataSouce = DataList;
            (exportView.DataContext as ExportViewModel).Columns = exportExcelWeight;
            (exportView.DataContext as ExportViewModel).Name = Language.Get("Lang.CheckIn");
            exportView.Show();
        }

        /// <summary>
        /// 更新重量
        /// </summary>
        public void UpdateWeight()
        {
            // Sends the selected row's WEIGHT, as edited in the grid, back to the server scaled by
            // 1000, e.g. 2.5 becomes 2500. Row must already be set from the view's selection.
            int _point = 1000;
            try
            {
                if (Row == null)
                {
                    MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
                    return;
                }
                var trackingNumber = Row["TRACKING_NUMBER"];
                var newWeight = Converter.Convert<decimal?>(Row["WEIGHT"]) * _point;

                var value = new { trackingNumber, weight = newWeight };
                #region 分离订单                
                var body = JsonConvert.SerializeObject(value);
                Result<int?> result = DataRequest.Post<int?>("/out_order/update", body, 300000, true);
                if (result.Status == "success")
                {
                    Primary.Utils.Toast.Show(Language.Get("Lang.SaveSuccess"));
                }
                else
                {
                    MessageBox.Show(Language.Get("Lang.SaveFailed") + result.Message);
                }
                #endregion
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }


        /// <summary>
        /// 查询运单目的地
        /// </summary>
        /// <param name="no"></param>
        /// <returns></returns>
        public string selectDesByNo(string no)
        {
            // Looks up the destination with a direct SQL query. Single quotes in the trimmed
            // number are doubled so they stay inside the string literal, e.g. O'1 becomes O''1. If
            // several rows match, the last DES read wins; no rows or an empty number returns null.
            string des = null;
            if (string.IsNullOrEmpty(no))
            {
                return null;
            }
            DataTable resultTable = DataRequest.Query(string.Format("select t.des from  t_order_pre t where t.WAYBILL_NUM ='{0}'", no.Trim().Replace("'", "''")));

            foreach (DataRow row in resultTable.Rows)
            {
                des = row["DES"].ToString();
            }

            return des;
        }

        /// <summary>
        /// The waybill number comes from the selected row when there is one, and otherwise from
        /// WaybillNum. After the PrintWindow dialog is confirmed, the paper size, order source and
        /// label name it holds are posted to /label. The base64 PDF returned is saved under
        /// DownloadTemplate and opened with the system's default handler. Cancelling the dialog
        /// does nothing.
        /// </summary>
        private void Print()
        {
            try
            {
                var waybillNum = string.Empty;
                if (Row != null)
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
                var body = new Dictionary<string, object>();

                PrintWindow printwindow = new PrintWindow();
                (printwindow.DataContext as PrintViewModel).PaperSizeVisi = "Visible";
                (printwindow.DataContext as PrintViewModel).OrderVisi = "Visible";
                (printwindow.DataContext as PrintViewModel).PrintTempleteVisi = "Visible";
                (printwindow.DataContext as PrintViewModel).Type = "ORDER";
                if (printwindow.ShowDialog() == true)
                {
                    var size = (printwindow.DataContext as PrintViewModel).PaperSize;
                    var OrderSource = (printwindow.DataContext as PrintViewModel).OrderSource;
                    var LableName = (printwindow.DataContext as PrintViewModel).LableName;
                    body.Add("waybillNum", waybillNum);
                    body.Add("size", size);
                    body.Add("type", "PDF");
                    body.Add("source", OrderSource);
                    body.Add("labelName", LableName);
                    var data = JsonConvert.SerializeObject(body);
                    Result<string> result = DataRequest.Post<string>("/label", data, 300000, true);
                    if (result.Status == "success" && !string.IsNullOrEmpty(result.Data))
                    {
                        string folderPath = Environment.CurrentDirectory + "\\DownloadTemplate";
                        string savePath = folderPath + "\\面单-" + this.WaybillNum + DateTime.Now.ToString("yyyyMMddHHmmss") + ".pdf";

                        // Same decoding as the picking-list print: spaces go back to '+' before
                        // the base64 is decoded, since FromBase64String would otherwise skip them.
                        result.Data = result.Data.Replace(' ', '+');
                        //二进制转换成Byte[] 
                        var new_Byte = new System.IO.MemoryStream(System.Convert.FromBase64String(result.Data)).ToArray();
                        try
                        {
                            if (!System.IO.Directory.Exists(folderPath))
                            {
                                System.IO.Directory.CreateDirectory(folderPath);
                            }
                            // File.Create leaves an empty file; the FileStream opened with
                            // FileMode.Create then truncates it and writes all the bytes.
                            System.IO.File.Create(savePath).Close();
                            using (var fs = new FileStream(savePath, FileMode.Create, FileAccess.Write))
                            {
                                fs.Write(new_Byte, 0, new_Byte.Length);  //using中无需Flush();但万一呢
                                fs.Flush();
                                fs.Close();
                            }
                            //Process将创建的PDF文件打开
                            System.Diagnostics.Process.Start(savePath);
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(ex.Message);
                        }
                    }
                    else
                    {
                        MessageBox.Show(Language.Get("Lang.PrintFail") + result.Message);
                        return;
                    }
                }
            }
            catch (Exception ex1)
            {
                MessageBox.Show(ex1.Message);
            }
        }

        #endregion
    }
}
