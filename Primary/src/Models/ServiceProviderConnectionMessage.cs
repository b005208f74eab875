using System.Collections.Generic;

namespace Primary.Models
{
    /// <summary>
    /// A connected service-provider interface of DynamicDataProvider.ConnectedServiceProvider:
    /// its name and the connection properties a service type fills in.
    /// </summary>
    public class ServiceProviderConnectionMessage
    {
        public string Name { get; set; }

        public List<ServiceProviderConnectionProperty> PropertyList { get; set; }
    }
}
