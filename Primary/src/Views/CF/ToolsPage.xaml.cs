/*
 * Code-behind for a tools page whose buttons open helper windows or end processes. One button
 * opens a cache-reload window, one opens a price-check window, and one kills each running process
 * whose name contains "Primary". The windows open modeless through Show.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using NLog;
using Primary.Views.LC;
using Primary.Views.WIN;

namespace Primary.Views.CF
{
    /// <summary>
    /// ToolsPage.xaml 的交互逻辑
    /// </summary>
    public partial class ToolsPage : Page
    {
        #region 全局变量

        public ToolsPage()
        {
            InitializeComponent();
        }

        #endregion

        #region 控件事件

        /// <summary>
        /// 重新加载缓存数据
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnReloadCacheData_Click(object sender, RoutedEventArgs e)
        {
            // Show returns at once, so each click opens another independent window.
            new ReloadCacheWindow().Show();
        }

        /// <summary>
        /// 关闭整个软件所有应用  不可恢复
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnCloseApp_Click(object sender, RoutedEventArgs e)
        {
            // The try wraps the whole loop. An exception from listing or killing, such as a
            // process that has already exited, ends the loop silently, and the processes after it
            // are not tried.
            try
            {
                var workList = Process.GetProcesses();
                foreach (var process in workList)
                {
                    // Contains is case-sensitive and matches anywhere in the name, so
                    // "PrimaryTool" matches but "primary" does not.
                    if (process.ProcessName.Contains("Primary"))
                    {
                        process.Kill();
                    }
                }
            }
            catch (Exception)
            {
            }
        }


        #endregion

        /// <summary>
        /// 价格查询
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnPrice_Click(object sender, RoutedEventArgs e)
        {
            var headerWindow = new CheckPriceWindow();
            headerWindow.Show();
        }
    }
}
