/*
 * Configures the serial-port electronic scale and shows whether it is delivering readings. Test
 * and Save pass the chosen port and baud rate to ElectronicBalanceSerialPort.SaveAndInit. Each
 * reading that port raises through DataReceived arrives in Receive, which updates Weight, the
 * port|baud Config text and the last-reading time. A one-second timer compares that time with now
 * and clears IsWorking once readings stop, so the flag follows live traffic rather than the saved
 * setting.
 */
using System;
using System.Windows;
using Core.Proxy;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Newtonsoft.Json;
using Primary.Utils;

namespace Primary.ViewModels.SystemSetting
{
    /// <remarks>
    /// 电子称相关配置
    /// </remarks>
    public class ElectronicBalanceViewModel : NotificationObject
    {
        private string _portName;
        private int? _baudRate;
        private decimal _weight;
        private string _config;
        private bool _isWorking = false;//是否正在工作
        /// <summary>
        /// Time of the latest reading, written by Receive and compared by TimerElapsed.
        /// </summary>
        private DateTime _lastTime = DateTime.Now;

        public DelegateCommand SaveCommand { get; private set; }
        public DelegateCommand TestCommand { get; private set; }

        public string[] SerialPortList
        {
            // Reads the port names from the system on every get, so a device plugged in later
            // appears when the binding refreshes.
            get { return System.IO.Ports.SerialPort.GetPortNames(); }
        }

        public string[] BaudRateList
        {
            get { return new string[] { "9600", "4800", "2400", "1200" }; }
        }

        public string[] SpecificationList
        {
            get { return new string[] { "RS_232" }; }
        }

        public string PortName
        {
            get { return this._portName; }
            set { this._portName = value; RaisePropertyChanged("PortName"); }
        }

        public int? BaudRate
        {
            get { return this._baudRate; }
            set { this._baudRate = value; RaisePropertyChanged("BaudRate"); }
        }

        public decimal Weight
        {
            get { return this._weight; }
            set { this._weight = value; RaisePropertyChanged("Weight"); }
        }

        public string Config
        {
            get { return this._config; }
            set { this._config = value; RaisePropertyChanged("Config"); }
        }

        public bool IsWorking
        {
            get { return _isWorking; }
            set { _isWorking = value; RaisePropertyChanged("IsWorking"); }
        }

        public ElectronicBalanceViewModel()
        {
            this.SaveCommand = new DelegateCommand(this.Save);
            this.TestCommand = new DelegateCommand(this.Test);

            // With AutoReset the timer raises Elapsed every 1000 ms on a thread-pool thread for as
            // long as it runs.
            var timer = new System.Timers.Timer();
            timer.Elapsed += TimerElapsed;
            timer.Interval = 1 * 1000;
            timer.AutoReset = true;
            timer.Enabled = true;

            // The handler is attached to a static event, so readings from the shared port reach
            // this instance.
            ElectronicBalanceSerialPort.DataReceived += Receive;
        }

        #region 事件处理
        public void Receive(decimal weight)
        {
            this.Weight = weight;
            // Config is rebuilt from the port's current setting, e.g. COM3 at 9600 gives
            // COM3|9600.
            this.Config = ElectronicBalanceSerialPort.Setting.PortName + "|" + ElectronicBalanceSerialPort.Setting.BaudRate.ToString();
            if (!this.IsWorking)
            {
                this.IsWorking = true;
            }
            this._lastTime = DateTime.Now;
        }

        private void TimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            var span = DateTime.Now.Subtract(_lastTime);
            // The gap is rebuilt from the span's Seconds and Milliseconds parts; e.g. a reading
            // 1.5 s ago gives 1*1000+500 = 1500 > 1000, and IsWorking turns false.
            if ((span.Seconds * 1000 + span.Milliseconds) > 1000)
            {
                this.IsWorking = false;
            }
        }

        public void Test()
        {
            // Test does nothing until both a port and a baud rate are chosen; Save passes them on
            // unchecked and shows any exception.
            if (this.PortName != null && this.BaudRate != null)
            {
                ElectronicBalanceSerialPort.SaveAndInit(this.PortName, this.BaudRate, 8);
                this.Config = ElectronicBalanceSerialPort.Setting.PortName + "|" + ElectronicBalanceSerialPort.Setting.BaudRate.ToString();
            }
        }

        public void Save()
        {
            try
            {
                ElectronicBalanceSerialPort.SaveAndInit(this.PortName, this.BaudRate, 8);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        #endregion
    }
}
