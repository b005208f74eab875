/*
 * Code-behind for WorkOrderMyPage; the constructor only loads the XAML layout, and the page
 * defines no handlers or other logic here.
 */
using NPOI.SS.Formula.Functions;
using System.Windows;
using System.Windows.Controls;
using Primary.Models;
using Microsoft.Win32;
using Core.Proxy;
using Primary.Utils;
using Newtonsoft.Json;
using Primary.Data;

namespace Primary.Views.WorkOrderManage
{
    /// <summary>
    /// WorkOrderMyPage.xaml 的交互逻辑
    /// </summary>
    public partial class WorkOrderMyPage : Page
    {
        public WorkOrderMyPage()
        {
            InitializeComponent();
        }
    }
}
