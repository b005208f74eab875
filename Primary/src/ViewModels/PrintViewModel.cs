/*
 * Backs a print-options dialog. Query loads the names of labels of the given Type from t_label
 * into DataTable and exposes them through the Data view for a grid. The paper and order-source
 * booleans act as radio choices; OK turns them into the text codes PaperSize and OrderSource and
 * closes the window with a true dialog result, while Cancel only closes it. The Visi strings hold
 * Visibility names for bindings, and all four start as Collapsed.
 */
using Core.Proxy;
using Primary.Utils;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using System.Data;
using System.Windows;

namespace Primary.ViewModels
{
    public class PrintViewModel : NotificationObject
    {
        public DelegateCommand QueryCommand { get; private set; }
        public DelegateCommand<Window> OKCommand { get; private set; }
        public DelegateCommand<Window> CancelCommand { get; private set; }

        private string _lableName;
        private string _type;
        private DataTable _dataTable;
        private DataView _data;
        private int? _printNum;
        private string _paperSize = null;
        private string _orderSource = null;
        /// <summary>
        /// Stored as text so a binding to a Visibility property can convert them; nothing in this
        /// class changes them after construction.
        /// </summary>
        private string _paperSizeVisi = "Collapsed";
        private string _orderVisi = "Collapsed";
        private string _printTempleteVisi = "Collapsed";
        private string _printNumVisi = "Collapsed";
        /// <summary>
        /// These defaults select thermal paper and the ORDER_PER source, so an untouched dialog
        /// yields THERMAL_PAPER and ORDER_PER from OK.
        /// </summary>
        private bool _thermalPaper = true;
        private bool _a4 = false;
        private bool _orderPre = true;
        private bool _officialOrder = false;
        private bool _orderPreFirst = false;
        private bool _officialOrderFirst = false;
        public string PaperSizeVisi
        {
            get { return _paperSizeVisi; }
            set
            {
                _paperSizeVisi = value;
                RaisePropertyChanged("PaperSizeVisi");
            }
        }
        public string OrderVisi
        {
            get { return _orderVisi; }
            set
            {
                _orderVisi = value;
                RaisePropertyChanged("OrderVisi");
            }
        }
        public string PrintTempleteVisi
        {
            get { return _printTempleteVisi; }
            set
            {
                _printTempleteVisi = value;
                RaisePropertyChanged("PrintTempleteVisi");
            }
        }
        public string PrintNumVisi
        {
            get { return _printNumVisi; }
            set
            {
                _printNumVisi = value;
                RaisePropertyChanged("PrintNumVisi");
            }
        }
        public string LableName
        {
            get { return _lableName; }
            set
            {
                _lableName = value;
                RaisePropertyChanged("LableName");
            }
        }
        public string Type
        {
            get { return _type; }
            set
            {
                _type = value;
                RaisePropertyChanged("Type");
            }
        }
        public DataTable DataTable
        {
            get { return _dataTable; }
            set
            {
                _dataTable = value;
                RaisePropertyChanged("MyProperty");
            }
        }
        public DataView Data
        {
            get { return _data; }
            set
            {
                _data = value;
                RaisePropertyChanged("Data");
            }
        }
        public bool ThermalPaper
        {
            get { return _thermalPaper; }
            set
            {
                _thermalPaper = value;
                RaisePropertyChanged("ThermalPaper");
            }
        }
        public int? PrintNum
        {
            get { return _printNum; }
            set
            {
                _printNum = value;
                RaisePropertyChanged("PrintNum");
            }
        }
        public bool A4
        {
            get { return _a4; }
            set
            {
                _a4 = value;
                RaisePropertyChanged("A4");
            }
        }
        public bool OrderPre
        {
            get { return _orderPre; }
            set
            {
                _orderPre = value;
                RaisePropertyChanged("OrderPre");
            }
        }
        public bool OfficialOrder
        {
            get { return _officialOrder; }
            set
            {
                _officialOrder = value;
                RaisePropertyChanged("OfficialOrder");
            }
        }
        public bool OrderPreFirst
        {
            get { return _orderPreFirst; }
            set
            {
                _orderPreFirst = value;
                RaisePropertyChanged("OrderPreFirst");
            }
        }
        public bool OfficialOrderFirst
        {
            get { return _officialOrderFirst; }
            set
            {
                _officialOrderFirst = value;
                RaisePropertyChanged("OfficialOrderFirst");
            }
        }
        public PrintViewModel()
        {
            QueryCommand = new DelegateCommand(Query);
            OKCommand = new DelegateCommand<Window>(OK);
            CancelCommand = new DelegateCommand<Window>(Cancel);
        }
        public void Query()
        {
            // A null or empty Type skips the query and leaves the previous table and view in
            // place.
            if (!string.IsNullOrEmpty(Type))
            {
                try
                {
                    // Single quotes in Type are doubled so the value stays inside the SQL string
                    // literal, e.g. O'Neil becomes O''Neil.
                    string sql = string.Format("select name from t_label where type='{0}'", Type.Replace("'", "''"));
                    DataTable = DataRequest.Query(sql, DataColumnUtils.IsSelectedDefaultFalse);
                    // Data is a view over the same table, so ticks made in a grid bound to Data
                    // are stored in DataTable.
                    Data = DataTable.AsDataView();
                }
                catch (System.Exception ex)
                {
                    // If the query itself fails, neither DataTable nor Data is replaced and the
                    // error text is shown.
                    MessageBox.Show(ex.Message);
                }
            }
        }
        public void OK(Window win)
        {
            try
            {
                // Each flag is checked in turn and a later true flag overwrites an earlier one, so
                // with ThermalPaper and A4 both true PaperSize ends as A4_PAPER; with neither true
                // it keeps its previous value, null at first.
                if (ThermalPaper)
                {
                    PaperSize = "THERMAL_PAPER";
                }
                if (A4)
                {
                    PaperSize = "A4_PAPER";
                }
                if (OrderPre)
                {
                    OrderSource = "ORDER_PER";
                }
                if (OfficialOrder)
                {
                    OrderSource = "ORDER";
                }

                // The source follows the same last-wins order: OfficialOrderFirst beats
                // OrderPreFirst, which beats OfficialOrder, which beats OrderPre.
                if (OrderPreFirst)
                {
                    OrderSource = "ORDER_PER_FIRST";
                }
                if (OfficialOrderFirst)
                {
                    OrderSource = "ORDER_FIRST";
                }
                // Setting DialogResult on a window opened with ShowDialog closes it; on a window
                // not shown as a dialog WPF throws InvalidOperationException, which the catch
                // reports while PaperSize and OrderSource already hold the new codes.
                win.DialogResult = true;
                win.Close();
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        public void Cancel(Window win)
        {
            try
            {
                // The null-conditional call lets Cancel run without a window; no dialog result is
                // set, so a ShowDialog caller gets false.
                win?.Close();
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Only OK assigns this in the class; it holds one of the two paper codes or the initial
        /// null.
        /// </summary>
        public string PaperSize
        {
            get { return _paperSize; }
            set
            {
                _paperSize = value;
                RaisePropertyChanged("PaperSize");
            }
        }
        /// <summary>
        /// Only OK assigns this in the class; it holds one of four source codes or stays null.
        /// </summary>
        public string OrderSource
        {
            get { return _orderSource; }
            set
            {
                _orderSource = value;
                RaisePropertyChanged("OrderSource");
            }
        }
    }
}
