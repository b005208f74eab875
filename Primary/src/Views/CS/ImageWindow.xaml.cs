using System.Windows;
using System.Windows.Media;

namespace Primary.Views.CS
{
    /// <summary>
    /// Shows one image at window size; OrderEditingWindow and PickingEditingWindow open it on a
    /// double click of their images and hand it the image's Source.
    /// </summary>
    public partial class ImageWindow : Window
    {
        public ImageWindow()
        {
            InitializeComponent();
        }

        public ImageSource Source
        {
            get { return img.Source; }
            set { img.Source = value; }
        }
    }
}
