/*
 * Edits rows of a report dictionary table, where each row holds an ID, NAME and SQL query, and
 * runs a row's query to preview its NAME/VALUE output. Query loads all rows into Data. The view's
 * selected row arrives in Row, and Save, Delete and Run act on it. Save and Delete post JSON to
 * the server: Save writes returned values back into the row in place, while Delete reloads the
 * whole table. Create needs Data loaded first, because it adds a blank row to that table, and
 * Result holds only the last accepted run.
 */
using Core.Proxy;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Newtonsoft.Json;
using System;
using System.Data;
using System.Windows;

namespace RPT.ViewModels
{
    public class ReportDictionaryViewModel : NotificationObject
    {
        /// <summary>
        /// Index of the selected row in Data; Create sets it to 0 to select the row it inserts.
        /// </summary>
        private int _selectedIndex;
        
        private DataTable _data;
        private DataTable _result;
        private DataRowView _row;

        public DelegateCommand QueryCommand { get; private set; }
        public DelegateCommand SelectedCommand { get; private set; }
        public DelegateCommand CreateCommand { get; private set; }
        public DelegateCommand SaveCommand { get; private set; }
        public DelegateCommand DeleteCommand { get; private set; }
        public DelegateCommand RefreshCommand { get; private set; }
        public DelegateCommand RunCommand { get; private set; }

        public int SelectedIndex
        {
            get
            {
                return _selectedIndex;
            }
            set
            {
                _selectedIndex = value;
                RaisePropertyChanged("SelectedIndex");
            }
        }

        private DataTable ReportDataTable { get; set; }
        private DataTable ReportVariableDataTable { get; set; }

        public DataTable Data
        {
            get
            {
                return _data;
            }
            set
            {
                _data = value;
                RaisePropertyChanged("Data");
            }
        }
        public DataTable Result
        {
            get
            {
                return _result;
            }
            set
            {
                _result = value;
                RaisePropertyChanged("Result");
            }
        }
        public DataRowView Row
        {
            get
            {
                return _row;
            }
            set
            {
                _row = value;
                RaisePropertyChanged("Row");
            }
        }

        /// <summary>
        /// Each command wraps one public method with no can-execute check, so the view model never
        /// disables any of them.
        /// </summary>
        public ReportDictionaryViewModel()
        {
            QueryCommand = new DelegateCommand(Query);
            SelectedCommand = new DelegateCommand(Selected);
            CreateCommand = new DelegateCommand(Create);
            SaveCommand = new DelegateCommand(Save);
            DeleteCommand = new DelegateCommand(Delete);
            RefreshCommand = new DelegateCommand(Refresh);
            RunCommand = new DelegateCommand(Run);
        }

        /// <summary>
        /// Empties the old tables before replacing Data, so bound grids drop stale rows even if the
        /// query throws. Refresh, Delete after success and Save when writing back fails all reload
        /// through here.
        /// </summary>
        public void Query()
        {
            if (Data != null)
            {
                Data.Rows.Clear();
            }
            if (Result != null)
            {
                Result.Rows.Clear();
            }
            var sql = "select t.id,t.name,t.sql from t_report_dictionary t";
            Data = DataRequest.Query(sql);
        }

        /// <summary>
        /// Clears the previous run's output so it is not shown beside a different row.
        /// </summary>
        public void Selected()
        {
            if (Result != null)
            {
                Result.Rows.Clear();
            }
        }

        /// <summary>
        /// Runs the selected row's SQL only if it is non-empty, and keeps the result only if it has
        /// both NAME and VALUE columns; otherwise a message is shown and Result stays empty. Any
        /// exception from the query is shown as a message rather than thrown.
        /// </summary>
        public void Run()
        {
            try
            {
                if (Row != null)
                {
                    if (Result != null)
                    {
                        Result.Rows.Clear();
                    }
                    var sql = Converter.Convert<string>(Row["SQL"]);
                    if (!string.IsNullOrEmpty(sql))
                    {
                        var result = DataRequest.Query(sql);
                        // A query returning only NAME stops here, while one returning NAME, VALUE
                        // and extra columns is accepted.
                        if(result.Columns.IndexOf("NAME") < 0)
                        {
                            System.Windows.MessageBox.Show("Column 'name' require");
                            return;
                        }
                        if (result.Columns.IndexOf("VALUE") < 0)
                        {
                            System.Windows.MessageBox.Show("Column 'value' require");
                            return;
                        }
                        Result = result;
                    }
                }
            }
            catch(Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        /// <summary>
        /// Row values are read into an anonymous object, so the JSON body has the fields id, name
        /// and sql. A null ID means the row was never saved and goes to the add endpoint; otherwise
        /// it goes to update.
        /// </summary>
        public void Save()
        {
            if(Row == null)
            {
                System.Windows.MessageBox.Show(Language.Get("Lang.PleaseSelectedOne"));
            }
            else
            {
                var proe = new { id = Converter.Convert<int?>(Row["ID"]), name = Converter.Convert<string>(Row["NAME"]), sql = Converter.Convert<string>(Row["SQL"]) };
                // An empty or null name stops the save before any request is sent.
                if (string.IsNullOrEmpty(proe.name))
                {
                    System.Windows.MessageBox.Show(Language.Get("Lang.Alert.Required", "Lang.Name"));
                    return;
                }
                var data = JsonConvert.SerializeObject(proe);
                if (!proe.id.HasValue)
                {
                    var result = DataRequest.Post<int?>("/report/dictionary/add", data, 300000, true);
                    if (result.Status == "success")
                    {
                        Utils.Toast.Show(Language.Get("Lang.SaveSuccess"));
                        try
                        {
                            // The returned id is written into the row, so a second Save on the
                            // same row takes the update path. If writing back throws, the whole
                            // table is reloaded instead.
                            Row.Row["ID"] = result.Data;
                            Row.Row["NAME"] = proe.name;
                            Row.Row["SQL"] = proe.sql;
                        }
                        catch (Exception) { Query(); }
                    }
                    else
                    {
                        System.Windows.MessageBox.Show(Language.Get("Lang.SaveFailed") + " " + result.Message);
                    }
                }
                else
                {
                    var result = DataRequest.Post<int?>("/report/dictionary/update", data, 300000, true);
                    if (result.Status == "success")
                    {
                        Utils.Toast.Show(Language.Get("Lang.SaveSuccess"));
                        try
                        {
                            // ID is left as it is on update; only the edited fields are copied
                            // back.
                            Row.Row["NAME"] = proe.name;
                            Row.Row["SQL"] = proe.sql;
                        }
                        catch (Exception) { Query(); }
                    }
                    else
                    {
                        System.Windows.MessageBox.Show(Language.Get("Lang.SaveFailed") + " " + result.Message);
                    }
                }
            }
        }
        /// <summary>
        /// Needs Data from an earlier Query. The new row has a null ID, so Save treats it as an add
        /// and Delete removes it without a request.
        /// </summary>
        public void Create()
        {
            var row = Data.NewRow();
            row["NAME"] = Language.Get ("Lang.NewItem");
            Data.Rows.InsertAt(row, 0);
            SelectedIndex = 0;
        }
        /// <summary>
        /// A row with no ID exists only locally and is dropped from the table directly. A saved row
        /// is deleted on the server only after the user confirms with OK, and the table is then
        /// reloaded.
        /// </summary>
        public void Delete()
        {
            if (Row == null)
            {
                return;
            }
            var id = Converter.Convert<int?>(Row["ID"]);
            if (!id.HasValue)
            {
                Data.Rows.Remove(Row.Row);
            }
            else
            {
                var result = MessageBox.Show(Language.Get("Lang.Tips.ConfirmDelete"), Language.Get("Lang.Title.Alert"), MessageBoxButton.OKCancel, MessageBoxImage.Question);
                if (result == MessageBoxResult.OK)
                {
                    var pro = new { id = Converter.Convert<int?>(Row["ID"]) };
                    var data = JsonConvert.SerializeObject(pro);
                    var rt = DataRequest.Post<int?>("/report/dictionary/delete", data, 300000, true);
                    if (rt.Status == "success")
                    {
                        Utils.Toast.Show(Language.Get("Lang.DeleteSuccess"));
                        Query();
                    }
                    else
                    {
                        MessageBox.Show(Language.Get("Lang.DeleteFailed") + " " + rt.Message);
                    }
                }
            }
        }
        /// <summary>
        /// Same as Query.
        /// </summary>
        public void Refresh()
        {
            Query();
        }
    }
}
