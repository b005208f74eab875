/*
 * Drives an export dialog that writes rows of a DataTable to a spreadsheet or CSV file through
 * ExcelGrid. Browse asks for a target path with a save dialog, choosing xlsx or csv from
 * ExcelCheck and proposing a name built from Name and the current date, and stores that path in
 * LocalDirectory. Save then exports either the ticked rows (column IsSelected true) or, after a
 * confirmation, the whole table, using Columns as the header layout. Progress and errors are
 * reported through the SpeedOfProgress text rather than thrown, and Save needs Browse to have run
 * first or it stops with a message.
 */
using Core.Proxy;
using Export;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Microsoft.Win32;
using System;
using System.Data;
using System.Windows;

namespace Controls.ViewModels
{
    public class ExportViewModel : NotificationObject
    {
        public DataTable _dataSouce;
        public System.Collections.Generic.List<ExcelGridTextColumn> _columns;
        public string _name;
        public string _localDirectory;
        /// <summary>
        /// Starts as the localized not-started text; Save replaces it with the exporting, success
        /// or failure text, the last one followed by a colon and the exception message.
        /// </summary>
        public string _speedOfProgress = Language.Get("Lang.NotStarted");
        public bool _csvCheck;
        public bool _close = true;
        public bool _open = true;
        public bool _excelCheck = true;
        public DelegateCommand BrowseCommand { get; private set; }
        public DelegateCommand<Window> SaveCommand { get; set; }
        public DelegateCommand<Window> CancelCommand { get; set; }
        public DataTable DataSouce
        {
            get { return _dataSouce; }
            set
            {
                _dataSouce = value;
                RaisePropertyChanged("DataSouce");
            }
        }
        public System.Collections.Generic.List<ExcelGridTextColumn> Columns
        {
            get { return _columns; }
            set
            {
                _columns = value;
                RaisePropertyChanged("Columns");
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
        public string LocalDirectory
        {
            get { return _localDirectory; }
            set
            {
                _localDirectory = value;
                RaisePropertyChanged("LocalDirectory");
            }
        }
        public string SpeedOfProgress
        {
            get { return _speedOfProgress; }
            set
            {
                _speedOfProgress = value;
                RaisePropertyChanged("SpeedOfProgress");
            }
        }
        public bool CsvCheck
        {
            get { return _csvCheck; }
            set
            {
                _csvCheck = value;
                RaisePropertyChanged("CsvCheck");
            }
        }
        public bool Close
        {
            get { return _close; }
            set
            {
                _close = value;
                RaisePropertyChanged("Close");
            }
        }
        public bool Open
        {
            get { return _open; }
            set
            {
                _open = value;
                RaisePropertyChanged("Open");
            }
        }
        public bool ExcelCheck
        {
            get { return _excelCheck; }
            set
            {
                _excelCheck = value;
                RaisePropertyChanged("ExcelCheck");
            }
        }
        public ExportViewModel()
        {
            BrowseCommand = new DelegateCommand(Browse);
            SaveCommand = new DelegateCommand<Window>(Save);
            CancelCommand = new DelegateCommand<Window>(Cancel);
        }
        public void Save(Window win)
        {
            // A null or row-less source stops here with a message and leaves the status text
            // untouched.
            if (DataSouce == null || DataSouce.Rows.Count == 0)
            {
                MessageBox.Show(Language.Get("Lang.PleaseCheckTheSata"));
            }
            else
            {
                try
                {
                    // The filter needs a boolean column named IsSelected; if the table has none,
                    // Select throws and the catch below turns that into the failure status.
                    DataRow[] keepColumns = DataSouce.Select("IsSelected = True");//筛选被勾选的行
                    ExcelGrid excelGrid = new ExcelGrid();//给导出的EXCEL添加列头与数据
                    excelGrid.Columns.AddRange(Columns);
                    if (keepColumns.Length == 0)//判断是否有被筛选的行  0没有   
                    {
                        // Nothing is ticked, so the user is asked whether to export everything;
                        // choosing Cancel returns without touching the status or the window.
                        MessageBoxResult result = MessageBox.Show(Language.Get("Lang.ConfirmExportAll"), Language.Get("Lang.Title.Alert"), MessageBoxButton.OKCancel, MessageBoxImage.Question);
                        if (result == MessageBoxResult.OK)
                        {
                            SpeedOfProgress = Language.Get("Lang.ExportingPleaseWait");
                            excelGrid.ItemSource = DataSouce;
                        }
                        else
                        {
                            return;
                        }
                    }
                    else
                    {
                        // Clone gives an empty table with the same schema and CopyToDataTable
                        // appends the ticked rows into it, so with 10 rows of which 3 are ticked
                        // the grid receives a 3-row table and the source is left as it is.
                        excelGrid.ItemSource = DataSouce.Clone();
                        keepColumns.CopyToDataTable(excelGrid.ItemSource, LoadOption.OverwriteChanges);
                    }
                    // LocalDirectory holds the full file path chosen in Browse, not a folder.
                    if (!string.IsNullOrWhiteSpace(LocalDirectory))//文件另存为
                    {
                        SpeedOfProgress = Language.Get("Lang.ExportingPleaseWait");
                        excelGrid.ToExcel(LocalDirectory);
                        SpeedOfProgress = Language.Get("Lang.ExportSucces");
                        // The window is closed before the file is opened, so the exported file
                        // appears after the dialog is gone; the path is then handed to
                        // Process.Start to open it.
                        if (Close)
                        {
                            win.Close();
                        }
                        if (Open)
                        {
                            System.Diagnostics.Process.Start(LocalDirectory);
                        }
                    }
                    else
                    {
                        MessageBox.Show(Language.Get("Lang.PleaseSaveSelected"));
                        return;
                    }
                }
                catch (Exception ex)
                {
                    string ermessage = ex.Message;
                    SpeedOfProgress = Language.Get("Lang.ExportFailure") + ":" + ermessage;
                }
            }
        }
        public void Browse()
        {
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            // The filter and default extension follow ExcelCheck alone; when it is false the
            // dialog offers CSV.
            if (ExcelCheck)
            {
                saveFileDialog.Filter = "excel|*.xlsx";
                saveFileDialog.DefaultExt = "xlsx";
            }
            else
            {
                saveFileDialog.Filter = "CSV|*.csv";
                saveFileDialog.DefaultExt = "csv";
            }
            // The proposed file name is the date as yyyyMMdd, prefixed by Name and a hyphen when
            // Name has text, e.g. Name "Orders" gives "Orders-" followed by the eight digits.
            string Today = DateTime.Now.ToString("yyyyMMdd");
            if (!string.IsNullOrWhiteSpace(Name))
            {
                Today = Name + "-" + DateTime.Now.ToString("yyyyMMdd");
            }
            saveFileDialog.FileName = Today;
            var res = saveFileDialog.ShowDialog();
            // ShowDialog returns a nullable bool; only true, meaning the user confirmed, replaces
            // LocalDirectory, so cancelling keeps any earlier path.
            if (res == true)
            {
                LocalDirectory = saveFileDialog.FileName;
            }
        }
        /// <summary>
        /// Closes the dialog without setting DialogResult and without exporting anything.
        /// </summary>
        public void Cancel(System.Windows.Window win)
        {
            win.Close();
        }
    }
}
