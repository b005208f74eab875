using System;
using System.Collections.Generic;
using Microsoft.Practices.Prism.ViewModel;

namespace Primary.Models
{
    /// <summary>
    /// A report variable as ReportRunViewModel builds it: how it is entered (InputType, the key
    /// of the DataTemplate that Utils/ReportTemplateSelector picks), its choices and the value
    /// entered, which the view edits in place.
    /// </summary>
    public class ReportVariable : NotificationObject
    {
        private string _name;

        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                RaisePropertyChanged("Name");
            }
        }

        private string _variable;

        public string Variable
        {
            get { return _variable; }
            set
            {
                _variable = value;
                RaisePropertyChanged("Variable");
            }
        }

        private string _inputType;

        public string InputType
        {
            get { return _inputType; }
            set
            {
                _inputType = value;
                RaisePropertyChanged("InputType");
            }
        }

        private string _defaultValue;

        public string DefaultValue
        {
            get { return _defaultValue; }
            set
            {
                _defaultValue = value;
                RaisePropertyChanged("DefaultValue");
            }
        }

        private bool _isDisplay;

        public bool IsDisplay
        {
            get { return _isDisplay; }
            set
            {
                _isDisplay = value;
                RaisePropertyChanged("IsDisplay");
            }
        }

        private bool _isEditable;

        public bool IsEditable
        {
            get { return _isEditable; }
            set
            {
                _isEditable = value;
                RaisePropertyChanged("IsEditable");
            }
        }

        private bool _isRequire;

        public bool IsRequire
        {
            get { return _isRequire; }
            set
            {
                _isRequire = value;
                RaisePropertyChanged("IsRequire");
            }
        }

        private Dictionary<string, string> _inputDictionary;

        public Dictionary<string, string> InputDictionary
        {
            get { return _inputDictionary; }
            set
            {
                _inputDictionary = value;
                RaisePropertyChanged("InputDictionary");
            }
        }

        private string _dictionaryValue;

        public string DictionaryValue
        {
            get { return _dictionaryValue; }
            set
            {
                _dictionaryValue = value;
                RaisePropertyChanged("DictionaryValue");
            }
        }

        private string[] _inputEnum;

        public string[] InputEnum
        {
            get { return _inputEnum; }
            set
            {
                _inputEnum = value;
                RaisePropertyChanged("InputEnum");
            }
        }

        private string _enumValue;

        public string EnumValue
        {
            get { return _enumValue; }
            set
            {
                _enumValue = value;
                RaisePropertyChanged("EnumValue");
            }
        }

        private DateTime? _dateTimeValue;

        public DateTime? DateTimeValue
        {
            get { return _dateTimeValue; }
            set
            {
                _dateTimeValue = value;
                RaisePropertyChanged("DateTimeValue");
            }
        }

        private decimal? _numberValue;

        public decimal? NumberValue
        {
            get { return _numberValue; }
            set
            {
                _numberValue = value;
                RaisePropertyChanged("NumberValue");
            }
        }

        private string _inValue;

        public string InValue
        {
            get { return _inValue; }
            set
            {
                _inValue = value;
                RaisePropertyChanged("InValue");
            }
        }

        private string _textValue;

        public string TextValue
        {
            get { return _textValue; }
            set
            {
                _textValue = value;
                RaisePropertyChanged("TextValue");
            }
        }
    }
}
