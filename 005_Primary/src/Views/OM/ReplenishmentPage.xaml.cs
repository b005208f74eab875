using System.Windows.Controls;

namespace Primary.Views.OM
{
    public partial class ReplenishmentPage : Page
    {
        /// <summary>
        /// Page for stock replenishment; the markup holds the column-setting button.
        /// </summary>
        public ReplenishmentPage()
        {
            InitializeComponent();
        }
    }
}
