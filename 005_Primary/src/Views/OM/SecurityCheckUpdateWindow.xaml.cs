using System.Windows;

namespace Primary.Views.OM
{
    /// <summary>
    /// SecurityCheckUpdateWindow.xaml 的互動邏輯
    /// </summary>
    public partial class SecurityCheckUpdateWindow : Window
    {
        /// <summary>
        /// Update dialog; its markup has a column-setting button above the grid.
        /// </summary>
        public SecurityCheckUpdateWindow()
        {
            InitializeComponent();
        }
    }
}
