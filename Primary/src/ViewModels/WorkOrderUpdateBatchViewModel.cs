/*
 * Dialog view model for changing many work orders at once, identified by numbers typed one per
 * line. Save splits Numbers into trimmed, non-blank entries. Depending on Field, it posts either a
 * new state or a new type for each number to the update endpoint, one request per number. Failures
 * and missing inputs build up as text in strStatus. Only when there are none does it show a
 * success toast and close the dialog with DialogResult true. IsVisibilityChange ties IsVisibility
 * to the chosen state, and Cancel closes the window without a result.
 */
using Core.Proxy;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Newtonsoft.Json;
using Primary.Data;
using Primary.Models;
using Primary.Utils;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows;

namespace Primary.ViewModels
{
    /// <summary>
    ///  工单批量更新
    /// </summary>


    public class WorkOrderUpdateBatchViewModel : NotificationObject
    {
        private string _numbers;
        private Visibility _isVisibility = Visibility.Collapsed;
        private int _numberType;
        /// <summary>
        /// Selects what Save changes: 1 posts WorkOrderState, 2 posts WorkOrderType, and any other
        /// value skips every number.
        /// </summary>
        private int _field;

        private int? _value1;
        private int? _value2;
        private string _dealWithResult;
        private int? _workOrderState;

        private int? _workOrderType;
        private List<IntEntry> _workOrderTypeData;
        public DelegateCommand IsVisibilityCommand { get; set; }
        public DelegateCommand<Window> SaveCommand { get; set; }
        public DelegateCommand<Window> CancelCommand { get; set; }
        private string _value4;
        public string Numbers { get => _numbers; set { _numbers = value; this.RaisePropertyChanged(() => this.Numbers); } }
        public Visibility IsVisibility { get => _isVisibility; set { _isVisibility = value; this.RaisePropertyChanged(() => this.IsVisibility); } }
        public int NumberType { get => _numberType; set { _numberType = value; this.RaisePropertyChanged(() => this.NumberType); } }
        public int Field { get => _field; set { _field = value; this.RaisePropertyChanged(() => this.Field); } }
        public int? Value1 { get => _value1; set { _value1 = value; this.RaisePropertyChanged(() => this.Value1); } }
        public int? Value2 { get => _value2; set { _value2 = value; this.RaisePropertyChanged(() => this.Value2); } }

        public string DealWithResult { get => _dealWithResult; set { _dealWithResult = value; this.RaisePropertyChanged(() => this.DealWithResult); } }
        public int? WorkOrderState { get => _workOrderState; set { _workOrderState = value; this.RaisePropertyChanged(() => this.WorkOrderState); } }
        public int? WorkOrderType { get => _workOrderType; set { _workOrderType = value; this.RaisePropertyChanged(() => this.WorkOrderType); } }
        public List<IntEntry> WorkOrderTypeData { get => _workOrderTypeData; set { _workOrderTypeData = value; this.RaisePropertyChanged(() => this.WorkOrderTypeData); } }

        public string Value4 { get => _value4; set { _value4 = value; this.RaisePropertyChanged(() => this.Value4); } }

        public WorkOrderUpdateBatchViewModel()
        {
            this.IsVisibilityCommand = new DelegateCommand(this.IsVisibilityChange);
            this.SaveCommand = new DelegateCommand<Window>(this.Save);
            this.CancelCommand = new DelegateCommand<Window>(this.Cancel);
            // The type choices are loaded once, when the view model is constructed.
            WorkOrderTypeData = new DynamicDataProvider().WorkOrderType;

        }
        /// <summary>
        /// IsVisibility becomes Visible only for state 30, the same state for which Save demands a
        /// DealWithResult before posting.
        /// </summary>
        public void IsVisibilityChange()
        {
            try
            {
                if (WorkOrderState == 30)
                    IsVisibility = Visibility.Visible;
                else
                    IsVisibility = Visibility.Collapsed;
            }
            catch (Exception)
            {
                throw;
            }
        }

        public void Save(Window win)
        {
            try
            {
                List<string> numberList = new List<string>();
                if (Numbers != null)
                {
                    // Splitting on "\n" leaves a trailing "\r" from Windows line endings, and the
                    // Trim below removes it. For example, "A1\r\n\r\n B2 " splits into "A1\r",
                    // "\r" and " B2 ", which become A1 and B2, with the blank entry dropped. When
                    // Numbers is null, Save returns without any message and the window stays open.
                    string[] wokeOrderNo = Regex.Split(Numbers, "\n", RegexOptions.IgnoreCase);
                    foreach (var number in wokeOrderNo)
                    {
                        if (number.ToString().Trim().Equals(""))
                        {
                            continue;
                        }
                        string no = number.ToString().Trim();
                        numberList.Add(no);
                    }
                }
                else
                    return;
                // Stays null while every number succeeds. Any missing input or failed request
                // appends text, and a non-null value at the end means failure.
                string strStatus = null;
                foreach (var number in numberList)
                {
                    // Inside this switch, continue moves the foreach on to the next number, and so
                    // does break after a failure.
                    switch (Field)
                    {
                        case 1:
                            var str1 = new { no = number, status = WorkOrderState };
                            // The required-field text is appended once per number, so three
                            // numbers with no state give the message three times.
                            if (str1.status == null)
                            {
                                strStatus = strStatus + Language.Get("Lang.Alert.Required", "Lang.WorkOrderState");
                                continue;
                            }
                            else if (str1.status == 30)
                            {
                                // State and DealWithResult are the same for every number, so this
                                // check fires on the first number. The whole batch stops before
                                // any request is sent.
                                if (string.IsNullOrEmpty(DealWithResult))
                                {
                                    MessageBox.Show("无法关闭工单，请选择处理结果");
                                    return;
                                }
                                // Closing a work order also sends the result and a closing time.
                                // That time is the current local time in the culture's general "G"
                                // pattern, with any slashes replaced by dashes, so its exact text
                                // depends on the current culture.
                                var str4 = new { no = number, status = WorkOrderState, dealWithResult = DealWithResult, ClosingTime = System.DateTime.Now.ToString("G").Replace("/", "-") };
                                string param3 = JsonConvert.SerializeObject(str4);
                                var result1 = DataRequest.Post<string>("/workorder/update", param3, timeout: 300000);
                                if (result1.Status == "success")
                                    continue;
                                else
                                    strStatus = strStatus + Language.Get("Lang.RunFailed") + " " + result1.Message + "\n";
                                continue;
                            }

                            // For any state other than 30, only the number and the new status are
                            // sent.
                            string param1 = JsonConvert.SerializeObject(str1);
                            var result = DataRequest.Post<string>("/workorder/update", param1, timeout: 300000);
                            if (result.Status == "success")
                                continue;
                            else
                                strStatus = strStatus + Language.Get("Lang.RunFailed") + " " + result.Message + "\n";
                            break;
                        case 2:
                            // Changes only the work order type. A null WorkOrderType is reported
                            // once per number and nothing is posted.
                            var str3 = new { no = number, typeId = WorkOrderType };

                            if (str3.typeId == null)
                            {
                                strStatus = strStatus + Language.Get("Lang.Alert.Required", "Lang.Types");
                                continue;
                            }
                            string param2 = JsonConvert.SerializeObject(str3);
                            var result2 = DataRequest.Post<string>("/workorder/update", param2, timeout: 300000);
                            if (result2.Status == "success")
                                continue;
                            else
                                strStatus = strStatus + Language.Get("Lang.RunFailed") + " " + result2.Message + "\n";
                            break;
                        // An unrecognised Field leaves strStatus null, so Save shows success and
                        // closes the dialog without sending anything.
                        default:
                            continue;
                    }
                }
                // All collected messages are shown together in one box, and on failure the window
                // stays open so the input can be corrected.
                if (strStatus == null)
                {
                    Toast.Show(Language.Get("Lang.RunSuccess"));
                    win.DialogResult = true;
                }
                else
                    MessageBox.Show(strStatus);
            }
            catch (Exception ex)
            {
                // An exception ends the batch at that point, but updates already posted for
                // earlier numbers stay in effect.
                MessageBox.Show(ex.Message);
                return;
            }
        }
        public void Cancel(Window win)
        {
            win.Close();
        }
    }
}
