/*
 * Holds bindable state for a stock-check item edit window: the row it was opened for, a checker,
 * the count's end-time text and a memo. Each setter raises a change notification. No commands or
 * saving happen here, so reading and writing these values is left to the view or the code that
 * opens it.
 */
using Core.Proxy;
using Microsoft.Practices.Prism;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Newtonsoft.Json;
using System.Data;
using System.Windows;

namespace Primary.Views.WH
{
    class StorageCheckItemEditWindowViewModel : NotificationObject
    {
        private DataRowView _paraRow;

        public DataRowView ParaRow
        {
            get { return _paraRow; }
            set
            {
                _paraRow = value;
                RaisePropertyChanged("ParaRow");
            }
        }
        private string _checker;
        public string Checker
        {
            get { return _checker; }
            set
            {
                _checker = value;
                RaisePropertyChanged("Checker");
            }
        }
        private string _theEndTimeOfTheCount;
        /// <summary>
        /// The notified name matches this property's own casing, so bindings must use exactly
        /// "Theendtimeofthecount".
        /// </summary>
        public string Theendtimeofthecount
        {
            get
            {
                return _theEndTimeOfTheCount;
            }
            set
            {
                _theEndTimeOfTheCount = value;
                RaisePropertyChanged("Theendtimeofthecount");
            }
        }
        private string _memo;
        public string Memo
        {
            get { return _memo; }
            set
            {
                _memo = value;
                RaisePropertyChanged("Memo");
            }
        }


    }
}
