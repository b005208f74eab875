/*
 * Keeps one static serial port to a scale: Init reads ElectronicBalanceSetting through
 * SerializeUtils and opens the port, and SaveAndInit stores new port settings and reopens it. Each
 * line the scale sends is parsed into a signed weight, converted from pounds when marked lb, and
 * passed to the DataReceived callback. The port, the setting and the callback are static and
 * shared by the whole process.
 */
using Core.Proxy;
using BRIVABEX.Models.Settings;
using Primary.Models.Settings;
using System;
using System.IO.Ports;
using System.Windows;

namespace Primary.Utils
{
    /// <summary>
    /// 电子称串口服务
    /// 此服务单件方式运行 在整个程序的生命周期中始终处于运行状态
    /// 回调方法进入主窗口的逻辑
    /// </summary>
    public class ElectronicBalanceSerialPort
    {
        private static SerialPort _port;
        /// <summary>
        /// 数据接收回调方法
        /// </summary>
        public static Action<decimal> DataReceived { get; set; }
        /// <summary>
        /// 电子称设置信息
        /// </summary>
        public static ElectronicBalanceSetting Setting { get; private set; }

        public static void Init()
        {
            // An open port is closed and disposed before reopening, and errors there are ignored
            // so re-init still goes on.
            if (_port != null && _port.IsOpen)
            {
                try
                {
                    _port.Close();
                    _port.Dispose();
                } catch {}
            }

            Setting = SerializeUtils.Get<ElectronicBalanceSetting>();
            // A blank port name leaves the scale unconnected and shows no message.
            if (string.IsNullOrWhiteSpace(Setting.PortName)) { return; }
            try
            {
                _port = new SerialPort(Setting.PortName, Setting.BaudRate, Parity.None, Setting.DataBits);
                _port.DataReceived += new SerialDataReceivedEventHandler(port_DataReceived);
                _port.Open();
            }
            catch
            {
                MessageBox.Show("Open serial port " + Setting.PortName + " failed");
            }
        }

        public static void SaveAndInit(string portName, int? baudRate, int? dataBits)
        {
            if (Setting != null)
            {
                Setting.PortName = portName;
                // Missing values fall back to 9600 baud and 8 data bits; nothing happens until
                // Init has loaded Setting.
                Setting.BaudRate = baudRate == null ? 9600 : baudRate.Value;
                Setting.DataBits = dataBits == null ? 8 : dataBits.Value;
                SerializeUtils.Save<ElectronicBalanceSetting>();
                Init();
            }
        }

        /// <summary>
        /// SerialPort raises this on a worker thread, so DataReceived is called there, not on the
        /// UI thread.
        /// </summary>
        private static void port_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                SerialPort sp = (SerialPort)sender;
                string data = sp.ReadLine();
                // Expects a sign character, seven numeric characters, then the unit; e.g.
                // "-0012.50 lb" gives -12.50 lb, converted to -5.670 kg. Short or unparsable lines
                // either throw or fail TryParse and are dropped silently.
                string sign = data.Substring(0, 1);
                string str = data.Substring(1, 7);
                string unit = data.Substring(8).Trim();
                decimal weight;
                if (decimal.TryParse(str, out weight))
                {
                    if (sign.Equals("-"))
                    {
                        weight = decimal.Zero - weight;
                    }
                    if (unit.Equals("lb"))
                    {
                        weight = decimal.Round(weight * 0.4535924m, 3);
                    }
                    if (DataReceived != null)
                    {
                        DataReceived(weight);
                    }
                }
            }
            catch (Exception)
            {}
        }
    }
}
