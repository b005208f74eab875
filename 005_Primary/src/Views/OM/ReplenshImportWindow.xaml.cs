using System.Windows;

namespace Primary.Views.OM
{
    public partial class ReplenshImportWindow : Window
    {
        /// <summary>
        /// Dialog for importing replenishment data.
        /// </summary>
        public ReplenshImportWindow()
        {
            InitializeComponent();
        }
    }
}
