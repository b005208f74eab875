namespace Primary.Models
{
    /// <summary>
    /// The reply data of the order and bill routes (/order/add, /order/addByPre,
    /// /order/reviewWeight, /fm/clientBill/addBillItem...): a result code, its message and the
    /// value it is about (a number that failed, for a list of replies).
    /// </summary>
    public class ReturnData
    {
        public object Code { get; set; }

        public string Message { get; set; }

        public object Value { get; set; }
    }
}
