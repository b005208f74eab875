using LineSetting.Models;
using LineSetting.Views.WIN;
using LineSetting.Views.LC;
using Microsoft.Practices.Prism.Commands;
using System.Windows;
using System.Windows.Controls;
using WinForms = System.Windows.Forms;

namespace LineSetting.Views.LC
{
    /// <summary>
    /// PriceListEditWindow.xaml 的交互逻辑
    /// </summary>
    public partial class PriceListEditWindow : Window
    {
        /// <summary>
        /// The constructor only loads the XAML layout; all content comes from the markup.
        /// </summary>
        public PriceListEditWindow()
        {
            InitializeComponent();
        }
    }
}
