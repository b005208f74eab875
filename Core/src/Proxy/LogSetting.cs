/*
 * A global switch, off by default, that gates every debug log call in DataRequest.
 */
namespace Core.Proxy
{
    public class LogSetting
    {
        public static bool IsOpen { get; set; }
    }
}
