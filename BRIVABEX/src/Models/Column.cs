/*
 * Describes one grid column's header, sort path, position, width and three selection flags, and
 * only the flags raise change notification. It is serializable with the event field left out, and
 * instances sort by DisplayIndex.
 */
using System;
using System.ComponentModel;

namespace BRIVABEX.Models
{
    /// <summary>
    /// One grid column in the column settings dialog and in the saved ColumnSettingModel.
    /// IsSelected: shown in the grid; IsSelected1/IsSelected2: checked in the shown/available list.
    /// Columns sort by DisplayIndex.
    /// </summary>
    [Serializable]
    public class Column : INotifyPropertyChanged, IComparable<Column>
    {
        /// <summary>
        /// The event's backing field is skipped when serializing, so listeners are not written with
        /// the object. After deserializing the field is null, which the '?.' call in
        /// RaisePropertyChanged handles.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        private void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public string Header { get; set; }

        public string Path { get; set; }

        public int DisplayIndex { get; set; }

        public double ActualWidth { get; set; }

        private bool _isSelected;
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                RaisePropertyChanged("IsSelected");
            }
        }

        private bool _isSelected1;
        public bool IsSelected1
        {
            get { return _isSelected1; }
            set
            {
                _isSelected1 = value;
                RaisePropertyChanged("IsSelected1");
            }
        }

        private bool _isSelected2;
        public bool IsSelected2
        {
            get { return _isSelected2; }
            set
            {
                _isSelected2 = value;
                RaisePropertyChanged("IsSelected2");
            }
        }

        /// <summary>
        /// Null sorts before any column. Equal DisplayIndex values compare as equal, and List.Sort
        /// may then order them either way. Indexes 3, 1, 2 sort to 1, 2, 3.
        /// </summary>
        public int CompareTo(Column other)
        {
            if (other == null) return 1;
            return DisplayIndex.CompareTo(other.DisplayIndex);
        }

        public override string ToString()
        {
            return Header;
        }
    }
}
