/*
 * Holds a DataGrid selection unit for binding and notifies bound views when it changes.
 */
using System.Windows.Controls;
using Microsoft.Practices.Prism.ViewModel;

namespace Core.Utils
{
    /// <summary>
    /// 选择单位vm
    /// </summary>
    public class SelectionUnitViewModel : NotificationObject
    {
        /// <summary>
        /// 选择单位
        /// </summary>
        private DataGridSelectionUnit _value;

        /// <summary>
        /// 选择单位
        /// </summary>
        public DataGridSelectionUnit Value
        {
            get
            {
                return _value;
            }
            set
            {
                _value = value;
                // Raised on every set, even when the new value equals the old one.
                RaisePropertyChanged(() => Value);
            }
        }
    }
}
