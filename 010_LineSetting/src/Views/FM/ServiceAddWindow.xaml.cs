using LineSetting.Models;
using System.Windows;
using System.Windows.Controls;
using WinForms = System.Windows.Forms;
using LineSetting.Views.WIN;
using LineSetting.BLL;

namespace LineSetting.Views.FM
{
    /// <summary>
    /// ServiceAddWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ServiceAddWindow : Window
    {
        /// <summary>
        /// The constructor only loads the XAML, including the Cb_BankName combo box.
        /// </summary>
        public ServiceAddWindow()
        {
            InitializeComponent();
        }
    }
}
