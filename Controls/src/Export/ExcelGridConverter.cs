using System;

namespace Export
{
    /// <summary>
    /// Turns a cell's raw value into the value written to the file, such as a status code into
    /// its text.
    /// </summary>
    public class ExcelGridConverter
    {
        private readonly Func<object, object> _convert;

        public ExcelGridConverter(Func<object, object> convert)
        {
            _convert = convert;
        }

        public object Convert(object value)
        {
            return _convert == null ? value : _convert(value);
        }
    }
}
