/*
 * Code-behind for a WPF window whose layout and bindings live in the matching XAML.
 */
using Primary.ViewModels.CF;
using System.Windows;
using System.Windows.Controls;

namespace Primary.Views.CF
{
    /// <summary>
    /// UserSettingPpasswordWindow.xaml 的交互逻辑
    /// </summary>
    public partial class UserSettingPpasswordWindow : Window
    {
        public UserSettingPpasswordWindow()
        {
            // Loads the XAML markup, and fields for named controls stay null until this runs.
            InitializeComponent();          
        }
    }
}
