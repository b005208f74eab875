/*
 * Chooses the chat bubble template for a ChatMessage: "chatSend" when IsSend is true, otherwise
 * "chatRecv".
 */
using Primary.Models;
using System.Windows;
using System.Windows.Controls;

namespace Primary.Utils
{
    /// <summary>
    /// 选择模板
    /// </summary>
    public class ChatBubbleSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            FrameworkElement element = container as FrameworkElement;
            ChatMessage message = item as ChatMessage;
            // FindResource searches upward from the container, so both keys must be reachable from
            // the item container's resources.
            if (message.IsSend == true) return element.FindResource("chatSend") as DataTemplate;
            else return element.FindResource("chatRecv") as DataTemplate;
        }
    }
}
