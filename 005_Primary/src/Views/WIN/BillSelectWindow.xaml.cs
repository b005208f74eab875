using System.Windows;

namespace Primary.Views.WIN
{
    /// <summary>
    /// BillSelectWindow.xaml 的互動邏輯
    /// </summary>
    public partial class BillSelectWindow : Window
    {
        /// <summary>
        /// Picker for choosing a bill.
        /// </summary>
        public BillSelectWindow()
        {
            InitializeComponent();
        }
    }
}
