/*
 * Backs a dialog that changes a client bill's date or memo and records a processing entry for date
 * changes. Isbool picks the mode. When true, Save sends BillDate as the new bill date. When false,
 * the date comes from DateUtils.AddWeekdays over BillDate and PayDays, or, with neither given,
 * only the memo is sent. BillId identifies the bill in every request: it is sent as billNum for
 * updates and as id for the processing entry. Num switches between the receipt-date and
 * account-period inputs by swapping two visibilities and the caption in NumberType.
 */
namespace Primary.ViewModels.FM
{
    using System;
    using System.Data;
    using System.Windows;

    using Core.Proxy;
    using Core.Utils;

    using Microsoft.Practices.Prism.Commands;
    using Microsoft.Practices.Prism.ViewModel;

    using Newtonsoft.Json;

    using Primary.Utils;







    internal class ChangePeriodWindowViewModel : NotificationObject
    {
        #region  



        public DelegateCommand<Window> SaveCommand { get; private set; }
        public DelegateCommand<Window> CancelCommand { get; private set; }

        public DelegateCommand NumCommand { get; private set; }

        #endregion
        #region  
        private bool _isbool;
        /// <summary>
        /// Setting Isbool also sets VisilP to a visibility name string: true gives "Collapsed" and
        /// false gives "Visible".
        /// </summary>
        public bool Isbool { get { return _isbool; } set {


                _isbool = value; ;
                if (_isbool == true)
                {
                    VisilP = "Collapsed";
                }
                else
                {
                    VisilP = "Visible";
                }
                this.RaisePropertyChanged("Isbool"); } }

        private Visibility _isVisible2;
        public Visibility IsVisible2 { get { return _isVisible2; } set { _isVisible2 = value; this.RaisePropertyChanged("IsVisible2"); } }

        private Visibility _isVisible1;
        public Visibility IsVisible1 { get { return _isVisible1; } set { _isVisible1 = value; this.RaisePropertyChanged("IsVisible1"); } }
        private string _visilP;
        public string VisilP { get { return _visilP; } set { _visilP = value; this.RaisePropertyChanged("VisilP"); } }
        private string _billId;
        public string BillId { get { return _billId; } set { _billId = value; this.RaisePropertyChanged("BillId"); } }

        private DataTable _dataLog;
        public DataTable DataLog { get { return this._dataLog; } set { this._dataLog = value; this.RaisePropertyChanged("DataLog"); } }
        /// <summary>
        /// Starts on the receipt-date caption. Num compares against the localized text, so the
        /// value should be one of the two captions Num sets.
        /// </summary>
        private string _numberType = Language.Get("Lang.ReceiptDate");
        public string NumberType { get { return this._numberType; } set { this._numberType = value; this.RaisePropertyChanged("NumberType"); } }

        private Visibility _visilLog;

        public Visibility VisilLog { get { return _visilLog; } set { _visilLog = value; this.RaisePropertyChanged("VisilLog"); } }





        private string _billNum;
        public string BillNum { get { return _billNum; } set { _billNum = value; this.RaisePropertyChanged("BillNum"); } }

        private DateTime? _billDate;
        public DateTime? BillDate { get { return this._billDate; } set { this._billDate = value; this.RaisePropertyChanged("BillDate"); } }

        private int _payDays;
        public int PayDays { get { return this._payDays; } set { this._payDays = value; this.RaisePropertyChanged("PayDays"); } }

        private string _memo;
        public string Memo { get { return this._memo; } set { this._memo = value; this.RaisePropertyChanged("Memo"); } }
        #endregion

        public ChangePeriodWindowViewModel()
        {
            
            this.SaveCommand = new DelegateCommand<Window>(this.Save);
            this.CancelCommand = new DelegateCommand<Window>(this.Cancel);
            this.NumCommand = new DelegateCommand(this.Num);
        }
        /// <summary>
        /// From the receipt-date caption, a call hides IsVisible1, shows IsVisible2 and switches
        /// the caption to account period; the next call reverses all three. Any other caption takes
        /// the second branch and returns to receipt date.
        /// </summary>
        public void Num()
        {
            if (NumberType == Language.Get("Lang.ReceiptDate"))
            {
                IsVisible1 = Visibility.Collapsed;
                IsVisible2 = Visibility.Visible;
                NumberType = Language.Get("Lang.AccountPeriod");
            }
            else
            {
                IsVisible1 = Visibility.Visible;
                IsVisible2 = Visibility.Collapsed;
                NumberType = Language.Get("Lang.ReceiptDate");
            }

        }
        #region  
        public void Save(Window win)
        {
            try
            {
                if (Isbool == false)
                {
                    // Taken when a date or a non-zero day count is given. PayDays 0 with no
                    // BillDate falls through to the memo-only update below.
                    if (BillDate != null || PayDays != 0)
                    {
                        // The returned date serves both as the new bill date and as the processing
                        // date.
                        DateTime? back = DateUtils.AddWeekdays(Converter.Convert<DateTime>(BillDate), PayDays);
                       
                        var PostData= new {
                                billNum =BillId ,
                                billDate = back,
                                memo = Memo
                            };

                        // Processing entry with BILL_STATUS 1, carrying the same date and the memo
                        // as its explanation.
                        var PostData1 = new
                        {
                            id = BillId,
                            BILL_STATUS = 1,
                            PROCESSING_DATE = back,
                            EXPLANATION = Memo
                        };
                        // A null date stops here, before any request is sent.
                        if (PostData.billDate == null)
                        {
                            MessageBox.Show(Language.Get("Lang.Alert.Select", "Lang.Status.PaymentMethod.2"));
                            return;
                        }

                        string jsonDataLoad = Newtonsoft.Json.JsonConvert.SerializeObject(PostData);
                        // The two requests run one after the other, and the processing entry is
                        // posted even when the update did not succeed. Both statuses must be
                        // "success" for the dialog to close; otherwise both server messages are
                        // joined into the failure text.
                        Result<dynamic> Proxy1 = DataRequest.Post<dynamic>("/fm/clientBill/update", jsonDataLoad , 300000, true);

                        string jsonDataLoad1 = Newtonsoft.Json.JsonConvert.SerializeObject(PostData1);
                        Result<dynamic> Proxy2 = DataRequest.Post<dynamic>("/fm/clientBill/addBillProcessing", jsonDataLoad1 , 300000, true);
                        if (Proxy1.Status == "success"&&Proxy2.Status=="success")
                        {
                            Toast.Show(Language.Get("Lang.UpdateSuccess"));
                            win.DialogResult = true;
                        }
                        else
                        {
                            MessageBox.Show(Language.Get("Lang.UpdateFailed") + ":" + Proxy1.Message + Proxy2.Message);
                        }
                    }
                    else
                    {
                            // Memo-only update: no date is sent and no processing entry is posted.
                            var PostData = new
                            {
                                billNum = BillId,
                                memo = Memo
                            };




                        string jsonDataLoad= Newtonsoft.Json.JsonConvert.SerializeObject(PostData);
                        Result<dynamic> Proxy1 = DataRequest.Post<dynamic>("/fm/clientBill/update", jsonDataLoad, 300000, true);

                        if (Proxy1.Status == "success")
                        {
                            Toast.Show(Language.Get("Lang.UpdateSuccess"));
                            win.DialogResult = true;
                        }
                        else
                        {
                            MessageBox.Show(Language.Get("Lang.UpdateFailed"));
                        }
                    }
                }
                else
                {
                    // Direct mode sends BillDate unchanged to updateBillDate, without the memo.
                    var PostData = new
                    {
                        billNum = BillId,
                        billDate = BillDate
                    };

                    // This processing entry carries no explanation field.
                    var PostData1 = new
                    {
                        id=BillId,
                        BILL_STATUS = 1,
                        PROCESSING_DATE = BillDate
                    };

                    // A missing BillDate stops with a select prompt before any request.
                    if (PostData.billDate == null)
                    {
                        MessageBox.Show(Language.Get("Lang.Alert.Select", "Lang.Status.PaymentMethod.2"));
                        return;
                    }


                    string jsonDataLoad = Newtonsoft.Json.JsonConvert.SerializeObject(PostData);
                    Result<dynamic> Proxy1 = DataRequest.Post<dynamic>("/fm/clientBill/updateBillDate", jsonDataLoad, 300000, true);

                    string jsonDataLoad1 = Newtonsoft.Json.JsonConvert.SerializeObject(PostData1);
                    // Same rule as the other date branch: the processing entry is posted
                    // regardless, and both results must report success.
                    Result<dynamic> Proxy2 = DataRequest.Post<dynamic>("/fm/clientBill/addBillProcessing", jsonDataLoad1, 300000, true);
                    if (Proxy1.Status == "success" && Proxy2.Status == "success")
                    {
                        Toast.Show(Language.Get("Lang.UpdateSuccess"));
                        win.DialogResult = true;
                    }
                    else
                    {
                        MessageBox.Show(Language.Get("Lang.UpdateFailed") + ":" + Proxy1.Message + Proxy2.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure thrown in any branch ends up here, and the dialog stays open.
                MessageBox.Show(Language.Get("Lang.UpdateFailed") + ":" + ex.Message);
            }
        }
        public void Cancel(Window win)
        {
            // A false DialogResult closes a window shown with ShowDialog and hands false back to
            // its caller.
            win.DialogResult = false;
        }
        #endregion
    }
}
