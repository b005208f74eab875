using System.Windows;
using System.Windows.Controls;

namespace Primary.Views.FM
{
    public partial class AccountsReceivablePage : Page
    {
        public AccountsReceivablePage()
        {
            // Named elements such as dg are null until InitializeComponent has run.
            InitializeComponent();
        }
    }
}
