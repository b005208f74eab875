using System.Windows.Controls;

namespace Wrapper
{
    /// <summary>
    ///     首页.
    /// </summary>
    public partial class IndexPage : Page
    {
        /// <summary>
        /// 构造函数.
        /// </summary>
        public IndexPage()
        {
            // Blank page opened through its pack URI whenever the tab list becomes empty.
            this.InitializeComponent();
        }
    }
}
