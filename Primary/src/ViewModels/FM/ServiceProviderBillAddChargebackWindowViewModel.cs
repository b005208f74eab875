/*
 * Backs a dialog that records a deduction payment against a service provider, optionally tied to
 * one of that provider's bills. Reading ServiceProviderId reloads BillNumberList from
 * T_SERVICE_PROVIDER_BILL. Reading BillItem copies the chosen bill's amount and number into
 * DeductionAmount and BillNum, so both refresh whenever the view re-reads them. The tab commands
 * clear those fields when the user switches entry mode. Update asks for confirmation, checks
 * provider, bill number, date and amount in that order, then posts the deduction as JSON and
 * closes the dialog on success.
 */
using System;
using Primary.Utils;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using Core.Proxy;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Primary.Models;
using Newtonsoft.Json;

namespace Primary.ViewModels.FM
{
    class ServiceProviderBillAddChargebackWindowViewModel : NotificationObject
    {
        /// <summary>
        /// One entry in the bill picker, filled by QueryBillNumListBySPId from a bill's ID,
        /// BILL_NUM and AMOUNT columns.
        /// </summary>
        public class SpBill : Selectable
        {
            private int? _id;
            private decimal? _billAmount;
            private string _billNum;
            public int? Id
            {
                get { return _id; }
                set
                {
                    _id = value;
                    this.RaisePropertyChanged("Id");
                }
            }
            public decimal? BillAmount
            {
                get { return _billAmount; }
                set
                {
                    _billAmount = value;
                    this.RaisePropertyChanged("BillAmount");
                }
            }
            public string BillNum
            {
                get { return _billNum; }
                set
                {
                    _billNum = value;
                    this.RaisePropertyChanged("BillNum");
                }
            }
        }
        private int? _serviceProviderId;
        private DateTime? _paymentDate;
        private string _description;
        private List<SpBill> _billNumberList;
        private string _billNum;
        private SpBill _billItem;
        private decimal? _deductionAmount;
        private string _memo;
        public DelegateCommand<Window> UpdateCommand { get; private set; }
        public DelegateCommand ClientDateCommand { get; private set; }
        public DelegateCommand<Window> CloseCommand { get; private set; }
        public DelegateCommand TabItemClickCommand { get; private set; }
        public DelegateCommand TabItemClick2Command { get; private set; }
        public int? ServiceProviderId
        {
            get {
                // Every read with a non-null id reruns the bill query and replaces BillNumberList,
                // including the reads inside Update's provider check.
                if (_serviceProviderId != null) {
                    QueryBillNumListBySPId(_serviceProviderId);
                }
                return _serviceProviderId;
            }
            set
            {
                _serviceProviderId = value;
                this.RaisePropertyChanged("ServiceProviderId");
            }
        }
        public DateTime? PaymentDate
        {
            get { return _paymentDate; }
            set
            {
                _paymentDate = value;
                this.RaisePropertyChanged("PaymentDate");
            }
        }
        public string Description
        {
            get { return _description; }
            set
            {
                _description = value;
                this.RaisePropertyChanged("Description");
            }
        }
        public List<SpBill> BillNumberList
        {
            get { return _billNumberList; }
            set
            {
                _billNumberList = value;
                this.RaisePropertyChanged("BillNumberList");
            }
        }
        public string BillNum
        {
            get { return _billNum; }
            set
            {
                _billNum = value;
                this.RaisePropertyChanged("BillNum");
            }
        }
        public SpBill BillItem
        {
            get {
                // Each read of a selected bill copies its amount and number into DeductionAmount
                // and BillNum. The setter raises a change notice that makes the binding read back,
                // so choosing a bill fills both fields. Update's read of BillItem also resets
                // DeductionAmount to the bill's amount before the payload is built.
                if (_billItem != null) {
                    DeductionAmount = _billItem.BillAmount;
                    BillNum = _billItem.BillNum;
                }
                return _billItem;
            }
            set
            {
                _billItem = value;
                this.RaisePropertyChanged("BillItem");
            }
        }
        public decimal? DeductionAmount
        {
            get { return _deductionAmount; }
            set
            {
                _deductionAmount = value;
                this.RaisePropertyChanged("DeductionAmount");
            }
        }
        public string Memo
        {
            get { return _memo; }
            set
            {
                _memo = value;
                this.RaisePropertyChanged("Memo");
            }
        }
        public ServiceProviderBillAddChargebackWindowViewModel()
        {
            UpdateCommand = new DelegateCommand<Window>(Update);
            CloseCommand = new DelegateCommand<Window>(CloseWindown);
            ClientDateCommand = new DelegateCommand(ClientDate);
            TabItemClickCommand = new DelegateCommand(TabItemClick);
            TabItemClick2Command = new DelegateCommand(TabItemClick2);
        }
        public void CloseWindown(Window win)
        {
            win.Close();
        }
        /// <summary>
        /// Clears only the amount and leaves any selected bill in place.
        /// </summary>
        private void TabItemClick() {
            DeductionAmount = null;
        }
        /// <summary>
        /// Resets bill-based entry: amount, selected bill and bill number. BillItem is cleared
        /// first, so its getter no longer copies a number back over the empty BillNum.
        /// </summary>
        private void TabItemClick2()
        {
            DeductionAmount = null;
            BillItem = null;
            BillNum = "";
        }
        /// <summary>
        /// Sets the payment date to the current local time.
        /// </summary>
        public void ClientDate()
        {
            this.PaymentDate = DateTime.Now;
        }
        public void Update(Window win)
        {

            try
            {
                // Nothing is checked or sent unless the user confirms with OK. Cancel falls
                // through and leaves the dialog open.
                MessageBoxResult dr = MessageBox.Show(Language.Get("Lang.Alert.AreYouSure", "Lang.Enum.PaymentType.Deduction"),
                    Language.Get("Lang.Title.Alert"),
                    MessageBoxButton.OKCancel, MessageBoxImage.Question);
                if (dr == MessageBoxResult.OK)
                {
                    // A provider id of 0 counts as missing, just like null.
                    if (ServiceProviderId == null || ServiceProviderId == 0)
                    {
                        MessageBox.Show(Language.Get("Lang.ServiceProvider") + Language.Get("Lang.IsRequired"));
                        return;
                    }
                    // Rejects the deduction when the bill number already appears in the payment
                    // table. An empty bill number skips this check.
                    if (!QueryBillByBillNum(BillNum)) {
                        MessageBox.Show(Language.Get("Lang.BillPaid"));
                        return;
                    }
                    if (!PaymentDate.HasValue)
                    {
                        MessageBox.Show(Language.Get("Lang.PaymentDate") + Language.Get("Lang.IsRequired"));
                        return;
                    }
                    // A selected bill or a typed amount must be present. A bill alone is enough,
                    // because a missing amount defaults to zero below.
                    if (BillItem == null && !DeductionAmount.HasValue)
                    {
                        MessageBox.Show(Language.Get("Lang.AddFailed") + ":" + Language.Get("Lang.BillNumber") + Language.Get("Lang.Or") + Language.Get("Lang.DeductionAmount") + Language.Get("Lang.IsRequired"));
                        return;
                    }

                    decimal? deserviceProviderAmount;
                    // A missing amount is sent as 0. For example, a selected bill with
                    // DeductionAmount null posts deserviceProviderAmount 0.
                    if (DeductionAmount == null)
                    {
                        deserviceProviderAmount = decimal.Zero;
                    }
                    else {
                        deserviceProviderAmount = DeductionAmount;
                    }

                    // An empty or null bill number is sent as an empty string. Description is sent
                    // as memo and Memo as deductionDate.
                    var sel = new
                    {
                        serviceProviderId = ServiceProviderId,
                        billNum = string.IsNullOrEmpty(BillNum) ? "" : BillNum,
                        paymentDate = PaymentDate.Value,
                        deserviceProviderAmount = deserviceProviderAmount,
                        memo = Description,
                        deductionDate = Converter.Convert<String>(Memo)
                    };
                    string json = JsonConvert.SerializeObject(sel);
                    var result = DataRequest.Post<int?>("/serviceProviderBill/payment/add", json, 300000, true);
                    if (result.Status == "success")
                    {
                        Toast.Show(Language.Get("Lang.SaveSuccess"));
                        // Setting DialogResult closes the modal window and reports success to
                        // whatever opened it.
                        win.DialogResult = true;
                    }
                    else
                    {
                        MessageBox.Show(Language.Get("Lang.SaveFailed") + ": " + result.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception from the confirm, query or post path is shown as its message, and
                // the dialog stays open.
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Returns true when billNum is empty or when no row in T_SERVICE_PROVIDER_PAYMENT has that
        /// BILL_NUM, and false when one does. A null result table also counts as not found.
        /// </summary>
        private bool QueryBillByBillNum(string billNum) {
            if (string.IsNullOrEmpty(billNum)) {
                return true;
            }
            else {
                // Single quotes are doubled so the number fits inside the SQL string literal; for
                // example, O'1 becomes O''1.
                string sql = string.Format("SELECT ID FROM T_SERVICE_PROVIDER_PAYMENT WHERE BILL_NUM = '{0}'", billNum.Replace("'", "''"));
                DataTable dt = DataRequest.Query(sql);
                if (dt == null || dt.Rows.Count == 0) {
                    return true;
                }
                return false;
            }
        }
        /// <summary>
        /// Loads every bill of the given provider into BillNumberList as SpBill entries. A null id
        /// leaves the current list untouched. The list is built in full and assigned once, so the
        /// view gets a single change notice.
        /// </summary>
        public void QueryBillNumListBySPId(int? serviceProviderId)
        {
            if (serviceProviderId == null)
            {
                return ;
            }
            string sql = string.Format(@"SELECT CB.BILL_NUM AS BILL_NUM,CB.ID,CB.AMOUNT AS BILL_AMOUNT FROM T_SERVICE_PROVIDER_BILL CB WHERE CB.SERVICE_PROVIDER_ID = {0}",serviceProviderId);
            DataTable dt = DataRequest.Query(sql);
            List<SpBill> list = new List<SpBill>();
            for (int i = 0; i < dt.Rows.Count; i++) {
                SpBill bill = new SpBill();
                bill.Id = Converter.Convert<int?>(dt.Rows[i]["ID"]);
                bill.BillNum = Converter.Convert<string>(dt.Rows[i]["BILL_NUM"]);
                bill.BillAmount = Converter.Convert<decimal?>(dt.Rows[i]["BILL_AMOUNT"]);
                list.Add(bill);
            }
            BillNumberList = list;
        }
    }
}
