/*
 * Code-behind for the work order index page; the constructor only loads the XAML layout, and the
 * page defines no handlers or other logic here.
 */
using Core.Proxy;
using Microsoft.Win32;
using Newtonsoft.Json;
using NPOI.SS.Formula.Functions;
using Primary.Data;
using Primary.Models;
using Primary.Utils;
using System.Windows;
using System.Windows.Controls;

namespace Primary.Views.WorkOrderManage
{
    /// <summary>
    /// WorkOrderIndexPage.xaml 的交互逻辑
    /// </summary>
    public partial class WorkOrderIndexPage : Page
    {
        public WorkOrderIndexPage()
        {
            InitializeComponent();
        }
    }
}
