using System.Windows;

namespace Primary.Views.OM
{
    public partial class SecurityCheckInputWindow : Window
    {
        /// <summary>
        /// Dialog for entering security check data.
        /// </summary>
        public SecurityCheckInputWindow()
        {
            InitializeComponent();
        }
    }
}
