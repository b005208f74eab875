namespace Primary.ViewModels
{
    /// <summary>
    /// The data of a service reply such as /order/add, /order/addByPre and /order/reviewWeight:
    /// Code is the outcome (callers test 1, 100, -1, 2, 3), Value the id of the saved record and
    /// Message the text of a failed item.
    /// </summary>
    public class ReturnData
    {
        public int? Code { get; set; }

        public object Value { get; set; }

        public string Message { get; set; }
    }
}
