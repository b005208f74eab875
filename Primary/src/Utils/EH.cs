using Core.Proxy;

namespace Primary.Utils
{
    /// <summary>
    /// 错误提示: the text shown for a message the server returns. A message that is a resource
    /// key ("Lang.…") is shown as its text; any other message is shown as it came.
    /// </summary>
    public class EH
    {
        public static string Parse(string message)
        {
            if (string.IsNullOrEmpty(message))
                return message;
            if (message.StartsWith("Lang."))
                return Language.TryGet(message);
            return message;
        }
    }
}
