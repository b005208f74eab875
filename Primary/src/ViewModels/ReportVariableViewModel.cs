/*
 * Holds the fields of one report variable for an edit dialog and loads the report dictionaries it
 * can refer to. The constructor runs Query at once, filling Dictionaries with id and name rows
 * from t_report_dictionary through DataRequest. InputType drives the computed IsDictionary and
 * IsEnum flags and clears whichever of InputEnum or InputDictionary no longer applies. Save checks
 * only that name, variable name and input type are filled and then closes the dialog with a true
 * result; it stores nothing itself, and Cancel closes it with false.
 */
using Core.Proxy;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Primary.Views.WIN;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;

namespace Primary.ViewModels
{
    public class ReportVariableViewModel : NotificationObject
    {
        /// <summary>
        /// Both commands receive the hosting window as their parameter so they can set its
        /// DialogResult.
        /// </summary>
        public DelegateCommand<Window> SaveCommand { get; private set; }
        public DelegateCommand<Window> CancelCommand { get; private set; }

        public DelegateCommand QueryCommand { get; private set; }

        private int? _id;
        public int? Id
        {
            get
            {
                return _id;
            }
            set
            {
                _id = value;
                RaisePropertyChanged("Id");
            }
        }

        private string _name;
        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
                RaisePropertyChanged("Name");
            }
        }

        private string _variable;
        public string Variable
        {
            get
            {
                return _variable;
            }
            set
            {
                _variable = value;
                RaisePropertyChanged("Variable");
            }
        }

        private string _inputType;
        public string InputType
        {
            get
            {
                return _inputType;
            }
            set
            {
                _inputType = value;
                RaisePropertyChanged("InputType");
                // IsDictionary and IsEnum are computed from InputType and have no setters, so
                // their change notice is raised here.
                RaisePropertyChanged("IsDictionary");
                RaisePropertyChanged("IsEnum");
                // Switching type clears the choice that no longer fits: going from "Enum" to
                // "Dictionary" nulls InputEnum but keeps InputDictionary, and any other type
                // clears both.
                if (!IsEnum)
                {
                    this.InputEnum = null;
                }
                if (!IsDictionary)
                {
                    this.InputDictionary = null;
                }
            }
        }

        /// <summary>
        /// Rows with the id and name columns chosen in Query; stays null until a query succeeds.
        /// </summary>
        private DataTable _dictionaries;
        public DataTable Dictionaries
        {
            get
            {
                return _dictionaries;
            }
            set
            {
                _dictionaries = value;
                RaisePropertyChanged("Dictionaries");
            }
        }

        private string _defaultValue;
        public string DefaultValue
        {
            get
            {
                return _defaultValue;
            }
            set
            {
                _defaultValue = value;
                RaisePropertyChanged("DefaultValue");
            }
        }

        private string _inputDictionary;
        public string InputDictionary
        {
            get
            {
                return _inputDictionary;
            }
            set
            {
                _inputDictionary = value;
                RaisePropertyChanged("InputDictionary");
            }
        }

        private string _inputEnum;
        public string InputEnum
        {
            get
            {
                return _inputEnum;
            }
            set
            {
                _inputEnum = value;
                RaisePropertyChanged("InputEnum");
            }
        }


        private bool _isDisplay;
        public bool IsDisplay
        {
            get
            {
                return _isDisplay;
            }
            set
            {
                _isDisplay = value;
                RaisePropertyChanged("IsDisplay");
            }
        }

        private bool _isEditable;
        public bool IsEditable
        {
            get
            {
                return _isEditable;
            }
            set
            {
                _isEditable = value;
                RaisePropertyChanged("IsEditable");
            }
        }

        private bool _isRequire;
        public bool IsRequire
        {
            get
            {
                return _isRequire;
            }
            set
            {
                _isRequire = value;
                RaisePropertyChanged("IsRequire");
            }
        }

        private string _memo;
        public string Memo
        {
            get
            {
                return _memo;
            }
            set
            {
                _memo = value;
                RaisePropertyChanged("Memo");
            }
        }


        public bool IsDictionary
        {
            get
            {
                // The match is exact and case-sensitive, so "dictionary" does not count.
                return InputType != null && InputType.Equals("Dictionary");
            }
        }

        public bool IsEnum
        {
            get
            {
                return InputType != null && InputType.Equals("Enum");
            }
        }

        public ReportVariableViewModel()
        {
            this.SaveCommand = new DelegateCommand<Window>(Save);
            this.CancelCommand = new DelegateCommand<Window>(Cancel);
            QueryCommand = new DelegateCommand(Query);

            // Dictionaries load at construction; if the query throws, a message is shown and
            // Dictionaries keeps its previous value.
            this.Query();
        }

        public void Save(Window window)
        {
            // The checks stop at the first empty field, so only one message shows at a time; each
            // passes the message key and the label key of the missing field. A value of spaces
            // alone passes, since IsNullOrEmpty does not trim.
            if (string.IsNullOrEmpty(this.Name))
            {
                MessageBox.Show(Language.Get("Lang.Alert.Required", "Lang.Name"));
                return;
            }
            else if (string.IsNullOrEmpty(this.Variable))
            {
                MessageBox.Show(Language.Get("Lang.Alert.Required", "Lang.VariableName"));
                return;
            }
            else if (string.IsNullOrEmpty(this.InputType))
            {
                MessageBox.Show(Language.Get("Lang.Alert.Required", "Lang.InputDataType"));
                return;
            }

            // Setting DialogResult closes the dialog; the property values stay on this object.
            window.DialogResult = true;
        }

        public void Cancel(Window window)
        {
            // A false result also closes a modal dialog, with no check on what was entered.
            window.DialogResult = false;
        }

        public void Query()
        {
            try
            {
                // A fixed statement with no parameters, returning every dictionary's id and name.
                string sql = "select t.id,t.name from t_report_dictionary t";
                this.Dictionaries = DataRequest.Query(sql);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }
}
