using System.Collections.Generic;

namespace Primary.Models
{
    /// <summary>
    /// The reply data of the warehouse batch routes (/wlms/..., /sku, /storageBlock/add): the
    /// entries that failed, each with what it was about and why.
    /// </summary>
    public class BatchResult
    {
        public List<ErrorList> errorList { get; set; }
    }

    /// <summary>One failed entry of a BatchResult.</summary>
    public class ErrorList
    {
        public object target { get; set; }

        public string message { get; set; }
    }
}
