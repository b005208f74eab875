using System.Collections.Generic;

namespace Primary.Models
{
    /// <summary>
    /// The data of a batch route's answer (/wlms/sendin, /wlms/sendout, /sku, /storageBlock): the
    /// rows that failed, each with its target and the server's message.
    /// </summary>
    public class BatchResult
    {
        public List<ErrorList> errorList { get; set; }
    }

    /// <summary>
    /// One failed row of a batch route: the row's key (order number, SKU, ...) and why it failed.
    /// </summary>
    public class ErrorList
    {
        public object target { get; set; }

        public string message { get; set; }
    }
}
