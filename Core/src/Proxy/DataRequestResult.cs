/*
 * The data-contract form of a server reply, mapping the keys status, data and message; DataRequest
 * treats a Status equal to SUCCESS as success.
 */
using System.Runtime.Serialization;

namespace Core.Proxy {
    [DataContract]
    public class DataRequestResult<T>
    {
        public const string SUCCESS = "success";
        public const string ERROR = "error";
        [DataMember(Name = "status")]
        public string Status { get; set; }
        [DataMember(Name = "data")]
        public T Data { get; set; }
        [DataMember(Name = "message")]
        public string Message { get; set; }
    }

}
