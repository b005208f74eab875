using System;
using System.Windows;

namespace Primary.Ext
{
    /// <summary>
    /// 扩展命令参数
    /// </summary>
    public class ExCommandParameter
    {
        /// <summary>
        /// 触发命令的 DependencyObject 对象
        /// </summary>
        public DependencyObject Sender { get; set; }
        /// <summary>
        /// 触发命令的参数
        /// </summary>
        public EventArgs EventArgs { get; set; }
        /// <summary>
        /// 触发命令绑定自定义参数
        /// </summary>
        public Object Parameter { get; set; }
    }
}
