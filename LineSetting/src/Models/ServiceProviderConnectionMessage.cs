/*
 * Pairs a name with its list of connection parameters; PropertyList stays null until a caller
 * assigns it.
 */
using System.Collections.Generic;

namespace LineSetting.Models
{
    /// <summary>
    /// 对接的服务商接口：名称与其连接参数
    /// </summary>
    public class ServiceProviderConnectionMessage
    {
        public string Name { get; set; }

        public List<ServiceProviderConnectionProperty> PropertyList { get; set; }
    }
}
