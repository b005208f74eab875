/*
 * Code-behind for a window whose constructor only loads the XAML layout, with no other logic
 * defined here.
 */
using System.Windows;
using System.Windows.Controls;

namespace Primary.Views.FM
{
    /// <summary>
    /// Interaction logic for BilltemplateSelectWindow.xaml
    /// </summary>
    public partial class BilltemplateSelectWindow : Window
    {
        public BilltemplateSelectWindow()
        {
            InitializeComponent();
        }
    }
}
