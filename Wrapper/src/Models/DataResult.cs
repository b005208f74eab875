/*
 * Holds a DataTable and a total count for binding, and each property raises PropertyChanged only
 * when its setter receives a different value.
 */
using System.ComponentModel;
using System.Data;

namespace Wrapper.Models
{
    public class DataResult : INotifyPropertyChanged
    {
        public int _total;
        private DataTable _dataSource;


        public int Total
        {
            get
            {
                return _total;
            }
            set
            {
                if (_total != value)
                {
                    _total = value;
                    RaisePropertyChanged("Total");
                }
            }
        }

        public DataTable DataSource
        {
            get
            {
                return _dataSource;
            }
            set
            {
                // The comparison is by reference, so assigning the same table again raises
                // nothing, even if its rows have changed.
                if (_dataSource != value)
                {
                    _dataSource = value;
                    RaisePropertyChanged("DataSource");
                }
            }
        }

        public DataResult()
        {
            // Starts with an empty table so DataSource is never null at first; no handler can be
            // attached yet, so the event this raises goes unseen.
            DataSource = new DataTable();
        }
        public void RaisePropertyChanged(string propertyName)
        {
            // The null-conditional call means raising the event with no subscribers does nothing.
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
