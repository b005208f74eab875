/*
 * Backs a dialog for editing one report variable, exposing bindable properties that raise change
 * notifications. InputType drives the derived IsDictionary and IsEnum flags and clears whichever
 * selection no longer applies. The constructor wires the commands and loads the dictionary list at
 * once. Save checks the required fields before closing the dialog with a true result, while Cancel
 * closes it with false.
 */
using System.Data;
using System.Windows;
using Core.Proxy;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RPT.ViewModels
{
    public class ReportVariableViewModel : NotificationObject
    {
        private int? _id;
        private string _name;
        private string _variable;
        private string _inputType;
        /// <summary>
        /// Holds the id and name rows loaded by Query, offered as the choices for InputDictionary.
        /// </summary>
        private DataTable _dictionaries;
        private string _defaultValue;
        private string _inputDictionary;
        private string _inputEnum;
        private bool _isDisplay;
        private bool _isEditable;
        private bool _isRequire;
        private string _memo;

        public int? Id
        {
            get { return _id; }
            set
            {
                _id = value;
                RaisePropertyChanged("Id");
            }
        }

        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                RaisePropertyChanged("Name");
            }
        }

        public string Variable
        {
            get { return _variable; }
            set
            {
                _variable = value;
                RaisePropertyChanged("Variable");
            }
        }

        public string InputType
        {
            get { return _inputType; }
            set
            {
                _inputType = value;
                RaisePropertyChanged("InputType");
                // IsDictionary and IsEnum have no setters, so bound views only refresh them
                // through these extra notifications when InputType changes.
                RaisePropertyChanged("IsDictionary");
                RaisePropertyChanged("IsEnum");

                // Runs after the notifications. For example, changing InputType from "Enum" to
                // "Dictionary" sets InputEnum to null and keeps InputDictionary, while any other
                // type clears both.
                if (!IsEnum)
                {
                    InputEnum = null;
                }

                if (!IsDictionary)
                {
                    InputDictionary = null;
                }
            }
        }

        public DataTable Dictionaries
        {
            get { return _dictionaries; }
            set
            {
                _dictionaries = value;
                RaisePropertyChanged("Dictionaries");
            }
        }

        public string DefaultValue
        {
            get { return _defaultValue; }
            set
            {
                _defaultValue = value;
                RaisePropertyChanged("DefaultValue");
            }
        }

        public string InputDictionary
        {
            get { return _inputDictionary; }
            set
            {
                _inputDictionary = value;
                RaisePropertyChanged("InputDictionary");
            }
        }

        public string InputEnum
        {
            get { return _inputEnum; }
            set
            {
                _inputEnum = value;
                RaisePropertyChanged("InputEnum");
            }
        }

        public bool IsDisplay
        {
            get { return _isDisplay; }
            set
            {
                _isDisplay = value;
                RaisePropertyChanged("IsDisplay");
            }
        }

        public bool IsEditable
        {
            get { return _isEditable; }
            set
            {
                _isEditable = value;
                RaisePropertyChanged("IsEditable");
            }
        }

        public bool IsRequire
        {
            get { return _isRequire; }
            set
            {
                _isRequire = value;
                RaisePropertyChanged("IsRequire");
            }
        }

        public string Memo
        {
            get { return _memo; }
            set
            {
                _memo = value;
                RaisePropertyChanged("Memo");
            }
        }

        public bool IsDictionary
        {
            // Equals here is an ordinal, case-sensitive match, so "dictionary" in lower case
            // yields false.
            get { return InputType != null && InputType.Equals("Dictionary"); }
        }

        public bool IsEnum
        {
            get { return InputType != null && InputType.Equals("Enum"); }
        }

        public ReportVariableViewModel()
        {
            SaveCommand = new DelegateCommand<Window>(Save);
            CancelCommand = new DelegateCommand<Window>(Cancel);
            QueryCommand = new DelegateCommand(Query);
            // Loads Dictionaries during construction so the list is ready when the view binds. If
            // the query fails, a message box appears while the object is still being built and
            // Dictionaries stays null.
            Query();
        }

        #region Command
        public DelegateCommand<Window> SaveCommand { get; private set; }
        public DelegateCommand<Window> CancelCommand { get; private set; }
        public DelegateCommand QueryCommand { get; private set; }
        #endregion
        #region Method
        /// <summary>
        /// Checks Name, Variable and InputType in that order and reports only the first empty one,
        /// leaving the dialog open. Setting DialogResult closes a window opened with ShowDialog,
        /// and the caller then reads the edited properties.
        /// </summary>
        public void Save(Window window)
        {
            if (string.IsNullOrEmpty(Name))
            {
                MessageBox.Show(Language.Get("Lang.Alert.Required", "Lang.Name"));
            }
            else if (string.IsNullOrEmpty(Variable))
            {
                MessageBox.Show(Language.Get("Lang.Alert.Required", "Lang.VariableName"));
            }
            else if (string.IsNullOrEmpty(InputType))
            {
                MessageBox.Show(Language.Get("Lang.Alert.Required", "Lang.InputDataType"));
            }
            else
                window.DialogResult = true;
        }

        public void Cancel(Window window)
        {
            // Closes the dialog with a false result without clearing any edited values.
            window.DialogResult = false;
        }

        /// <summary>
        /// Also bound to QueryCommand so the list can be reloaded. On failure the exception text is
        /// shown and Dictionaries keeps its previous value, because the assignment is never
        /// reached.
        /// </summary>
        public void Query()
        {
            try
            {
                // Only the id and name columns are fetched, so bindings on Dictionaries can use
                // just these two.
                var sql = "select t.id,t.name from t_report_dictionary t";
                Dictionaries = DataRequest.Query(sql);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        #endregion
    }
}
