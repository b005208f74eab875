/*
 * Backs a dialog that asks for a batch number. Save requires BatchNumber to have text and
 * otherwise shows a localized prompt; with text it sets a true dialog result, which closes a
 * window opened with ShowDialog. CloseWindown closes without a result, so such a caller gets
 * false.
 */
using Core.Proxy;
using Primary.Models;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using System.Collections.Generic;
using System.Windows;

namespace Primary.ViewModels.WIN
{
    public class GetBatchNumberViewModel : NotificationObject
    {
        public DelegateCommand<Window> SaveCommand { get; private set; }
        public DelegateCommand<Window> CloseCommand { get; private set; }
        public DelegateCommand QueryCommand { get; private set; }
        private int? _id;
        private string _batchNumber;
        private List<StringEntry> _batchData;
        public int? Id
        {
            get { return _id; }
            set
            {
                _id = value;
                RaisePropertyChanged("Id");
                // Changing Id also raises a change for the name Visibility, so bindings on that
                // name refresh whenever Id changes.
                RaisePropertyChanged("Visibility");
            }
        }
        public string BatchNumber
        {
            get { return _batchNumber; }
            set
            {
                _batchNumber = value;
                RaisePropertyChanged("BatchNumber");
            }
        }
        public List<StringEntry> BatchData
        {
            get { return _batchData; }
            set
            {
                _batchData = value;
                RaisePropertyChanged("BatchData");
            }
        }
        public GetBatchNumberViewModel()
        {
            QueryCommand = new DelegateCommand(Query);
            SaveCommand = new DelegateCommand<Window>(Save);
            CloseCommand = new DelegateCommand<Window>(CloseWindown);
        }
        public void Query()
        {

        }
        public void Save(Window win)
        {
            // Null and empty text both count as missing; text of only spaces passes.
            if (string.IsNullOrEmpty(this.BatchNumber))
            {
                MessageBox.Show(Language.Get("Lang.Alert.Select", "Lang.BatchNumber"));
            }                
            else
                win.DialogResult = true;
        }
        public void CloseWindown(Window win)
        {
            win.Close();
        }
    }
}
