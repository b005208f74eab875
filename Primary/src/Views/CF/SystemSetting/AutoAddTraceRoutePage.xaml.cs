/*
 * Code-behind for a WPF settings page; its layout and bindings live in the matching XAML.
 */
using Primary.ViewModels.SystemSetting;
using System.Windows;
using System.Windows.Controls;

namespace Primary.Views.CF.SystemSetting
{
    /// <summary>
    /// Interaction logic for AutoAddTraceRoutePage.xaml
    /// </summary>
    public partial class AutoAddTraceRoutePage : Page
    {
        public AutoAddTraceRoutePage()
        {
            // Loads the XAML markup, and fields for named controls stay null until this runs.
            InitializeComponent();            
        }
    }
}
