/*
 * Window whose code-behind only loads its XAML and exposes a settable byte array,
 * LocalTemplateFile.
 */
using System.Windows;

namespace Primary.Views.CM
{
    /// <summary>
    /// UploadContact.xaml 的交互逻辑
    /// </summary>
    public partial class UploadContact : Window
    {
        public byte[] LocalTemplateFile { get; set; }

        public UploadContact()
        {
            InitializeComponent();
        }
    }
}
