/*
 * A window that previews a camera in the bottom-right corner of the work area and takes snapshots
 * through CameraHelper. The constructor hands CameraHelper the player control and refreshes the
 * devices. Loaded strips the system menu and opens the first device if one exists, and Closing
 * closes the device. Capture saves an image, shows it for three seconds and returns its path.
 */
using System;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Interop;
using System.Windows.Threading;
using System.Runtime.InteropServices;

namespace Primary.Views.WIN
{
    public partial class VideoCaptureWindow : Window
    {
        /// <summary>
        /// GWL_STYLE selects the window style for GetWindowLong and SetWindowLong, and WS_SYSMENU
        /// is the style bit for the system menu and the caption's close button.
        /// </summary>
        const int GWL_STYLE = -16;
        const int WS_SYSMENU = 0x80000;

        [DllImport("user32.dll", SetLastError = true)]
        static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll")]
        static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        public VideoCaptureWindow()
        {
            InitializeComponent();

            //设置窗体位置
            this.Left = SystemParameters.WorkArea.Width - Width;
            // Width and Height need fixed values from the XAML. For example, a work area 1920 wide
            // and a window 400 wide give Left 1520.
            this.Top = SystemParameters.WorkArea.Height - Height;

            //初始化摄像头设备
            CameraHelper.IsDisplay = true;
            CameraHelper.SourcePlayer = this.player;
            CameraHelper.UpdateCameraDevices();
        }

        public string Capture()
        {
            // The returned path becomes a Uri below, so it must be an absolute path or the Uri
            // constructor throws.
            string image = CameraHelper.CaptureImage(AppDomain.CurrentDomain.BaseDirectory + "\\Capture", null);

            BitmapImage bitmapImage = new BitmapImage();

            bitmapImage.BeginInit();

            bitmapImage.UriSource = new Uri(image);

            bitmapImage.EndInit();

            imgCapture.Source = bitmapImage;

            imagePanel.Visibility = Visibility.Visible;

            // Each call starts its own timer, so with two captures one second apart, the panel
            // hides three seconds after the first.
            DispatcherTimer timer = new DispatcherTimer();

            timer.Tick += (sender, e) =>
            {
                timer.Stop();
                imagePanel.Visibility = Visibility.Collapsed;
            };

            timer.Interval = new TimeSpan(0, 0, 3);

            timer.Start();

            return image;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            //窗体关闭按钮禁用（打开摄像头时无法关闭窗体）
            IntPtr hwnd = new WindowInteropHelper(this).Handle;
            // The current style is read and only the WS_SYSMENU bit is cleared, so every other
            // style bit stays as it was.
            SetWindowLong(hwnd, GWL_STYLE, GetWindowLong(hwnd, GWL_STYLE) & ~WS_SYSMENU);

            //打开摄像头
            if (CameraHelper.CameraDevices.Count > 0)
            {
                // Only the first device is opened, and nothing is opened when CameraDevices is
                // empty.
                CameraHelper.SetCameraDevice(0);
            }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            //关闭摄像头
            CameraHelper.CloseDevice();
        }
    }
}
