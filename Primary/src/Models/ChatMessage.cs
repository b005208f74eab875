using System.Windows;
using System.Windows.Media;

namespace Primary.Models
{
    /// <summary>
    /// 聊天记录
    /// </summary>
    public class ChatMessage
    {
        /// <summary>
        /// 消息Id
        /// </summary>
        public string MsgId { get; set; }

        /// <summary>
        /// 消息内容
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// 是否客服账号登录发送消息还是接收消息
        /// </summary>
        public bool IsSend { get; set; }

        /// <summary>
        /// 接受者姓名和时间
        /// </summary>
        public string RecverNameAndTime { get; set; }

        /// <summary>
        /// 发送者姓名和时间
        /// </summary>
        public string SenderNameAndTime { get; set; }

        /// <summary>
        /// 消息状态，已发送或者已读
        /// </summary>
        public string MessageStatus { get; set; }

        /// <summary>
        /// 接受者图片
        /// </summary>
        public ImageSource RecvImageSource { get; set; }

        /// <summary>
        /// 是否显示接受图片信息
        /// </summary>
        public Visibility RecverImageVis { get; set; } = Visibility.Collapsed;

        /// <summary>
        /// 发送附件文件名称(用分号间隔各文件)
        /// </summary>
        public string FileNames { get; set; }

        /// <summary>
        /// 是否显示接受文件信息
        /// </summary>
        public Visibility RecverFileVis { get; set; } = Visibility.Collapsed;

        /// <summary>
        /// 接受者文件名称
        /// </summary>
        public string RecvFileName { get; set; }

        /// <summary>
        /// 发送者图片
        /// </summary>
        public ImageSource SendImageSource { get; set; }

        /// <summary>
        /// 是否显示发送图片信息
        /// </summary>
        public Visibility SenderImageVis { get; set; } = Visibility.Collapsed;

        /// <summary>
        /// 发送者文件名称
        /// </summary>
        public string SendFileName { get; set; }

        /// <summary>
        /// 是否显示发送文件信息
        /// </summary>
        public Visibility SenderFileVis { get; set; } = Visibility.Collapsed;
    };
}
