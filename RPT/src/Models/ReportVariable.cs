/*
 * Holds one report input for binding, with a property for each field of its definition and one
 * value property for each kind of input. Each setter stores the value and raises PropertyChanged
 * under the property's name, with no validation and no equality check. Setting InputType does not
 * clear the value properties, so the ones that do not match the type keep what they held.
 */
using System;
using System.Collections.Generic;
using Microsoft.Practices.Prism.ViewModel;

namespace RPT.Models
{
    /// <summary>
    /// One input of a report being run. InputType (Dictionary, Enum, Date, Number, In, Text, or
    /// Button for the run button) says which of the *Value properties holds the user's input.
    /// </summary>
    public class ReportVariable : NotificationObject
    {
        private string _name;
        private string _variable;
        private string _inputType;
        private string _defaultValue;
        private bool _isDisplay;
        private bool _isEditable;
        private bool _isRequire;
        /// <summary>
        /// The entries offered for a Dictionary input. The chosen entry is kept separately in
        /// DictionaryValue, and nothing here checks that it is among them.
        /// </summary>
        private Dictionary<string, string> _inputDictionary;
        private string _dictionaryValue;
        /// <summary>
        /// The choices of an Enum input. EnumValue holds the pick, and nothing here checks that it
        /// is one of them.
        /// </summary>
        private string[] _inputEnum;
        private string _enumValue;
        /// <summary>
        /// Nullable so that no date chosen stays apart from any real date. NumberValue is nullable
        /// for the same reason, which keeps empty input apart from 0.
        /// </summary>
        private DateTime? _dateTimeValue;
        private decimal? _numberValue;
        private string _inValue;
        private string _textValue;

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

        /// <summary>
        /// A plain string, so a type outside the listed names is accepted here unchanged.
        /// </summary>
        public string InputType
        {
            get { return _inputType; }
            set
            {
                _inputType = value;
                RaisePropertyChanged("InputType");
            }
        }

        /// <summary>
        /// Always text, whatever InputType is, and this class does not copy it into any value
        /// property.
        /// </summary>
        public string DefaultValue
        {
            get { return _defaultValue; }
            set
            {
                _defaultValue = value;
                RaisePropertyChanged("DefaultValue");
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

        /// <summary>
        /// Only a flag: nothing in this class checks that a required input has a value.
        /// </summary>
        public bool IsRequire
        {
            get { return _isRequire; }
            set
            {
                _isRequire = value;
                RaisePropertyChanged("IsRequire");
            }
        }

        /// <summary>
        /// Value to display name of a Dictionary input.
        /// </summary>
        public Dictionary<string, string> InputDictionary
        {
            get { return _inputDictionary; }
            set
            {
                _inputDictionary = value;
                RaisePropertyChanged("InputDictionary");
            }
        }

        public string DictionaryValue
        {
            get { return _dictionaryValue; }
            set
            {
                _dictionaryValue = value;
                RaisePropertyChanged("DictionaryValue");
            }
        }

        public string[] InputEnum
        {
            get { return _inputEnum; }
            set
            {
                _inputEnum = value;
                RaisePropertyChanged("InputEnum");
            }
        }

        public string EnumValue
        {
            get { return _enumValue; }
            set
            {
                _enumValue = value;
                RaisePropertyChanged("EnumValue");
            }
        }

        public DateTime? DateTimeValue
        {
            get { return _dateTimeValue; }
            set
            {
                _dateTimeValue = value;
                RaisePropertyChanged("DateTimeValue");
            }
        }

        public decimal? NumberValue
        {
            get { return _numberValue; }
            set
            {
                _numberValue = value;
                RaisePropertyChanged("NumberValue");
            }
        }

        /// <summary>
        /// Comma-separated values of an In input.
        /// </summary>
        public string InValue
        {
            // The list stays one string, for example "1,2,3", and splitting it is left to whoever
            // reads it.
            get { return _inValue; }
            set
            {
                _inValue = value;
                RaisePropertyChanged("InValue");
            }
        }

        public string TextValue
        {
            get { return _textValue; }
            // As in every setter here, the event name must match the property name, or bindings
            // miss the change.
            set
            {
                _textValue = value;
                RaisePropertyChanged("TextValue");
            }
        }
    }
}
