using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using ComponentModel = System.ComponentModel;

namespace Wrapper
{
    /// <summary>
    ///     主菜单中的一项.
    /// </summary>
    public partial class MainMenuItem : StackPanel
    {
        /// <summary>
        /// 构造
        /// </summary>
        public MainMenuItem()
        {
            // In the designer InitializeComponent is skipped, so the panel shows empty there
            // instead of loading its XAML.
            if (ComponentModel.DesignerProperties.GetIsInDesignMode(this))
            {
                return;
            }

            this.InitializeComponent();
        }
    }
}
