/*
 * Backs a dialog that edits one PriceTemplate string bound from the view, with each command
 * receiving the dialog window as its parameter. Confirm marks the dialog accepted before closing,
 * so a caller that used ShowDialog can read PriceTemplate once it returns true, while Cancel just
 * closes it and leaves DialogResult unset.
 */
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using System.Windows;

namespace LineSetting.ViewModels.LC
{
    public class PriceTemplateViewModel : NotificationObject
    {

        public DelegateCommand<Window> ConfirmCommand { get; private set; }
        public DelegateCommand<Window> CancelCommand { get; private set; }
        private string _priceTemplate;
        public string PriceTemplate
        {
            get { return _priceTemplate; }
            set
            {
                _priceTemplate = value;
                RaisePropertyChanged("PriceTemplate");
            }
        }
        public PriceTemplateViewModel()
        {
            ConfirmCommand=new DelegateCommand<Window>(Confirm);
            CancelCommand=new DelegateCommand<Window>(Cancel);
        }
        public void Confirm(Window window)
        {
            window.DialogResult = true;
            window.Close();
        }
        public void Cancel(Window window)
        {
            window.Close();
        }
    }
}
