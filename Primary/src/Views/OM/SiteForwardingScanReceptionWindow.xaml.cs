/*
 * Window code-behind that passes the data grid's selection changes to SelectedChangeCommand on the
 * DataContext view model. The command gets no argument, so the event args are not passed on.
 */
using Primary.ViewModels;
using System.Windows.Controls;
using System.Windows;

namespace Primary.Views.OM
{
    public partial class SiteForwardingScanReceptionWindow : Window
    {
        public SiteForwardingScanReceptionWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A checked bag row becomes the open bag.
        /// </summary>
        private void DataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            (DataContext as SiteForwardingScanReceptionViewModel).SelectedChangeCommand.Execute();
        }
    }
}
