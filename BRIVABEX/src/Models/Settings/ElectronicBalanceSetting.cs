/*
 * Holds a port name, baud rate and data-bit count as serializable settings, defaulting to an empty
 * name, 9600 and 8; each property only wraps its field.
 */
using System;

namespace BRIVABEX.Models.Settings
{
    [Serializable]
    public class ElectronicBalanceSetting
    {
        private string _portName = "";

        public string PortName
        {
            get { return _portName; }
            set { _portName = value; }
        }

        private int _baudRate = 9600;

        public int BaudRate
        {
            get { return _baudRate; }
            set { _baudRate = value; }
        }

        private int _dataBits = 8;

        public int DataBits
        {
            get { return _dataBits; }
            set { _dataBits = value; }
        }
    }
}
