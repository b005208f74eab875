/*
 * View model for a dialog that reads a scanned "waybill-box" string, splits it into WaybillNumber
 * and BoxNum, and on save checks the rejoined form against a box-number pattern before handing
 * both values to the window. ScanBox does the split and sets IsSizeFocus. Save rejoins the two
 * values with "-", validates them with checkIsBoxNum, copies them onto AutoAddWindow and sets
 * DialogResult to true.
 */
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using System.Windows;
using System.Collections.Generic;
using Core.Proxy;
using Newtonsoft.Json;
using System.Windows.Controls;

namespace Primary.ViewModels.Operate
{
    class AutoAddWindowViewModel : NotificationObject
    {
        public DelegateCommand<Window> CancelCommand { get; private set; }

        public DelegateCommand<AutoAddWindow> SaveCommand { get; private set; }

        public DelegateCommand ScanBoxCommand { get; private set; }
        private string _type;

        public string Type
        {
            get { return _type; }
            set
            {
                _type = value;
                this.RaisePropertyChanged("Type");
            }
        }

        private Dictionary<string, object> _orderType;

        public Dictionary<string, object> OrderType
        {
            get { return _orderType; }
            set
            {
                _orderType = value;
                this.RaisePropertyChanged("OrderType");
            }
        }

        /// <summary>
        /// Set to true after ScanBox splits a scan, so the view can move focus to the next input.
        /// </summary>
        private bool _isSizeFocus;

        public bool IsSizeFocus
        {
            get { return _isSizeFocus; }
            set
            {
                _isSizeFocus = value; 
                this.RaisePropertyChanged("IsSizeFocus");
            }
        }

        private string _waybillNumber;

        public string WaybillNumber
        {
            get { return _waybillNumber; }
            set 
            {
                _waybillNumber = value; 
                this.RaisePropertyChanged("WaybillNumber");
            }
        }

        private string _boxNum;

        public string BoxNum
        {
            get { return _boxNum; }
            set 
            { 
                _boxNum = value;
                this.RaisePropertyChanged("BoxNum");
            }
        }
        public AutoAddWindowViewModel()
        {
            CancelCommand = new DelegateCommand<Window>(Cancel);
            SaveCommand = new DelegateCommand<AutoAddWindow>(Save);
            ScanBoxCommand = new DelegateCommand(ScanBox);
        }

        public void Cancel(Window win)
        {
            win.Close();
        }

        public void Save(AutoAddWindow win)
        {
            // The parts are rejoined with "-" so the box pattern is checked against the same shape
            // as a full scan.
            bool isTrue = checkIsBoxNum(WaybillNumber + "-" + BoxNum);
            if (!isTrue)
            {
                MessageBox.Show("");
                return;
            }
            // The values are copied onto the window before DialogResult is set, so the caller can
            // read them once the dialog returns.
            win.WaybillNumber = WaybillNumber;
            win.BoxNum = BoxNum;
            win.DialogResult = true;

        }

        private bool checkIsBoxNum(string boxNum)
        {
            try
            {
                // Requires two letters, at least two letters or digits, two letters, a hyphen and
                // one to four digits. The pattern is anchored only at the start, so text after the
                // digits is allowed. "AB1234CD-12" passes and "AB12CD-" fails.
                System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex("^[A-Za-z]{2}[A-Za-z0-9]{2,}[A-Za-z]{2}-[0-9]{1,4}");
                int count = regex.Matches(boxNum).Count;
                if (count > 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message);
                return false;
            }
        }
        public void ScanBox()
        {
            if (WaybillNumber != null)
            {
                // Acts only when the text starts with letters or digits, a hyphen and one to four
                // digits. Other input, and text that has already been split, is left as typed.
                System.Text.RegularExpressions.Regex ex = new System.Text.RegularExpressions.Regex("^[A-Za-z0-9]{1,}-[0-9]{1,4}");
                if (ex.Matches(WaybillNumber).Count > 0)
                {
                    // Splits on every hyphen and keeps only the first two parts. "ABC123-5" gives
                    // waybill "ABC123" and box "5", and "A-1-2" gives "A" and "1".
                    string[] sArray = System.Text.RegularExpressions.Regex.Split(this.WaybillNumber, "-");
                    WaybillNumber = sArray[0].ToString();
                    BoxNum = sArray[1];
                    this.IsSizeFocus = true;
                }

            }
        }
    }
}
