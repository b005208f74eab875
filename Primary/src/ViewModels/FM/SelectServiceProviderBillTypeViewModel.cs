/*
 * Lets the user choose which kind of service provider bill to import. Each command closes the
 * chooser window passed in from the view, then opens the matching import window modally.
 */
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Primary.Views.FM;
using System.Windows;

namespace Primary.ViewModels.FM
{
    class SelectServiceProviderBillTypeViewModel : NotificationObject
    {
        public DelegateCommand<Window> PacketBillCommand
        {
            get; private set;
        }
        public DelegateCommand<Window> LumpSumBillCommand
        {
            get; private set;
        }
        public SelectServiceProviderBillTypeViewModel()
        {
            PacketBillCommand = new DelegateCommand<Window>(PacketBill);
            LumpSumBillCommand = new DelegateCommand<Window>(LumpSumBill);
        }
        public void PacketBill(Window w)
        {
            // The chooser closes before the import dialog opens, so ShowDialog blocks here until
            // the import window itself is closed.
            w.Close();
            ServiceProviderBillImportWindow win = new ServiceProviderBillImportWindow();
            win.ShowDialog();
        }

        public void LumpSumBill(Window w)
        {
            w.Close();
            TotalCostImportWindow win = new TotalCostImportWindow();
            win.ShowDialog();
        }
    }
}
