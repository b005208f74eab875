/*
 * Report page that builds its XAML content and hides the grid column generated for IsSelected.
 */
#region Using

using Core;

using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel.Composition;

#endregion

namespace Primary.Views.RPT
{
    /// <summary>
    /// ReportRunPage.xaml 的交互逻辑
    /// </summary>
    public partial class ReportRunPage : Page
    {
        public ReportRunPage()
        {
            InitializeComponent();
        }

        private void DataGrid_AutoGeneratingColumn(object sender, DataGridAutoGeneratingColumnEventArgs e)
        {
            // Exact, case-sensitive match: only the IsSelected column is collapsed; other
            // generated columns keep their defaults.
            if (e.PropertyName.Equals("IsSelected"))
            {
                e.Column.Visibility = Visibility.Collapsed;
            }
        }
    }
}
