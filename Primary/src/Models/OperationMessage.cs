using System;

namespace Primary.Models
{
    /// <summary>
    /// One line of a scan page's message log: the box number or SKU scanned, the message, whether
    /// it succeeded and when. The *Msg forms give the tip shown above the log, the
    /// *OperationMessage forms a line of the log; DateTimeCom orders the log by time.
    /// </summary>
    public class OperationMessage
    {
        public string BoxNumOrSku { get; set; }

        public string Message { get; set; }

        public bool IsSuccess { get; set; }

        public DateTime DateTime { get; set; }

        public static OperationMessage SuccessMsg(string boxNumOrSku, string message)
        {
            return Create(boxNumOrSku, message, true);
        }

        public static OperationMessage ErrorMsg(string boxNumOrSku, string message)
        {
            return Create(boxNumOrSku, message, false);
        }

        public static OperationMessage SuccessOperationMessage(string boxNumOrSku, string message)
        {
            return Create(boxNumOrSku, message, true);
        }

        public static OperationMessage ErrorOperationMessage(string boxNumOrSku, string message)
        {
            return Create(boxNumOrSku, message, false);
        }

        /// <summary>Earlier messages first.</summary>
        public static int DateTimeCom(OperationMessage x, OperationMessage y)
        {
            return x.DateTime.CompareTo(y.DateTime);
        }

        private static OperationMessage Create(string boxNumOrSku, string message, bool isSuccess)
        {
            return new OperationMessage { BoxNumOrSku = boxNumOrSku, Message = message, IsSuccess = isSuccess, DateTime = DateTime.Now };
        }
    }
}
