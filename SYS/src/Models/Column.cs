using System;
using System.ComponentModel;

namespace SYS.Models
{
    /// <summary>
    /// One DataGrid column in the column setting window and in the saved layout: IsSelected puts it
    /// on the shown side, IsSelected1/IsSelected2 are the ticks in the shown and hidden lists.
    /// Sorted by DisplayIndex; shown by its header.
    /// </summary>
    [Serializable]
    public class Column : IComparable<Column>, INotifyPropertyChanged
    {
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        private bool _isSelected;
        private bool _isSelected1;
        private bool _isSelected2;

        public string Header { get; set; }

        public int DisplayIndex { get; set; }

        public double ActualWidth { get; set; }

        public string Path { get; set; }

        public bool IsSelected
        {
            get { return _isSelected; }
            set { _isSelected = value; RaisePropertyChanged("IsSelected"); }
        }

        public bool IsSelected1
        {
            get { return _isSelected1; }
            set { _isSelected1 = value; RaisePropertyChanged("IsSelected1"); }
        }

        public bool IsSelected2
        {
            get { return _isSelected2; }
            set { _isSelected2 = value; RaisePropertyChanged("IsSelected2"); }
        }

        public int CompareTo(Column other)
        {
            if (other == null) return 1;
            return DisplayIndex.CompareTo(other.DisplayIndex);
        }

        public override string ToString()
        {
            return Header;
        }

        private void RaisePropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
