using System.Windows;

namespace Primary.Views.Sys
{
    /// <summary>
    /// PriceRuleWindow.xaml 的交互逻辑
    /// </summary>
    public partial class PriceRuleWindow : Window
    {
        public PriceRuleWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Closes with true, so the channel window takes the edited rules.
        /// </summary>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }
    }
}
