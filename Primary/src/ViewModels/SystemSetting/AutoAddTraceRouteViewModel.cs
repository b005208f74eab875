/*
 * Edits the list of automatic trace-route rules, stored as one JSON array under key track.write in
 * t_config. Query turns each array element into a row of ACTION, AUTOADD, TRACESTATUS, TRACENAME
 * and TRACEALIAS. It then appends an unticked row for each known action that had no element, so
 * the grid lists every action from DynamicDataProvider. Track lets the user pick a tracking
 * configuration in TrackSelectedWindow and copies its status, name and alias into the current Row.
 * Save serializes all rows back to the same array shape and posts it to /config/update or
 * /config/add, depending on whether the key already exists, then reloads through Query.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using Primary.ViewModels.Service;
using Microsoft.Practices.Prism.Commands;
using System.Data;
using Primary.Data;
using ICSharpCode.AvalonEdit.Document;
using Primary.Models;
using Primary.Views.WIN;
using System.Speech.Synthesis;
namespace Primary.ViewModels.SystemSetting
{
    public class AutoAddTraceRouteViewModel : Microsoft.Practices.Prism.ViewModel.NotificationObject
    {
        #region 属性
        public int Id { get; set; }
        private DataTable _data;
        public DataTable Data
        {
            get { return this._data; }
            set
            {
                this._data = value;
                this.RaisePropertyChanged("Data");
            }
        }
        private DataRowView _row;
        public DataRowView Row
        {
            get { return this._row; }
            set
            {
                this._row = value;
                this.RaisePropertyChanged("Row");
                this.RaisePropertyChanged("Editable");
            }
        }
        /// <summary>
        /// Editing controls depend on a selected row; Row's setter also raises Editable, since this
        /// getter has no stored value of its own.
        /// </summary>
        public bool Editable { get { return this.Row != null; } }

        private List<StringEntry> _actions;
        public List<StringEntry> Actions
        {
            get { return _actions; }
            set
            {
                _actions = value;
                this.RaisePropertyChanged("Actions");
            }
        }
        private bool _isDropDownOpen;
        public bool IsDropDownOpen
        {
            get { return this._isDropDownOpen; }
            set
            {
                this._isDropDownOpen = value;
                this.RaisePropertyChanged("IsDropDownOpen");
            }
        }


        private bool _isEditable = true;
        public bool IsEditable
        {
            get { return _isEditable; }
            set
            {
                _isEditable = value;
                this.RaisePropertyChanged("IsEditable");
            }
        }
        #endregion

        public DelegateCommand QueryCommand { get; private set; }
        public DelegateCommand AddCommand { get; private set; }
        public DelegateCommand SaveCommand { get; private set; }
        public DelegateCommand TrackCommand { get; private set; }
        public DelegateCommand DeleteCommand { get; private set; }
        public DelegateCommand UpdateCommand { get; private set; }
        public DelegateCommand SelectActCommand { get; private set; }
        public DelegateCommand PriceSelectedCommand { get; private set; }
        public DelegateCommand ImportCommand { get; private set; }
        public DelegateCommand ExportCommand { get; private set; }
        public AutoAddTraceRouteViewModel()
        {
            // Action names come from DynamicDataProvider; Query uses them to add rows for actions
            // missing from the stored JSON.
            this.Actions = new DynamicDataProvider().Action;
            this.QueryCommand = new DelegateCommand(this.Query);
            this.SaveCommand = new DelegateCommand(this.Save);
            this.TrackCommand = new DelegateCommand(this.Track);
            this.SelectActCommand = new DelegateCommand(this.SelectAct);
            this.PriceSelectedCommand = new DelegateCommand(this.PriceSelect);
        }

        public void Query()
        {
            try
            {

                // Only the first matching row's VALUE is read; with no row the JSON text stays
                // empty.
                var dataTable = Core.Proxy.DataRequest.Query("SELECT * FROM t_config where key = 'track.write'", Utils.DataColumnUtils.IsSelectedDefaultFalse);
                string jsonstring = "";
                if (dataTable != null && dataTable.Rows.Count != 0)
                {
                    jsonstring = Core.Proxy.Converter.Convert<string>(dataTable.Rows[0]["VALUE"]);

                }
                var data = new DataTable();
                DataRow row= null;
                data.Columns.Add("ACTION", typeof(string));
                data.Columns.Add("AUTOADD", typeof(bool));
                // Added without a type, so the column is typed as string and values put in it are
                // stored as text.
                data.Columns.Add("TRACESTATUS");
                data.Columns.Add("TRACENAME", typeof(string));
                data.Columns.Add("TRACEALIAS", typeof(string));
                data.Columns.Add(Utils.DataColumnUtils.IsSelectedDefaultFalse);

                // The stored value must be a JSON array of objects with action, status,
                // trackingStatus, trackingName and trackingAlias; a value of another JSON type
                // makes the cast throw, which the catch reports.
                var jouts = (Newtonsoft.Json.Linq.JArray)Newtonsoft.Json.JsonConvert.DeserializeObject(jsonstring);
                if (jouts != null)
                {
                    foreach (var item in jouts)
                    {
                        row = data.NewRow();
                        row["ACTION"] = Core.Proxy.Converter.Convert<string>(item["action"]);
                        row["AUTOADD"] = Core.Proxy.Converter.Convert<bool>(item["status"]);
                        // The (int?) conversion of a JToken yields null, instead of throwing, when
                        // the element is missing or null.
                        row["TRACESTATUS"] = (int?)item["trackingStatus"];
                        row["TRACENAME"] = Core.Proxy.Converter.Convert<string>(item["trackingName"]);
                        row["TRACEALIAS"] = Core.Proxy.Converter.Convert<string>(item["trackingAlias"]);
                        data.Rows.Add(row);
                    }
                }
                // The fill-in is skipped when the row count already equals the number of actions;
                // e.g. with 4 actions and 3 stored elements, the loop below appends the one action
                // that has no row.
                if (data.Rows.Count != Actions.Count)
                {
                    foreach (var k in Actions)
                    {
                        // The action name is quoted into a DataTable filter expression, so only an
                        // equal ACTION value counts as present.
                        if ((data.Select("ACTION   =   '" + k.Name + "'")).Length.Equals(0))
                        {
                            row = data.NewRow();
                            row["ACTION"] =  Core.Proxy.Converter.Convert<string>(k.Name);
                            // New actions start with automatic adding off and no tracking values.
                            row["AUTOADD"] = false;
                            data.Rows.Add(row);
                        }
                    }
                }


                Data = data;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }

        public void Save()
        {
            // There is nothing to save when Query has not built a table or the table is empty.
            if (this.Data == null || this.Data.Rows.Count.Equals(0))
            {

                MessageBox.Show(Core.Proxy.Language.TryGet("Lang.CheckBeforeConfirm"));
                return;
            }


            var act = new List<object>();

            foreach (DataRow row in this.Data.Rows)
            {
                // Each row becomes an element with the property names Query reads, so a saved list
                // loads back the same way; AUTOADD goes out as an integer via Converter, while
                // Query reads it back as bool.
                act.Add(new
                {
                    action = Core.Proxy.Converter.Convert<string>(row["ACTION"]),
                    trackingStatus = row["TRACESTATUS"],
                    trackingName = Core.Proxy.Converter.Convert<string>(row["TRACENAME"]),
                    trackingAlias = Core.Proxy.Converter.Convert<string>(row["TRACEALIAS"]),
                    status = Core.Proxy.Converter.Convert<int>(row["AUTOADD"])
                });

            }


            var trackjson = Newtonsoft.Json.JsonConvert.SerializeObject(act);
            var dic = new { key = "track.write", value = trackjson.ToString() };
            var data = Newtonsoft.Json.JsonConvert.SerializeObject(dic);

            // The key is looked up again at save time to choose between update and add.
            var querysql = string.Format("SELECT * FROM t_config where key = 'track.write'", 1);
            var dataTable = Core.Proxy.DataRequest.Query(querysql, Utils.DataColumnUtils.IsSelectedDefaultFalse);
            if (dataTable.Rows.Count > 0)
            {
                // Only a Status of success counts. On success the grid is reloaded from the saved
                // value; otherwise the server's message follows the failure text and the grid
                // keeps its edits.
                var res = Core.Proxy.DataRequest.Post<int?>("/config/update", data, 300000, true);
                if (res.Status == "success")
                {
                    Utils.Toast.Show(Core.Proxy.Language.Get("Lang.SaveSuccess"));
                    this.Query();
                    return;
                }
                MessageBox.Show(Core.Proxy.Language.Get("Lang.SaveFailed") + res.Message);
            }
            else
            {
                var res = Core.Proxy.DataRequest.Post<int?>("/config/add", data, 300000, true);
                if (res.Status == "success")
                {
                    Utils.Toast.Show(Core.Proxy.Language.Get("Lang.SaveSuccess"));
                    this.Query();
                    return;
                }
                MessageBox.Show(Core.Proxy.Language.Get("Lang.SaveFailed") + res.Message);
            }

        }
      

        /// <summary>
        /// Needs a selected Row, because the picked values are written into it.
        /// </summary>
        public void Track()
        {
          
            TrackSelectedWindow w = new TrackSelectedWindow();
            var result = w.ShowDialog();
            if (result == true)
            {
               // The dialog's DataContext is the TrackSelectedViewModel whose OK stored the chosen
               // row in DataRow before setting DialogResult true.
               var i = (w.DataContext as LineSetting.ViewModels.WIN.TrackSelectedViewModel).DataRow;
               // TRACKING_STATUS is copied as is, while NAME and ALIAS go through ToString.
               this.Row["TRACESTATUS"] = i["TRACKING_STATUS"];
               this.Row["TRACENAME"] = i["NAME"].ToString();
               this.Row["TRACEALIAS"] = i["ALIAS"].ToString();
            }
        }
        private void SelectAct()
        {
        }
        public void PriceSelect()
        {
        }

        public void Cancel(System.Windows.Window window)
        {
            window.Close();
        }
    }
}
