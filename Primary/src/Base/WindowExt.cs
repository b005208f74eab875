/*
 * Extension methods that show a page or a window modally. The Window overload shows a
 * LoadingWindow for as long as the dialog is open, on the window's dispatcher thread.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using Primary.Views.Common;

namespace  Primary.Base 
{
    public static class PageExt
    {
        public static bool? AscShowDialog(this Page page)
        {
            // The page becomes the content of a new default Window.
            var win = new Window();
            win.Content = page;
            return win.ShowDialog();
        }
    }

    public static class WindowExt
    {
        public static bool? AscShowDialog(this Window win)
        {
            bool? result = false;

           
            var load = new LoadingWindow();
            win.Dispatcher.Invoke((Action)delegate
            {              
                load.Show();
                // ShowDialog blocks until the dialog closes, so the LoadingWindow stays open for
                // the dialog's whole life. result is set inside the delegate and read after Invoke
                // returns.
                result = win.ShowDialog();
                load.Close();
            });
           
            return result;
        }
    }
}
