/*
 * Edits a list of report dictionary entries, each an id, a name and a SQL text, held as rows of
 * the DataTable in Data. Query fills Data from the database. Create inserts an unsaved row at the
 * top. Save posts the selected Row to an add or update endpoint, depending on whether it has an
 * id. Delete drops unsaved rows locally and posts a delete for saved ones. Run executes the
 * selected entry's SQL and shows the table in Result. Every command but Query and Refresh acts on
 * Row, and Create needs Data to be loaded by Query first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;

using Microsoft.Practices.Prism.ViewModel;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism;

using Core.Proxy;
using Core;
using System.Data;
using Newtonsoft.Json;
using Primary.Utils;

namespace Primary.ViewModels
{
    public class ReportDictionaryViewModel : NotificationObject
    {

        #region fields
        private int _selectedIndex;
        private DataTable _data;
        private DataTable _result;
        /// <summary>
        /// Currently selected entry; Run, Save and Delete read its ID, NAME and SQL cells.
        /// </summary>
        private DataRowView _row;
        public DelegateCommand QueryCommand { get; private set; }
        public DelegateCommand SelectedCommand { get; private set; }
        public DelegateCommand CreateCommand { get; private set; }
        public DelegateCommand SaveCommand { get; private set; }
        public DelegateCommand DeleteCommand { get; private set; }
        public DelegateCommand RefreshCommand { get; private set; }
        public DelegateCommand RunCommand { get; private set; }
        #endregion

        #region properties
        public int SelectedIndex
        {
            get { return _selectedIndex; }
            set { _selectedIndex = value; RaisePropertyChanged("SelectedIndex"); }
        }
        private DataTable ReportDataTable { get; set; }
        private DataTable ReportVariableDataTable { get; set; }

        public DataTable Data
        {
            get { return _data; }
            set { _data = value; RaisePropertyChanged("Data"); }
        }

        public DataTable Result
        {
            get { return _result; }
            set { _result = value; RaisePropertyChanged("Result"); }
        }
        public DataRowView Row
        {
            get { return _row; }
            set
            {
                _row = value; RaisePropertyChanged("Row");

            }
        }
        #endregion

        #region constructor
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
        #endregion

        #region functions

        /// <summary>
        /// Empties the rows of the current tables before replacing Data, so the previous run's
        /// output in Result disappears along with the old list.
        /// </summary>
        public void Query()
        {
            if (this.Data != null)
            {
                this.Data.Rows.Clear();
            }
            if (this.Result != null)
            {
                this.Result.Rows.Clear();
            }
            string sql = "select t.id,t.name,t.sql from t_report_dictionary t";
            // Other methods read these columns as ID, NAME and SQL; DataRow lookup by name falls
            // back to a case-insensitive match.
            this.Data = DataRequest.Query(sql);
        }

        /// <summary>
        /// Clears Result so output from one entry's run is not left showing against another
        /// selection.
        /// </summary>
        public void Selected()
        {
            if (this.Result != null)
            {
                this.Result.Rows.Clear();
            }
        }

        /// <summary>
        /// Does nothing when no row is selected or its SQL is empty; any exception from the query
        /// is shown as a message instead of propagating.
        /// </summary>
        public void Run()
        {
            try
            {
                if (Row != null)
                {
                    if (this.Result != null)
                    {
                        this.Result.Rows.Clear();
                    }

                    string sql = Converter.Convert<string>(Row["SQL"]);
                    if (!String.IsNullOrEmpty(sql))
                    {
                        DataTable dt = DataRequest.Query(sql);
                        // IndexOf returns -1 for a missing column. NAME is checked before VALUE,
                        // so a table lacking both reports only the name message, and Result stays
                        // as the cleared earlier table.
                        if (dt.Columns.IndexOf("NAME") < 0)
                        {
                            MessageBox.Show("Column 'name' require");
                            return;
                        }
                        if (dt.Columns.IndexOf("VALUE") < 0)
                        {
                            MessageBox.Show("Column 'value' require");
                            return;
                        }
                        this.Result = dt;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// The presence of an id picks the path: no id means the row came from Create and is added,
        /// otherwise it is updated.
        /// </summary>
        public void Save()
        {
            if (Row == null)
            {
                MessageBox.Show(Language.Get("Lang.PleaseSelectedOne"));
                return;
            }
            var m = new
            {
                id = Converter.Convert<int?>(Row["ID"]),
                name = Converter.Convert<string>(Row["NAME"]),
                sql = Converter.Convert<string>(Row["SQL"])
            };
            if (String.IsNullOrEmpty(m.name))
            {
                MessageBox.Show(Language.Get("Lang.Alert.Required", "Lang.Name"));
                return;
            }
            // Serializes to a JSON object with the properties id, name and sql.
            string json = JsonConvert.SerializeObject(m);
            if (!m.id.HasValue)
            {
                Result<int?> result = DataRequest.Post<int?>("/report/dictionary/add", json, 300000, true);
                if (result.Status == "success")
                {
                    Toast.Show(Language.Get("Lang.SaveSuccess"));
                    try
                    {
                        // Stores the id returned by the server in the row, so a second Save of the
                        // same row takes the update path instead of adding a duplicate.
                        this.Row.Row["ID"] = result.Data;
                        this.Row.Row["NAME"] = m.name;
                        this.Row.Row["SQL"] = m.sql;
                    }
                    catch (Exception)
                    {
                        // If the cells cannot be written back, the list is reloaded from the
                        // server so it still reflects what was saved.
                        this.Query();
                    }
                }
                else
                {
                    MessageBox.Show(Language.Get("Lang.SaveFailed") + " " + result.Message);
                }
            }
            else
            {
                Result<int?> result = DataRequest.Post<int?>("/report/dictionary/update", json, 300000, true);
                if (result.Status == "success")
                {
                    Toast.Show(Language.Get("Lang.SaveSuccess"));
                    try
                    {
                        this.Row.Row["NAME"] = m.name;
                        this.Row.Row["SQL"] = m.sql;
                    }
                    catch (Exception)
                    {
                        this.Query();
                    }
                }
                else
                {
                    MessageBox.Show(Language.Get("Lang.SaveFailed") + " " + result.Message);
                }
            }

        }

        /// <summary>
        /// The new row gets only a placeholder name; ID and SQL stay unset, so the first Save adds
        /// it. SelectedIndex 0 points at this row, since it is inserted at the top.
        /// </summary>
        public void Create()
        {
            DataRow row = this.Data.NewRow();
            row["NAME"] = Language.Get("Lang.NewItem");
            this.Data.Rows.InsertAt(row, 0);
            this.SelectedIndex = 0;
        }

        public void Delete()
        {
            if (this.Row == null)
            {
                return;
            }
            // A row without an id was never saved, so it is removed from Data without asking or
            // contacting the server.
            var id = Converter.Convert<int?>(this.Row["ID"]);
            if(!id.HasValue)
            {
                this.Data.Rows.Remove(this.Row.Row);
                return;
            }
            MessageBoxResult result = MessageBox.Show(Language.Get("Lang.Tips.ConfirmDelete"),
                Language.Get("Lang.Title.Alert"), MessageBoxButton.OKCancel, MessageBoxImage.Question);
            if (result == MessageBoxResult.OK)
            {
                // Serializes to a JSON object with the single property id.
                var m = new { id };
                string json = JsonConvert.SerializeObject(m);
                Result<int?> res = DataRequest.Post<int?>("/report/dictionary/delete", json, 300000, true);
                if (res.Status == "success")
                {
                    Toast.Show(Language.Get("Lang.DeleteSuccess"));
                    // On success the whole list is reloaded instead of removing the row locally,
                    // which also clears Result.
                    this.Query();
                }
                else
                {
                    MessageBox.Show(Language.Get("Lang.DeleteFailed") + " " + res.Message);
                }
            }
        }

        /// <summary>
        /// Same as Query: reloads the list and clears both tables' old rows.
        /// </summary>
        public void Refresh()
        {
            this.Query();
        }
        #endregion
    }
}
