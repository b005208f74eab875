/*
 * Button handlers for a tools page: one opens a cache-reload window, one deletes the application's
 * logs folder, and one ends every process sharing this program's name.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace SYS.Views.CF
{
    /// <summary>
    /// Interaction logic for ToolsPage.xaml
    /// </summary>
    public partial class ToolsPage : Page
    {
        public ToolsPage()
        {
            InitializeComponent();
        }

        private void btnReloadCacheData_Click(object sender, RoutedEventArgs e)
        {
            // The window is shown modelessly with Show, so the handler returns at once and several
            // such windows can be open together.
            Views.WIN.ReloadCacheWindow wd = new WIN.ReloadCacheWindow();
            wd.Show();
        }

        private void btnDeleteLogs_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The logs folder sits under the application base directory. A missing folder
                // returns without any message, and Delete with true also removes its files and
                // subfolders.
                String logPath = AppDomain.CurrentDomain.BaseDirectory + "\\logs";
                if (!Directory.Exists(logPath)) return;
                Directory.Delete(logPath, true);
                Utils.Toast.Show("删除成功");
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message.ToString());
            }
        }

        private void btnCloseApp_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Every process with this program's name is killed, including this one, so code
                // after the loop may not run.
                foreach (var p in Process.GetProcesses())
                {
                    if (p.ProcessName == Process.GetCurrentProcess().ProcessName)
                    {
                        p.Kill();
                    }
                }
            }
            catch (Exception)
            {

                
            }
        }
    }
}
