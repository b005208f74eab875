namespace SYS.Models
{
    /// <summary>
    /// The service provider that a tracked waybill number belongs to (DataCache.ConnectedServiceProvider);
    /// nothing in SYS reads its members yet.
    /// </summary>
    public class ServiceProviderConnectionMessage
    {
    }
}
