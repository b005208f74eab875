/*
 * Backs a multi-select window for connected track networks with a keyword filter. Two tables are
 * read from DynamicDataProvider: SaveData keeps the full list and DataTable holds the rows
 * currently shown. Filtering runs on a BackgroundWorker, first copying the ticks from the shown
 * rows into SaveData by Name and then rebuilding DataTable from the SaveData rows whose Name
 * contains KeyWords, so ticks survive a change of filter. OK joins the names of the ticked shown
 * rows into Result and closes the window with a true dialog result.
 */
using Core.Proxy;
using LineSetting.Data;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;

namespace LineSetting.ViewModels
{
    public class TrackNetworkSelectWindowViewModel : NotificationObject
    {
        public DelegateCommand FilterCommand { get; private set; }
        public DelegateCommand<Window> OKCommand { get; private set; }
        public DelegateCommand<Window> CancelCommand { get; private set; }

        private string _keyWords;
        private DataTable _dataTable;
        private DataTable _saveData;
        private DataRow _row;
        private string _result;
        public string KeyWords
        {
            get { return _keyWords; }
            set
            {
                _keyWords = value;
                RaisePropertyChanged("KeyWords");
            }
        }
        public Dictionary<string, object> Data
        {
            get { return _data; }
            set
            {
                _data = value;
                RaisePropertyChanged("Data");
            }
        }
        private Dictionary<string, object> _data = new Dictionary<string, object>();
        public TrackNetworkSelectWindowViewModel()
        {
            OKCommand = new DelegateCommand<Window>(OK);
            CancelCommand = new DelegateCommand<Window>(Cancel);
            // The filter command is bound to Loaded, so every filter request repeats the whole
            // carry-ticks-and-rebuild pass.
            FilterCommand = new DelegateCommand(Loaded);
            DataTable = new DynamicDataProvider().ConnectedTrackNetwrok;
            SaveData = new DynamicDataProvider().ConnectedTrackNetwrok;
        }
        public Window Win { get; set; }
        public void Loaded()
        {
            BackgroundWorker backgroundWorker = new BackgroundWorker();
            backgroundWorker.DoWork += (object sender, DoWorkEventArgs e) => {
                try
                {
                    // Clone copies the schema only, so the filtered rows start with empty columns
                    // apart from Name, Website and IsSelected.
                    DataTable dataTable = DataTable.Clone();
                    // Carry the ticks made in the shown rows back into the full list.
                    foreach (DataRow shown in DataTable.Rows)
                    {
                        // Rows are matched by Name, so if two rows in SaveData share a name, both
                        // take the tick of the shown row.
                        foreach (DataRow saved in SaveData.AsEnumerable().Where(s => Equals(s["Name"], shown["Name"])))
                        {
                            saved["IsSelected"] = shown["IsSelected"];
                        }
                    }
                    // A null KeyWords is formatted as an empty string, giving "Name like '%%'",
                    // which matches every row that has a name.
                    string expression = string.Format("Name like '%{0}%'", KeyWords);
                    DataRow[] selecteddata = SaveData.Select(expression);
                    foreach (DataRow dr in selecteddata)
                    {
                        DataRow row = dataTable.NewRow();
                        // Only Name, Website and IsSelected are copied; any other column takes
                        // its default in the new row.
                        row["Name"] = dr["Name"];
                        row["Website"] = dr["Website"];
                        row["IsSelected"] = dr["IsSelected"];
                        dataTable.Rows.Add(row);
                    }
                    // The rebuilt table replaces the shown one, so the next filter pass reads its
                    // ticks from these new rows.
                    DataTable = dataTable;
                }
                catch (System.Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
            };
            // Nothing runs when the worker finishes; the new table reaches the view only through
            // the DataTable change notification.
            backgroundWorker.RunWorkerCompleted += (object sender, RunWorkerCompletedEventArgs e) => {
            };
            backgroundWorker.RunWorkerAsync();
        }
        public void OK(Window window)
        {
            // A row counts as ticked when its IsSelected value, turned into text, parses as true;
            // bool.Parse accepts "True" in any letter case.
            var data = DataTable.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).ToList();
            if (data != null)
            {
                List<string> list = new List<string>();
                foreach (var item in data)
                {
                    // The entry whose name equals the localized none text can be ticked but is
                    // never written to Result.
                    if (item["Name"].ToString() != Language.Get("Lang.None"))
                    {
                        list.Add(item["Name"].ToString());
                    }
                }
                // Ticked names "A", the none entry and "B" give "A,B"; nothing ticked gives an
                // empty string.
                Result = string.Join(",", list);
                // Result is set even without a window, so a caller passing null still gets the
                // joined names.
                if (window != null)
                {
                    window.DialogResult = true;
                    window.Close();
                }
                
            }
            else
            {
                MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
            }
        }
        public void Cancel(Window window)
        {
            if (window != null)
            {
                // A false DialogResult lets a ShowDialog caller tell cancel from OK; Result keeps
                // whatever it already held.
                window.DialogResult = false;
                window.Close();
            }              
        }
        public DataTable DataTable
        {
            get { return _dataTable; }
            set
            {
                _dataTable = value;
                RaisePropertyChanged("DataTable");
            }
        }
        public DataTable SaveData
        {
            get { return _saveData; }
            set
            {
                _saveData = value;
                RaisePropertyChanged("SaveData");
            }
        }
        public DataRow Row
        {
            get { return _row; }
            set
            {
                _row = value;
                RaisePropertyChanged("Row");
            }
        }
        public string Result
        {
            get { return _result; }
            set
            {
                _result = value;
                RaisePropertyChanged("Result");
            }
        }
    }
}
