/*
 * Backs a WPF dialog that loads one pre-recorded order, lets the user edit the order and its cargo
 * lines, and posts the result back to the server. Query is the entry point. It finds the order by
 * Id or waybill number, merges the order row with a client summary row into Dic, loads the change
 * log and the cargo table, and copies chosen values into bindable properties. The other commands
 * work from Dic and those properties: ExpressChange recomputes the fee, SelectDes filters
 * destinations, PrintOrder fetches a label PDF, and update serializes everything as JSON. Several
 * of them index Dic or Data directly, so Query must have filled both first.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Core.Proxy;
using Core.Utils;
using Primary.Data;
using Primary.Models;
using Primary.Utils;
using Primary.Views;
using Primary.Views.WIN;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Newtonsoft.Json;
using Primary.Views.CS;
using System.IO;

namespace Primary.ViewModels
{
    /// <summary>
    /// Derives from Prism's NotificationObject, so each setter raises PropertyChanged by a string
    /// name. That name must match the property name exactly, or bound controls will not refresh.
    /// </summary>
    public class PreRecordEditViewModel : NotificationObject
    {
        /// <summary>
        /// Set from the loaded order in Query. SelectedChange replaces it when the service type
        /// held in Dic maps to a provider.
        /// </summary>
        private int? _serviceProviderId;
        public int? ServiceProviderId
        {
            get { return _serviceProviderId; }
            set
            {
                _serviceProviderId = value;
                this.RaisePropertyChanged("ServiceProviderId");
            }
        }

        private bool _isDisplayM;
        /// <summary>
        /// Fixed once in the constructor from the W_OrderPre permission; nothing shown here changes
        /// it later.
        /// </summary>
        public bool IsDisplayM
        {
            get { return _isDisplayM; }
            set
            {
                _isDisplayM = value;
                this.RaisePropertyChanged("IsDisplayM");
            }
        }
        private string _orderPreAuth;
        /// <summary>
        /// Holds the text "Visible" or "Collapsed", mirroring IsDisplayM. It can be bound where a
        /// Visibility is expected, because those strings are names of that enum.
        /// </summary>
        public string OrderPreAuth
        {
            get { return _orderPreAuth; }
            set
            {
                _orderPreAuth = value;
                this.RaisePropertyChanged("OrderPreAuth");
            }
        }


        private DataTable _dataLog;
        /// <summary>
        /// Change-log rows for this order from t_log, newest modify_date first, replaced on each
        /// Query.
        /// </summary>
        public DataTable DataLog
        {
            get { return _dataLog; }
            set
            {
                _dataLog = value;
                this.RaisePropertyChanged("DataLog");
            }
        }
        
        private decimal? _billAmount;
        /// <summary>
        /// The client's summed item amounts on bills whose payment_status is not 1, from the client
        /// summary query. It is null when the client has no bill rows, because the left join then
        /// finds no group.
        /// </summary>
        public decimal? BillAmount
        {
            get { return _billAmount; }
            set
            {
                _billAmount = value;
                this.RaisePropertyChanged("BillAmount");
            }
        }

        private decimal? _totalAmount;
        /// <summary>
        /// The client summary query also returns a summed total_amount, but the order row's own
        /// total_amount wins in MergeDictionary, so this holds the order's amount.
        /// </summary>
        public decimal? TotalAmount
        {
            get { return _totalAmount; }
            set
            {
                _totalAmount = value;
                this.RaisePropertyChanged("TotalAmount");
            }
        }

        private decimal? _accountBalance;
        /// <summary>
        /// Filled from the /client/getBalance response. When several entries come back, the last
        /// one in the list is kept.
        /// </summary>
        public decimal? AccountBalance
        {
            get { return _accountBalance; }
            set
            {
                _accountBalance = value;
                this.RaisePropertyChanged("AccountBalance");
            }
        }

        private string _paymentAccount;
        /// <summary>
        /// Account text from the same balance response as AccountBalance, overwritten per entry in
        /// the same way.
        /// </summary>
        public string PaymentAccount
        {
            get { return _paymentAccount; }
            set
            {
                _paymentAccount = value;
                this.RaisePropertyChanged("PaymentAccount");
            }
        }

        /// <summary>
        /// Each command is created once in the constructor and tied to one handler below.
        /// UpdateCommand and CloseCommand take the hosting Window as their parameter so the handler
        /// can close it.
        /// </summary>
        public DelegateCommand QueryCommand { get; set; }
        public DelegateCommand SelectDesCommand { get; private set; }
        public DelegateCommand<Window> UpdateCommand { get; private set; }
        public DelegateCommand<Window> CloseCommand { get; private set; }
        public DelegateCommand AddLineCommand { get; private set; }
        public DelegateCommand DeleteLineCommand { get; private set; }
        public DelegateCommand PrintOrderCommand { get; private set; }
        public DelegateCommand SelectNetworkCommand { get; private set; }
        public DelegateCommand ExpressChangeCommand { get; private set; }
        public DelegateCommand VolumeCommand { get; private set; }
        public DelegateCommand FeeDetailCommand { get; private set; }
        public DelegateCommand SelectedChangeCommand { get; private set; }



        private List<Destination> _saveDes;
        /// <summary>
        /// The full destination list, never filtered itself. SelectDes builds DesList from it and
        /// restores DesList to it when the search text is empty.
        /// </summary>
        public List<Destination> SaveDes
        {
            get { return _saveDes; }
            set
            {
                _saveDes = value;
                this.RaisePropertyChanged("SaveDes");
            }
        }

        private List<Destination> _desList;
        /// <summary>
        /// The list the destination dropdown shows. SelectDes reassigns it with a filtered copy and
        /// never edits SaveDes in place.
        /// </summary>
        public List<Destination> DesList
        {
            get { return _desList; }
            set
            {
                _desList = value;
                this.RaisePropertyChanged("DesList");
            }
        }

        private bool _isDropDownOpen = false;
        /// <summary>
        /// Set true by SelectDes after filtering so the dropdown opens on the new list; nothing
        /// shown here sets it back to false.
        /// </summary>
        public bool IsDropDownOpen
        {
            get { return _isDropDownOpen; }
            set
            {
                _isDropDownOpen = value;
                this.RaisePropertyChanged("IsDropDownOpen");
            }
        }

        private string _trackingNetwork;
        /// <summary>
        /// Comma-separated text. SelectNetwork appends each pick after a comma, and Query falls
        /// back to the express model's network when the order has none.
        /// </summary>
        public string TrackingNetwork
        {
            get { return _trackingNetwork; }
            set
            {
                _trackingNetwork = value;
                this.RaisePropertyChanged("TrackingNetwork");
            }
        }

        private string _waybillNumber;
        /// <summary>
        /// Lookup key for Query when Id is empty, required by PrintOrder, and overwritten by Query
        /// with the loaded order's value.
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

        private int? _pieceNum;
        public int? PieceNum
        {
            get { return _pieceNum; }
            set
            {
                _pieceNum = value;
                this.RaisePropertyChanged("PieceNum");
            }
        }

        private bool _isShowV = false;
        public bool IsShowV
        {
            get { return _isShowV; }
            set
            {
                _isShowV = value;
                this.RaisePropertyChanged("IsShowV");
            }
        }

        private bool _isShowF = false;
        public bool IsShowF
        {
            get { return _isShowF; }
            set
            {
                _isShowF = value;
                this.RaisePropertyChanged("IsShowF");
            }
        }
        private int? _id;
        /// <summary>
        /// Takes precedence over WaybillNumber in Query. When it is empty, Query fills it from the
        /// loaded row so the cargo and log queries can filter by it.
        /// </summary>
        public int? Id
        {
            get { return _id; }
            set
            {
                _id = value;
                this.RaisePropertyChanged("Id");

            }
        }
        private int? _clientId;
        /// <summary>
        /// Must be set before Query runs: the client summary filter is built from this value on
        /// entry, and only afterwards is it replaced with the CLIENTID of that summary row. With no
        /// value the filter compares c.id with null, which matches no row in SQL.
        /// </summary>
        public int? ClientId
        {
            get { return _clientId; }
            set
            {
                _clientId = value;
                this.RaisePropertyChanged("ClientId");

            }
        }

        
        private string _clientName;
        /// <summary>
        /// Client name from the summary row, with null turned into an empty string by Query.
        /// </summary>
        public string ClientName
        {
            get { return _clientName; }
            set
            {
                _clientName = value;
                this.RaisePropertyChanged("ClientName");

            }
        }
        private Dictionary<string, object> _dic;
        /// <summary>
        /// Merged view of the order row and the client summary row, read here with upper-case
        /// column names. Methods index it directly, so a missing key throws KeyNotFoundException;
        /// in Query, update, SelectDes and ExpressChange that exception is caught.
        /// </summary>
        public Dictionary<string, object> Dic
        {
            get { return _dic; }
            set
            {
                _dic = value;
                this.RaisePropertyChanged("Dic");

            }
        }

        private DataTable _dataPiece;
        public DataTable DataPiece
        {
            get { return _dataPiece; }
            set { _dataPiece = value; this.RaisePropertyChanged("DataPiece"); }
        }

        private DataTable _data;
        /// <summary>
        /// Cargo lines of the order. AddLine and DeleteLine edit it, and update turns every row
        /// into an OrderCargoAddParam.
        /// </summary>
        public DataTable Data
        {
            get { return _data; }
            set { _data = value; this.RaisePropertyChanged("Data"); }
        }
        private DataRowView _row;
        public DataRowView Row
        {
            get { return _row; }
            // Also raises change for the name Editable, so anything bound to that name re-reads
            // when the current row changes.
            set { _row = value; this.RaisePropertyChanged("Row"); this.RaisePropertyChanged("Editable"); }
        }

        private decimal? _volume;
        /// <summary>
        /// The order's volume from Query, sent back unchanged by update unless a binding edits it.
        /// </summary>
        public decimal? Volume
        {
            get { return _volume; }
            set
            {
                _volume = value;
                this.RaisePropertyChanged("Volume");
            }
        }

        private decimal? _totalFee;
        /// <summary>
        /// Starts as the order's total_amount in Query, is recomputed by ExpressChange, and is sent
        /// by update as totalAmount.
        /// </summary>
        public decimal? TotalFee
        {
            get { return _totalFee; }
            set
            {
                _totalFee = value;
                this.RaisePropertyChanged("TotalFee");
            }
        }

        private string _address;
        public string Address
        {
            get { return _address; }
            set
            {
                _address = value;
                this.RaisePropertyChanged("Address");
            }
        }

        private decimal? _creditLimit;
        /// <summary>
        /// The client's credit limit from the summary row; Query assigns it twice from the same
        /// key, so both assignments give the same value.
        /// </summary>
        public decimal? CreditLimit
        {
            get { return _creditLimit; }
            set
            {
                _creditLimit = value;
                this.RaisePropertyChanged("CreditLimit");
            }
        }

        private decimal? _balance;
        public decimal? Balance
        {
            get { return _balance; }
            set
            {
                _balance = value;
                this.RaisePropertyChanged("Balance");
            }
        }

        private decimal? _unsettledBalance;
        public decimal? UnsettledBalance
        {
            get { return _unsettledBalance; }
            set
            {
                _unsettledBalance = value;
                this.RaisePropertyChanged("UnsettledBalance");
            }
        }

        private decimal _scaleWeight;
        /// <summary>
        /// Not nullable, so Query converts WEIGHT with Converter.Convert&lt;decimal&gt;. update
        /// sends it as the order weight.
        /// </summary>
        public decimal ScaleWeight
        {
            get { return _scaleWeight; }
            set
            {
                _scaleWeight = value;
                this.RaisePropertyChanged("ScaleWeight");
            }
        }

        private int? _length;
        /// <summary>
        /// Whole-number dimension from the order row. update widens Length, Width and Height to
        /// decimal? before sending.
        /// </summary>
        public int? Length
        {
            get { return _length; }
            set
            {
                _length = value;
                this.RaisePropertyChanged("Length");
            }
        }

        private int? _width;
        public int? Width
        {
            get { return _width; }
            set
            {
                _width = value;
                this.RaisePropertyChanged("Width");
            }
        }

        private int? _height;
        public int? Height
        {
            get { return _height; }
            set
            {
                _height = value;
                this.RaisePropertyChanged("Height");
            }
        }

        private decimal _weighing;
        public decimal Weighing
        {
            get { return _weighing; }
            set
            {
                _weighing = value;
                this.RaisePropertyChanged("Weighing");
            }
        }

        private int? _lengthP;
        public int? LengthP
        {
            get { return _lengthP; }
            set
            {
                _lengthP = value;
                this.RaisePropertyChanged("LengthP");
            }
        }

        private int? _widthP;
        public int? WidthP
        {
            get { return _widthP; }
            set
            {
                _widthP = value;
                this.RaisePropertyChanged("WidthP");
            }
        }

        private int? _heightP;
        public int? HeightP
        {
            get { return _heightP; }
            set
            {
                _heightP = value;
                this.RaisePropertyChanged("HeightP");
            }
        }

        private DateTime? _creatDate;
        public DateTime? CreatDate
        {
            get { return _creatDate; }
            set
            {
                _creatDate = value;
                this.RaisePropertyChanged("CreatDate");
            }
        }

        private DateTime? _modifyDate;
        public DateTime? ModifyDate
        {
            get { return _modifyDate; }
            set
            {
                _modifyDate = value;
                this.RaisePropertyChanged("ModifyDate");
            }
        }

        private string _expressModeCode;
        /// <summary>
        /// Key into t_express_model. ExpressChange reads that model's discount, and update sends
        /// the code as expressModelCode.
        /// </summary>
        public string ExpressModeCode
        {
            get { return _expressModeCode; }
            set
            {
                _expressModeCode = value;
                this.RaisePropertyChanged("ExpressModeCode");
            }
        }

        private decimal? _discount;
        /// <summary>
        /// Only ExpressChange assigns it, after rounding to three places. Until ExpressChange has
        /// run on this instance it is null, and update sends it as it stands.
        /// </summary>
        public decimal? Discount
        {
            get { return _discount; }
            set
            {
                _discount = value;
                this.RaisePropertyChanged("Discount");
            }
        }

        /// <summary>
        /// Reads the permission once, so a change in the user's rights applies only to view models
        /// created afterwards.
        /// </summary>
        public PreRecordEditViewModel()
        {
            if (UserPermition.HasPermition("W_OrderPre"))
            {
                this.IsDisplayM = true;
            }
            else {
                this.IsDisplayM = false;
            }
            
            // OrderPreAuth is derived from IsDisplayM, so IsDisplayM must be assigned first.
            if (IsDisplayM)
            {
                OrderPreAuth = "Visible";
            }
            else {
                OrderPreAuth = "Collapsed";
            }
            // SaveDes and DesList start from two DynamicDataProvider instances. SelectDes only
            // reassigns DesList, which leaves SaveDes whole.
            SaveDes = (new DynamicDataProvider()).Destination;
            DesList = (new DynamicDataProvider()).Destination;
            QueryCommand = new DelegateCommand(Query);
            SelectDesCommand = new DelegateCommand(SelectDes);
            UpdateCommand = new DelegateCommand<Window>(update);
            CloseCommand = new DelegateCommand<Window>(Close);
            AddLineCommand = new DelegateCommand(AddLine);
            DeleteLineCommand = new DelegateCommand(DeleteLine);
            SelectNetworkCommand = new DelegateCommand(SelectNetwork);
            VolumeCommand = new DelegateCommand(VolumeInput);
            FeeDetailCommand = new DelegateCommand(FeeDetail);
            ExpressChangeCommand = new DelegateCommand(ExpressChange);
            PrintOrderCommand = new DelegateCommand(PrintOrder);
            SelectedChangeCommand = new DelegateCommand(SelectedChange);
        }

        /// <summary>
        /// Opens the network picker modally. Only a true dialog result changes anything, and the
        /// pick is appended rather than replacing the old value. Example: TrackingNetwork "A" plus
        /// a pick of "B" gives "A,B"; an empty TrackingNetwork plus "B" gives "B".
        /// </summary>
        public void SelectNetwork()
        {
            TrackNetworkSelectWindow win = new TrackNetworkSelectWindow();

            var result = win.ShowDialog();
            if (result == true)
            {
                if (!string.IsNullOrEmpty(TrackingNetwork))
                {
                    // The pick is read from the dialog's DataContext through an as cast, so that
                    // DataContext must be a TrackNetworkSelectWindowViewModel.
                    TrackingNetwork = TrackingNetwork + ',' + (win.DataContext as LineSetting.ViewModels.TrackNetworkSelectWindowViewModel).Result;
                }
                else
                {
                    TrackingNetwork = (win.DataContext as LineSetting.ViewModels.TrackNetworkSelectWindowViewModel).Result;

                }

            }
        }

        public void VolumeInput()
        {
            VolumeWindow win = new VolumeWindow();

            win.DataContext = this;
        }

        public void FeeDetail()
        {
            // The fee window gets this same view model as its DataContext, so values edited there
            // land directly on these properties while the dialog is open.
            OrderPreFeeWindow win = new OrderPreFeeWindow();

            win.DataContext = this;

            var result = win.ShowDialog();

            if (result == true)
            { }

        }

        /// <summary>
        /// Runs when the service mode code changes. It reloads that mode's discount and recomputes
        /// TotalFee. An unknown code gives a discount of 1. Any failure, such as Dic not yet loaded,
        /// is swallowed, and TotalFee stays unchanged.
        /// </summary>
        public void ExpressChange()
        {
            try
            {
                Dictionary<string, Object> dic = new Dictionary<string, object>();
                string sql = String.Format(@"
                                                select t.volumetric_method,
                                                       t.volumetric_ratio,
                                                       t.volumetric_type,
                                                       p.customs_fee,
                                                       p.fuel_fee,
                                                       p.discount
                                                  from t_express_model t
                                                  left join t_price p
                                                    on t.price_list_id = p.id where t.code=?");

                // The express code goes through the ? placeholder, not string formatting, and one
                // row comes back as a dictionary of column values.
                dic = DataRequest.QueryDictionary(sql, new object[] { ExpressModeCode }, true);

                // Example: a stored discount of 0.8567 becomes Discount 0.857 after rounding.
                decimal discount = Converter.Convert<decimal?>(dic["DISCOUNT"]) ?? 1m;

                Discount = Math.Round(discount, 3);

                decimal? fee = 0m;

                // Other and insurance fees come from Dic, not from this fresh query, so they
                // reflect the order as Query loaded it. Null values count as 0.
                decimal? other = Converter.Convert<decimal?>((Dic["OTHER_FEE"]) == null ? 0 : Dic["OTHER_FEE"]);

                decimal? insurance = Converter.Convert<decimal?>((Dic["INSURANCE_FEE"]) == null ? 0 : Dic["INSURANCE_FEE"]);

                fee = other + insurance;

                decimal? discounttemp = Discount;

                // Example: other fee 20 and insurance fee 5 with Discount 0.9 give TotalFee 25 ×
                // 0.9 = 22.5. If either fee converts to null, the product is null.
                TotalFee = fee * discounttemp;

            }
            catch (Exception)
            {
              
            }
        }

        /// <summary>
        /// Requires a WaybillNumber. It asks the print dialog for paper size, source and label
        /// name, requests the label from the server, then saves and opens the returned PDF. Every
        /// failure ends in a message box instead of an exception reaching the command.
        /// </summary>
        private void PrintOrder()
        {
            try
            {
                if (string.IsNullOrEmpty(WaybillNumber))
                {
                    MessageBox.Show(Language.Get("Lang.Alert.Required",@"Lang.WaybillNumber"));
                    return;
                }
                
                var dic = new Dictionary<string, object>();
                // Turns on the dialog's paper size, order and template panels and marks the job as
                // an ORDER print for a pre-recorded order before showing it.
                var printWindow = new Primary.Views.WIN.PrintWindow();
                (printWindow.DataContext as PrintViewModel).PaperSizeVisi = "Visible";
                (printWindow.DataContext as PrintViewModel).OrderVisi = "Visible";
                (printWindow.DataContext as PrintViewModel).PrintTempleteVisi = "Visible";
                (printWindow.DataContext as PrintViewModel).Type = "ORDER";
                (printWindow.DataContext as PrintViewModel).OrderPre = true;
                var result = printWindow.ShowDialog();
                // Nothing is requested unless the dialog closes with a true result.
                if (result == true)
                {
                    string size = (printWindow.DataContext as PrintViewModel).PaperSize;
                    string source = (printWindow.DataContext as PrintViewModel).OrderSource;
                    string lablename = (printWindow.DataContext as PrintViewModel).LableName;
                    // The request body is a JSON object holding the waybill, the chosen size,
                    // source and label name, with type fixed to PDF.
                    dic.Add("waybillNum", WaybillNumber);
                    dic.Add("size", size);
                    dic.Add("type", "PDF");
                    dic.Add("source", source);
                    dic.Add("labelName", lablename);
                    string json = JsonConvert.SerializeObject(dic);
                    var post = DataRequest.Post<string>("/label", json);
                    // Success needs both the success status and non-empty Data. Otherwise the
                    // server message is appended to the localized failure text.
                    if (post.Status == "success" && !string.IsNullOrEmpty(post.Data))
                    {
                        string path = Environment.CurrentDirectory;
                        string newPath = path + "\\DownloadTemplate";
                        // Each print makes a new file in a DownloadTemplate folder under the
                        // process's current working directory. Waybill W1 gives a fixed prefix,
                        // then W1, then a 14-digit local timestamp and ".pdf", so repeated prints
                        // within one second share a name.
                        string orderPath = newPath + "\\面单-" + WaybillNumber + DateTime.Now.ToString("yyyyMMddHHmmss") + ".pdf";
                        // Restores '+' characters that arrived as spaces. Convert.FromBase64String
                        // skips whitespace, so without this the '+' digits would be lost and the
                        // decoded bytes would be wrong.
                        post.Data = post.Data.Replace(' ', '+');
                        MemoryStream ms = new MemoryStream(Convert.FromBase64String(post.Data));
                        Byte[] buffer = ms.ToArray();
                        try
                        {
                            // Creates the folder on first use; CreateDirectory also makes any
                            // missing parent folders.
                            bool bl = System.IO.Directory.Exists(newPath);
                            if (!bl)
                            {
                                System.IO.Directory.CreateDirectory(newPath);
                            }
                            // File.Create makes or truncates the file and is closed at once. The
                            // FileStream below, opened with FileMode.Create, truncates it again
                            // and writes the decoded bytes.
                            FileStream fs = File.Create(orderPath);
                            fs.Close();
                            using (FileStream fss = new FileStream(orderPath, FileMode.Create, FileAccess.Write))
                            {
                                fss.Write(buffer, 0, buffer.Length);
                                fss.Flush();
                                fss.Close();
                            }

                            // Asks the system to open the saved file with the program registered
                            // for its type.
                            System.Diagnostics.Process.Start(orderPath);

                        }
                        catch (Exception ex)
                        {
                            // This inner catch handles file and open errors with their own
                            // message, so the outer catch only sees dialog, request and decoding
                            // errors.
                            MessageBox.Show(ex.Message);
                        }


                    }
                    else
                    {
                        MessageBox.Show(Language.Get("Lang.PrintFail") + post.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }


        /// <summary>
        /// Looks up the provider of the service type stored in Dic under E_SERVICE_TYPE_ID and
        /// copies it to ServiceProviderId. When the type id or the provider id is null,
        /// ServiceProviderId keeps its value. Errors here are not caught in this method.
        /// </summary>
        public void SelectedChange()
        {
            if (Converter.Convert<int?>(Dic["E_SERVICE_TYPE_ID"]).HasValue)
            {
                Dictionary<string, Object> dict = new Dictionary<string, Object>();
                // The id is formatted straight into the SQL. It is an int? that passed HasValue,
                // so only a number reaches the text.
                string strSql = string.Format(@"select t.service_provider_id from t_service_type t where t.id={0}", Converter.Convert<int?>(Dic["E_SERVICE_TYPE_ID"]));
                dict = DataRequest.QueryDictionary(strSql, true);
                var prived = Converter.Convert<int?>(dict["SERVICE_PROVIDER_ID"]);
                if (Converter.Convert<int?>(dict["SERVICE_PROVIDER_ID"]).HasValue)
                {
                    ServiceProviderId = Converter.Convert<int?>(dict["SERVICE_PROVIDER_ID"]);
                }
            }
            

        }

        public void Query()
        {
            try
            {
                Dictionary<string, Object> dic = new Dictionary<string, Object>();
                Dictionary<string, Object> dicc = new Dictionary<string, Object>();
                Dictionary<string, Object> dicct = new Dictionary<string, Object>();
                string whe = "";
                List<object> whereParam = new List<object>();
                // Id wins over WaybillNumber. With neither, no extra filter is added and the order
                // query runs with only "where 1=1".
                if (Id.HasValue)
                {
                    // Id is an int?, so it is formatted into the SQL, while the waybill number
                    // goes through a ? parameter collected in whereParam.
                    whe += String.Format(" and o.id={0}", Id);
                }
                else if (!String.IsNullOrEmpty(WaybillNumber))
                {
                    whe += " and o.waybill_num=?";
                    whereParam.Add(WaybillNumber);
                }
                else {
                }

                // The order query left-joins the client, skipping clients whose feature equals
                // "test" in any letter case, plus the service type's provider, the express model
                // with its price list, the abnormal descriptions for the waybill joined into one
                // comma-separated string, the intercept reason and the check memo. Discount comes
                // back as text: 0.85 becomes "85%", and null or 0 becomes null.
                string strSql = string.Format(@"
                                           
                                            select o.id,
                                                   o.pieces,
                                                   o.weight,
                                                   o.volume,
                                                   o.length,
                                                   o.height,
                                                   o.width,
                                                   o.total_amount,
                                                   o.other_fee,
                                                   o.insurance_fee,
                                                   c.settlement_mode,
                                                   o.express_model_code,
                                                   o.cargo_type,
                                                   s.service_provider_id,
                                                   o.service_type_id,
                                                   o.des,
                                                   o.waybill_num,
                                                   o.transfer_num,
                                                   o.refer_num,
                                                   o.customs_num,
                                                   o.status,
                                                   o.receiver_name,
                                                   o.receiver_phone,
                                                   o.receiver_id_number,
                                                   o.receiver_sms,
                                                   o.receiver_tax_number,
                                                   o.receiver_email,
                                                   o.receiver_unit,
                                                   o.receiver_addr,
                                                   o.receiver_country,
                                                   o.receiver_province,
                                                   o.receiver_city,
                                                   o.receiver_postcode,
                                                   o.client_id,
                                                   o.sender_name,       
                                                   o.sender_addr,    
                                                   o.sender_city,     
                                                   o.sender_province,   
                                                   o.sender_country,   
                                                   o.sender_postcode,   
                                                   o.sender_phone,
                                                   o.sender_sms,         
                                                   o.sender_email,
                                                   o.sender_unit, 
                                                   o.memo,
                                                   o.tracking_network,
                                                   o.create_date,
                                                   o.modify_date,
                                                   o.source,
                                                   c.service_user_name,
                                                   e.e_service_type_id,
                                                   e.e_tracking_network,
                                                   e.customs_fee,
                                                   e.fuel_fee,
                                                   oa.DESCRIPTION,
                                                   i.reason,
                                                   ch.memo check_memo ,
                                                   (case
                                                      when e.discount is null or e.discount = 0 then
                                                    null
                                                       else
                                                    (e.discount * 100) || '%'
                                                       end) as discount
                                              from t_order_pre o left join (select * from t_client c where upper( c.feature)!=upper( 'test') or c.feature is null) c
                                             on o.client_id = c.id   
                                             left join(select t.id service_type_id, s.id service_provider_id
                                                  from t_service_type t
                                                  left join t_service_provider s
                                                    on s.id = t.service_provider_id
                                                ) s on o.service_type_id=s.service_type_id
                                             left join (select m.code,
                                                                m.volumetric_method,
                                                                m.volumetric_ratio,
                                                                m.volumetric_type,
                                                                m.service_type_id e_service_type_id,
                                                                m.tracking_network e_tracking_network,
                                                                p.customs_fee,
                                                                p.fuel_fee,
                                                                p.discount
                                                           from t_express_model m
                                                           left join t_price p
                                                             on m.price_list_id = p.id) e
                                                on e.code = o.express_model_code
                                              left join (SELECT oc.waybill_num,
                                    listagg(oc.description, ',') within group(order by oc.waybill_num) description
                               FROM t_order_abnormal oc
                              group by oc.waybill_num) oa
                                                on o.waybill_num = oa.waybill_num
                                              left join t_order_intercept i
                                                on o.waybill_num = i.waybill_num
                                              left join t_order_check ch
                                                on o.waybill_num = ch.waybill_num
                                                where 1=1 {0}",  whe);

                //判断客户条件
                string where_m = "";
                // This filter uses ClientId as it stands before this call, not the client of the
                // order being loaded.
                if (!ClientId.HasValue)
                {
                    where_m += string.Format(@"and c.id=null");
                }
                else
                {
                    where_m += String.Format("and c.id={0}", ClientId);
                }
                //日结算账款、月结算账款、运费总额计算
                string strSqlc = string.Format(@"
                                            
                                            select *
                                              from (select c. id as clientid,
                                                           c.address,
                                                           c. name as clientname,
                                                           c.status,
                                                           c. type,
                                                           c.pay_account,
                                                           c.settlement_mode,
                                                           c.create_date,
                                                           c.credit_limit,
                                                           c.manager_name,
                                                           c.settler_name,
                                                           bi.bill_amount,
                                                           ob.total_amount
                                                      from (select c.*,p.create_date as pCreate_date,p.pay_account  from t_client c inner join t_client_payment p
                                                      on c.id = p.client_id where upper( c.feature)!=upper( 'test') or c.feature is null) c
                                                      left join (
                                                                 select nvl(sum(i.amount),0) bill_amount,t.client_id from t_client_bill t left join t_client_bill_item i on t.id=i.bill_id
                                                                 where t.payment_status <> 1
                                                                 group by t.client_id) bi
                                                        on bi.client_id = c. id
                                                      left join (select sum(o.total_amount) total_amount, o.client_id
                                                                  from t_order o
                                                                 where not exists
                                                                 (select 1
                                                                          from t_client_bill b, t_client_bill_item i
                                                                         where b.id = i.bill_id
                                                                           and i.waybill_num = o.waybill_num
                                                                           and b.payment_status = 1)
                                                                 group by o.client_id) ob
                                                        on ob.client_id = c. id
                                                     where 1 = 1  {0}
                                                     order by c.create_date desc)
                                             where rownum <= 5000",where_m);

                // Runs the order query. The parameter array is passed only when the waybill filter
                // added one; otherwise null is passed.
                dic =DataRequest.QueryDictionary(strSql, whereParam.Count > 0 ? whereParam.ToArray() : null, true);
                // Back-fills Id from the found row when the lookup was by waybill, so the cargo
                // and log queries below filter by the same order.
                if (!Id.HasValue && dic != null && dic.ContainsKey("ID"))
                {
                    Id = Converter.Convert<int?>(dic["ID"]);
                }

                string where_d = "";
                if (!Id.HasValue)
                {
                    where_d += "where t.order_id=null";
                }
                else
                {
                    // With an Id, the cargo lines are the T_ORDER_PRE_CARGO rows whose
                    // order_pre_id equals it.
                    where_d+= string.Format(@"where t.order_pre_id={0}", Id);
                }
                string pieceSql = string.Format(@"
                                                    select t.id,
                                                           t.order_pre_id,
                                                           t.name,
                                                           t.alias,
                                                           t.hs_code,
                                                           t.sku,
                                                           t.declare_value,
                                                           t.weight,
                                                           t.quantity,
                                                           t.url,
                                                           t.create_user,
                                                           t.create_date,
                                                           t.modify_user,
                                                           t.modify_date,
                                                           t.status,
                                                           t.memo,
                                                           t.unit,
                                                           t.attribute
                                                      from T_ORDER_PRE_CARGO t {0}",where_d);

                List<Object> param = new List<object>();
            
                // The change log is filtered by Id only. When the order was located by waybill
                // number, Id was taken from the loaded order row above.
                var strSql2 = string.Format(@"select param,create_user,create_date,source from t_log where ref_id=? and source='orderPre' order by modify_date desc");
                param.Add(Id);
                // Loaded with DataColumnUtils.IsSelectedDefaultFalse, the same option used for the
                // cargo table below, whose IsSelected column DeleteLine reads.
                DataLog =DataRequest.Query(strSql2,param.ToArray(), DataColumnUtils.IsSelectedDefaultFalse);
                // The client summary covers only clients with a payment record. bill_amount sums
                // the item amounts on bills whose payment_status is not 1, and total_amount sums
                // t_order amounts for waybills not on any bill with payment_status 1. The result
                // is capped at 5000 rows, newest client first.
                dicc = DataRequest.QueryDictionary(strSqlc, null, true);
                // The order row goes first, so on shared names such as TOTAL_AMOUNT,
                // SETTLEMENT_MODE, STATUS and CREATE_DATE the order's values are kept. The summary
                // only adds new keys such as CLIENTID, BILL_AMOUNT, CREDIT_LIMIT and PAY_ACCOUNT.
                Dic = MergeDictionary(dic, dicc);
                WaybillNumber = Converter.Convert<string>(Dic["WAYBILL_NUM"]);
                CreatDate = Converter.Convert<DateTime?>(Dic["CREATE_DATE"]);
                ModifyDate = Converter.Convert<DateTime?>(Dic["MODIFY_DATE"]);

                // CLIENTID comes from the client summary, not from the order's CLIENT_ID column,
                // so ClientId ends up as the client the summary was filtered by.
                ClientId = Converter.Convert<int?>(Dic["CLIENTID"]);
                if (ClientId.HasValue)
                {
                    // The balance request sends clientId and the client's pay_account. A status
                    // other than success, or null Data, leaves AccountBalance and PaymentAccount
                    // unchanged.
                    Dictionary<string, string> payBalance = new Dictionary<string, string>();
                    payBalance.Add("clientId", ClientId.ToString());
                    payBalance.Add("payAccount", Converter.Convert<string>(Dic["PAY_ACCOUNT"]));
                    var post = DataRequest.Post<List<Dictionary<string, object>>>("/client/getBalance", payBalance);
                   if (post.Status == "success")
                    {
                        if (post.Data != null) {
                            foreach (var data in post.Data)
                            {
                                AccountBalance = Converter.Convert<decimal?>(data["balance"].ToString());
                                PaymentAccount = data["account"].ToString();
                            }
                        }
                    }
                }
                ServiceProviderId = Converter.Convert<int?>(Dic["SERVICE_PROVIDER_ID"]);

                // Null columns become empty strings here instead of passing through Converter.
                ClientName = Dic["CLIENTNAME"]  == null ? "" : Dic["CLIENTNAME"].ToString();
                Address = Dic["ADDRESS"] == null ? "" : Dic["ADDRESS"].ToString();
                BillAmount = Converter.Convert<decimal?>(Dic["BILL_AMOUNT"]);
                TotalAmount = Converter.Convert<decimal?>(Dic["TOTAL_AMOUNT"]);
                CreditLimit = Converter.Convert<decimal?>(Dic["CREDIT_LIMIT"]);
               
                Volume = Converter.Convert<decimal?>(Dic["VOLUME"]);
                TotalFee = Converter.Convert<decimal?>(Dic["TOTAL_AMOUNT"]);
                Address = Converter.Convert<string>(Dic["ADDRESS"]);
                CreditLimit = Converter.Convert<decimal?>(Dic["CREDIT_LIMIT"]);
                ExpressModeCode = Converter.Convert<string>(Dic["EXPRESS_MODEL_CODE"]);
              
                Length = Converter.Convert<int?>(Dic["LENGTH"]);
                Width = Converter.Convert<int?>(Dic["WIDTH"]);
                Height = Converter.Convert<int?>(Dic["HEIGHT"]);
                // WEIGHT is converted to a plain decimal because ScaleWeight is not nullable.
                ScaleWeight = Converter.Convert<decimal>(Dic["WEIGHT"]);
                TrackingNetwork = Converter.Convert<string>(Dic["TRACKING_NETWORK"]);
                // An order without its own tracking network shows the network of its express model
                // instead.
                if (string.IsNullOrEmpty(TrackingNetwork))
                {
                    TrackingNetwork = Converter.Convert<string>(Dic["E_TRACKING_NETWORK"]);
                }
                // Data must be set for AddLine and DeleteLine to work. When an earlier step
                // throws, this line is skipped, and the catch below shows the error.
                this.Data =DataRequest.Query(pieceSql, DataColumnUtils.IsSelectedDefaultFalse);
            }
            catch (Exception ex)
            { 
                MessageBox.Show(ex.Message);
            }
        }


        /// <summary>
        /// Filters the destinations by the text in Dic["DES"]. Empty text restores SaveDes, and
        /// because the loop then does not run, IsDropDownOpen keeps its value. A null DES makes
        /// ToString throw, and the catch shows the message.
        /// </summary>
        private void SelectDes()
        {
            try
            {
                if (String.IsNullOrEmpty(Dic["DES"].ToString())) {
                    DesList = SaveDes;
                }
                char[] chars = Dic["DES"].ToString().ToCharArray();//装换成char数组

                //判断数组中是否有中文

                for (int i = 0; i < chars.Length; i++)
                {
                    // Each pass reassigns DesList, so the last character decides the filter. A
                    // character from U+4E00 to U+9FBB filters by Name containing the raw text; any
                    // other character filters by Code containing the trimmed, upper-cased text.
                    // Example: "ab " ends in a space, so it searches codes for "AB".
                    if (chars[i] >= 0x4e00 && chars[i] <= 0x9fbb)//有中文
                    {
                        DesList = SaveDes.Where(p => p.Name.Contains(Dic["DES"].ToString())).ToList();
                    }
                    else
                    {
                        DesList = SaveDes.Where(P => !string.IsNullOrEmpty(P.Code) && P.Code.Contains(Dic["DES"].ToString().ToUpper().Trim())).ToList();
                    }
                    IsDropDownOpen = true;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        public void update(Window win)
        {
            try
            {
                // Builds the full update payload from the bindable properties and from Dic for
                // every other field. Dic must hold every key read below; a missing key throws, and
                // the catch shows it before anything is sent.
                OrderPreUpdateParam order = new OrderPreUpdateParam();
                order.id = Converter.Convert<int?>(Id);
                order.expressModelCode = ExpressModeCode;
                order.cargoType = Converter.Convert<int?>(Dic["CARGO_TYPE"]);
                order.weight = Converter.Convert<decimal?>(ScaleWeight);
                order.length = Converter.Convert<decimal?>(Length);
                order.width = Converter.Convert<decimal?>(Width);
                order.height = Converter.Convert<decimal?>(Height);
                order.volume = Converter.Convert<decimal?>(Volume);
                order.totalAmount = Converter.Convert<decimal?>(TotalFee);
                order.otherFee = Converter.Convert<decimal?>(Dic["OTHER_FEE"]);
                order.insuranceFee = Converter.Convert<decimal?>(Dic["INSURANCE_FEE"]);
                order.discount = Converter.Convert<decimal?>(Discount);
                order.des = Converter.Convert<string>(Dic["DES"]);
                order.receiverName = Converter.Convert<string>(Dic["RECEIVER_NAME"]);
                order.receiverUnit = Converter.Convert<string>(Dic["RECEIVER_UNIT"]);
                // The receiver address is the only field whose absence blocks the save. A null
                // value stops with a required-field message, and the window stays open.
                if (Dic["RECEIVER_ADDR"] == null)
                {
                    MessageBox.Show(Language.Get("Lang.Alert.Required", "收件人地址"));
                    return;
                }
                
                else order.receiverAddr = Converter.Convert<string>(Dic["RECEIVER_ADDR"]);
                order.receiverCity = Converter.Convert<string>(Dic["RECEIVER_CITY"]);
                order.receiverPostcode = Converter.Convert<string>(Dic["RECEIVER_POSTCODE"]);
                order.receiverProvince = Converter.Convert<string>(Dic["RECEIVER_PROVINCE"]);
                order.receiverCountry = Converter.Convert<string>(Dic["RECEIVER_COUNTRY"]);
                order.receiverPhone = Converter.Convert<string>(Dic["RECEIVER_PHONE"]);
                order.receiverSms = Converter.Convert<string>(Dic["RECEIVER_SMS"]);
                order.receiverEmail = Converter.Convert<string>(Dic["RECEIVER_EMAIL"]);
                order.receiverIdNumber = Converter.Convert<string>(Dic["RECEIVER_ID_NUMBER"]);
                order.receiverTaxNumber = Converter.Convert<string>(Dic["RECEIVER_TAX_NUMBER"]);
                order.senderName = Converter.Convert<string>(Dic["SENDER_NAME"]);
                order.senderUnit = Converter.Convert<string>(Dic["SENDER_UNIT"]);
                order.senderAddr = Converter.Convert<string>(Dic["SENDER_ADDR"]);
                order.senderCity = Converter.Convert<string>(Dic["SENDER_CITY"]);
                order.senderPostcode = Converter.Convert<string>(Dic["SENDER_POSTCODE"]);
                order.senderProvince = Converter.Convert<string>(Dic["SENDER_PROVINCE"]);
                order.senderCountry = Converter.Convert<string>(Dic["SENDER_COUNTRY"]);
                order.senderPhone = Converter.Convert<string>(Dic["SENDER_PHONE"]);
                order.senderSms = Converter.Convert<string>(Dic["SENDER_SMS"]);
                order.senderEmail = Converter.Convert<string>(Dic["SENDER_EMAIL"]);
                order.waybillNum = Converter.Convert<string>(WaybillNumber);
                order.referNum = Converter.Convert<string>(Dic["REFER_NUM"]);
                order.transferNum = Converter.Convert<string>(Dic["TRANSFER_NUM"]);
                order.pieces = Converter.Convert<int?>(Dic["PIECES"]);
                // A null SOURCE is replaced with a fixed default source string.
                if (Dic["SOURCE"] == null)
                {
                    order.source = "SOLNEVOApp";
                }
                else {
                    order.source =Dic["SOURCE"].ToString();
                }
               
                // Every row of Data becomes a cargo item, including blank rows added by AddLine.
                // When Data is null, an empty cargo list is sent.
                order.cargoList = new List<OrderCargoAddParam>();
                if (Data != null)
                {
                    foreach (DataRow row in Data.Rows)
                    {
                        OrderCargoAddParam cargo = new OrderCargoAddParam();
                        // Each cargo item takes the order's Id converted to int. The row's own ID
                        // and ORDER_PRE_ID columns are not sent.
                        cargo.orderId = Converter.Convert<int>(Id);
                        cargo.name = Converter.Convert<string>(row["NAME"]);
                        cargo.alias = Converter.Convert<string>(row["ALIAS"]);
                        cargo.hsCode = Converter.Convert<string>(row["HS_CODE"]);
                        cargo.sku = Converter.Convert<string>(row["SKU"]);
                        cargo.declareValue = Converter.Convert<decimal?>(row["DECLARE_VALUE"]);
                        cargo.weight = Converter.Convert<decimal?>(row["WEIGHT"]);
                        cargo.quantity = Converter.Convert<int?>(row["QUANTITY"]);
                        cargo.url = Converter.Convert<string>(row["URL"]);
                        cargo.memo = Converter.Convert<string>(row["MEMO"]);
                        cargo.unit = Converter.Convert<string>(row["UNIT"]);
                        cargo.attribute = Converter.Convert<string>(row["ATTRIBUTE"]);
                        order.cargoList.Add(cargo);
                    }
                }


                order.status = Converter.Convert<int?>(Dic["STATUS"]);
                order.memo = Converter.Convert<string>(Dic["MEMO"]);
                order.trackingNetwork = TrackingNetwork;
                order.serviceTypeId = Converter.Convert<int?>(Dic["E_SERVICE_TYPE_ID"]);


                string json = JsonConvert.SerializeObject(order);
                // On success a toast is shown, and setting DialogResult to true closes the window.
                // That works only for a window opened with ShowDialog; otherwise the exception is
                // shown by the catch.
                var post = DataRequest.Post<string>("/orderpre/update", json);
                if (post.Status == "success")
                {
                    Toast.Show(Language.Get("Lang.SaveSuccess"));
                    win.DialogResult = true;
                }
                else
                {
                    MessageBox.Show(Language.Get("Lang.SaveFailed") + post.Message);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Appends an empty row with the cargo schema, then replaces Data with a copy from its
        /// default view. The setter then raises change and bindings pick up the new table. Data
        /// must already have been loaded by Query.
        /// </summary>
        public void AddLine()
        {

            DataRow row = Data.NewRow();
            Data.Rows.Add(row);
            Data = Data.DefaultView.ToTable();
        }


        /// <summary>
        /// Removes the cargo rows the user has ticked. Unlike AddLine, Data is not replaced; the
        /// removals are reported through the table's own change events.
        /// </summary>
        public void DeleteLine()
        {
            List<DataRow> remove = new List<DataRow>();
            foreach (DataRow row in Data.Rows)
            {
                // A row is removed only when its IsSelected value equals the string "True".
                if (row["IsSelected"].Equals("True"))
                {
                    remove.Add(row);
                }
            }

            // Removal runs in a second pass because removing from Data.Rows while enumerating it
            // throws InvalidOperationException.
            foreach (DataRow row in remove)
            {
                Data.Rows.Remove(row);
            }
        }
        /// <summary>
        /// Closes the window passed as the command parameter without saving; nothing in Dic or Data
        /// is sent.
        /// </summary>
        public void Close(Window win)
        {
            win.Close();
        }

        /// <summary>
        /// Merges second into first in place and returns first. Keys already in first keep their
        /// values, and only new keys are copied. Example: first {ID:5, STATUS:2} and second
        /// {STATUS:0, CLIENTID:3} give {ID:5, STATUS:2, CLIENTID:3}. A null first starts from an
        /// empty dictionary; a null second returns first unchanged.
        /// </summary>
        public Dictionary<string, Object> MergeDictionary(Dictionary<string, Object> first, Dictionary<string, Object> second)
        {
            if (first == null)
                first = new Dictionary<string, Object>();
            if (second == null)
                return first;

            foreach (var item in second)
            {
                if (!first.ContainsKey(item.Key))
                    first.Add(item.Key, item.Value);
            }

            return first;
        }
    }
}
