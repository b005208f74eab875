/*
 * Window code-behind that only adds result properties: a single client's nullable Id, name and
 * DataRow, plus list forms for several clients. The constructor sets none of them, so each starts
 * null.
 */
using System.Collections.Generic;
using System.Data;
using System.Windows;

namespace Primary.Views.WIN
{
    /// <summary>
    /// ClientSelectWindow.xaml 的互動邏輯
    /// </summary>
    public partial class ClientSelectWindow : Window
    {
        public int? ClientId { get; set; }
        public string ClientName { get; set; }
        public DataRow ReturnRow { get; set; }
        public List<int?> MultipleClientId { get; set; }
        public List<string> MultipleClientName { get; set; }
        public List<DataRow> MultipleReturnRow { get; set; }

        public ClientSelectWindow()
        {
            InitializeComponent();
        }
    }
}
