/*
 * Collects a batch order update (a list of numbers, their type, a chosen field and a value for
 * it), posts it as JSON to the server and closes the dialog on success. The Field selector decides
 * which of four value properties is sent: Value1 and Value2 hold nullable integers, while Value3
 * and Value4 hold strings. Value3 can also be filled from a network selection dialog. Every
 * property raises a change notification, so a bound view stays in step.
 */
using System;
using System.Windows;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Newtonsoft.Json;
using CoreProxy = Core.Proxy;
using Primary.Utils;
using Primary.Views.WIN;
using System.Windows.Controls;

namespace Primary.ViewModels
{
    public class OrderUpdateBatchViewModel : NotificationObject
    {
        private string _numbers;

        public DelegateCommand<Window> SaveCommand { get; set; }
        public DelegateCommand<Window> CancelCommand { get; set; }
        public DelegateCommand SelectNetworkCommand { get; private set; }

        public string Numbers
        {
            get
            {
                return _numbers;
            }
            set
            {
                _numbers = value;
                RaisePropertyChanged("Numbers");
            }
        }

        private int _numberType;
        public int NumberType
        {
            get
            {
                return _numberType;
            }
            set
            {
                _numberType = value;
                RaisePropertyChanged("NumberType");
            }
        }

        private int _field;
        /// <summary>
        /// Field picks the property sent as the value; any number outside 1 to 4 leaves the value
        /// null, so Save stops with the value-required alert.
        /// </summary>
        public int Field
        {
            get
            {
                return _field;
            }
            set
            {
                _field = value;
                RaisePropertyChanged("Field");
            }
        }

        private int? _value1;
        public int? Value1
        {
            get
            {
                return _value1;
            }
            set
            {
                _value1 = value;
                RaisePropertyChanged("Value1");
            }
        }

        private int? _value2;
        public int? Value2
        {
            get
            {
                return _value2;
            }
            set
            {
                _value2 = value;
                RaisePropertyChanged("Value2");
            }
        }

        private string _value3;
        public string Value3
        {
            get
            {
                return _value3;
            }
            set
            {
                _value3 = value;
                RaisePropertyChanged("Value3");
            }
        }

        private string _value4;
        public string Value4
        {
            get
            {
                return _value4;
            }
            set
            {
                _value4 = value;
                RaisePropertyChanged("Value4");
            }
        }

        public OrderUpdateBatchViewModel()
        {
            // Save and Cancel expect the hosting window as the command parameter, so they can
            // close it.
            this.SaveCommand = new DelegateCommand<Window>(this.Save);
            this.CancelCommand = new DelegateCommand<Window>(this.Cancel);
            this.SelectNetworkCommand = new DelegateCommand(this.SelectNetwork);
        }

        public void Save(Window win)
        {
            try
            {
                // For example, Field 1 with Value1 null is rejected as missing, while Value1 = 0
                // is boxed as a non-null int and is sent.
                object value = null;
                if (this.Field == 1) value = this.Value1;
                else if (this.Field == 2) value = this.Value2;
                else if (this.Field == 3) value = this.Value3;
                else if (this.Field == 4) value = this.Value4;
                // A null Numbers counts as empty before trimming; the anonymous type's member
                // names become the JSON keys type, numbers, field and value.
                var json = new { type = this.NumberType, numbers = (this.Numbers ?? string.Empty).Trim(), field = this.Field, value = value };

                if (string.IsNullOrWhiteSpace(json.numbers))
                {
                    MessageBox.Show(CoreProxy.Language.Get("Lang.Alert.Required", "Lang.Number"));
                    return;
                }
                if (json.value == null)
                {
                    MessageBox.Show(CoreProxy.Language.Get("Lang.Alert.Required", "Lang.Value"));
                    return;
                }
                // The null check alone lets an empty or blank string through, so strings from
                // Field 3 or 4 are checked again here.
                if (json.value is string && string.IsNullOrWhiteSpace(json.value as string))
                {
                    MessageBox.Show(CoreProxy.Language.Get("Lang.Alert.Required", "Lang.Value"));
                    return;
                }
                string jsonStr = JsonConvert.SerializeObject(json);
                // The request returns its result directly, so the dialog waits for the server
                // before going on; 5 * 60 * 1000 evaluates to 300000.
                CoreProxy.Result<string> result = CoreProxy.DataRequest.Post<string>("/order/update/batch", jsonStr, 5 * 60 * 1000, true);
                // Only the exact status "success" counts; any other status shows the failure text
                // with the server's message after it.
                if (result.Status == "success")
                {
                    Toast.Show(CoreProxy.Language.Get("Lang.RunSuccess"));
                    // Setting DialogResult closes a window opened with ShowDialog and hands true
                    // back to its caller.
                    win.DialogResult =true;
                }
                else
                {
                    MessageBox.Show(CoreProxy.Language.Get("Lang.RunFailed") + " " + result.Message);
                }
            }
            catch (Exception ex)
            {
                // Any exception from serialization or the request is only shown, and the dialog
                // stays open for another try.
                MessageBox.Show(ex.Message);
            }
        }

        public void SelectNetwork()
        {
            var win = new TrackNetworkSelectWindow();
            // ShowDialog returns a nullable bool, so both false and null count as cancel and leave
            // Value3 unchanged.
            var bol = win.ShowDialog();
            if (bol == true)
            {
                this.Value3 = (win.DataContext as LineSetting.ViewModels.TrackNetworkSelectWindowViewModel).Result;
            }
        }

        public void Cancel(Window win)
        {
            // Closing without setting DialogResult makes the caller's ShowDialog return false.
            win.Close();
        }
    }
}
