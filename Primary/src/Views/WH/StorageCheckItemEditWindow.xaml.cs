using System.Windows;

namespace Primary.Views.WH
{
    /// <summary>
    /// The StorageCheckItemEditWindow screen; its view model is StorageCheckItemEditWindowViewModel.
    /// </summary>
    public partial class StorageCheckItemEditWindow : Window
    {
        public StorageCheckItemEditWindow()
        {
            InitializeComponent();
        }
    }
}
