using System;

namespace Export
{
    /// <summary>
    /// One column of an export: the header written on the first row, the DataTable column (Field)
    /// whose values fill it, and an optional converter applied to each value.
    /// </summary>
    public class ExcelGridTextColumn
    {
        public ExcelGridTextColumn(string header, string field)
        {
            Header = header;
            Field = field;
        }

        public ExcelGridTextColumn(string header, string field, ExcelGridConverter converter)
            : this(header, field)
        {
            Converter = converter;
        }

        public ExcelGridTextColumn(string header, string field, Func<object, object> convert)
            : this(header, field, new ExcelGridConverter(convert))
        {
        }

        public string Header { get; set; }

        public string Field { get; set; }

        public ExcelGridConverter Converter { get; set; }
    }
}
