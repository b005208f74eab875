/*
 * Converts a GDI+ Bitmap to a WPF ImageSource by creating a GDI bitmap handle, copying it into a
 * BitmapSource, then deleting the handle.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ImageSource = System.Windows.Media.ImageSource;

namespace Primary.ViewModels.WorkOrderManage
{
    //自定义类，添加Bitmap转为ImageSource的方法
    static class ImageConvert
    {
        /// <summary>
        /// gdi32 DeleteObject frees the handle made by GetHbitmap, which is not released
        /// automatically.
        /// </summary>
        [DllImport("gdi32.dll")]
        public static extern bool DeleteObject(IntPtr hObject);

        //Bitmap转为ImageSource类型
        public static ImageSource ChangeBitmapToImageSource(Bitmap bitmap)
        {
            var hBitmap = bitmap.GetHbitmap();
            // IntPtr.Zero passes no palette, and Int32Rect.Empty takes the whole bitmap.
            var imageSource = Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            // Deleting the handle after the copy keeps each call from leaving a GDI handle behind;
            // a false return is raised as Win32Exception.
            if (!DeleteObject(hBitmap))
            {
                throw new Win32Exception();
            }
            return imageSource;
        }
    }
}
