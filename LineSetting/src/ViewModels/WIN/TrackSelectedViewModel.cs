/*
 * Backs a dialog for picking one tracking configuration from t_tracking_config. Query loads the
 * newest rows, up to 5000, on a background worker and keeps the result twice: as the bound
 * DataTable and as SaveData. SelectTrack either puts SaveData back when the search box is blank or
 * queries again with a LIKE filter on code, name and alias. OK reads the row flagged IsSelected,
 * copies its status, name, alias and code into properties and keeps the row in DataRow. It then
 * closes the window with DialogResult true, so the opener can read DataRow from the DataContext.
 * Query must have completed before a blank search can restore anything.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Practices.Prism.Commands;
using LineSetting.Data;
using System.Data;
using System.ComponentModel;
using LineSetting.Models;
using System.Windows;

namespace LineSetting.ViewModels.WIN
{
    public class TrackSelectedViewModel : Microsoft.Practices.Prism.ViewModel.NotificationObject
    {
        #region 属性
        private string _localInfo;
        public string LocalInfo
        {
            get { return _localInfo; }
            set
            {
                _localInfo = value;
                this.RaisePropertyChanged("LocalInfo");
            }
        }
        private string _standardInfo;
        public string StandardInfo
        {
            get { return _standardInfo; }
            set
            {
                _standardInfo = value;
                this.RaisePropertyChanged("StandardInfo");
            }
        }
        private string _trackText;
        public string TrackText
        {
            get { return _trackText; }
            set
            {
                _trackText = value;
                this.RaisePropertyChanged("TrackText");
            }
        }
        private string _trackingStatus;
        public string TrackingStatus
        {
            get { return _trackingStatus; }
            set
            {
                _trackingStatus = value;
                this.RaisePropertyChanged("TrackingStatus");
            }
        }

        private string _track_code;
        public string Track_code
        {
            get { return _track_code; }
            set
            {
                _track_code = value;
                this.RaisePropertyChanged("Track_code");
            }
        }
        private string _trackingName;
        public string TrackingName
        {
            get { return _trackingName; }
            set
            {
                _trackingName = value;
                this.RaisePropertyChanged("TrackingName");
            }
        }
        #endregion

        #region 命令
        public DelegateCommand QueryCommand { get; private set; }
        public DelegateCommand<System.Windows.Window> OKCommand { get; private set; }
        public DelegateCommand<System.Windows.Window> CancelCommand { get; private set; }
        public DelegateCommand SelectTrackCommand { get; private set; }
        #endregion
        /// <summary>
        /// Row chosen in OK, read by the opener after ShowDialog returns true; it stays null until
        /// OK finds a selected row.
        /// </summary>
        private DataRow _dataRow;
        public DataRow DataRow
        {
            get { return _dataRow; }
            set
            {
                _dataRow = value;
                this.RaisePropertyChanged("DataRow");
            }
        }
        /// <summary>
        /// Unfiltered result of the last Query; SelectTrack puts it back into DataTable when the
        /// keyword is cleared, so a blank search does not hit the database.
        /// </summary>
        private DataTable _saveData;
        public DataTable SaveData
        {
            get { return _saveData; }
            set
            {
                _saveData = value;
                this.RaisePropertyChanged("SaveData");
            }
        }
        /// <summary>
        /// Rows the dialog shows and OK scans; each Query or SelectTrack replaces the whole table,
        /// so ticks made on an earlier table are not carried over.
        /// </summary>
        private DataTable _dataTable;
        public DataTable DataTable
        {
            get { return _dataTable; }
            set
            {
                _dataTable = value;
                this.RaisePropertyChanged("DataTable");
            }
        }
        public TrackSelectedViewModel()
        {
            this.QueryCommand = new DelegateCommand(this.Query);
            this.OKCommand = new DelegateCommand<System.Windows.Window>(this.OK);
            this.CancelCommand = new DelegateCommand<System.Windows.Window>(this.Cancel);
            this.SelectTrackCommand = new DelegateCommand(this.SelectTrack);
        }

        private void SelectTrack()
        {
            try
            {
              
                // A null or whitespace-only keyword means no filter: the cached full list is shown
                // again, which is null if Query has not completed yet.
                if (TrackText == null)
                {
                    this.DataTable = this.SaveData;
                    return;
                }
                else if (string.IsNullOrWhiteSpace(TrackText.ToString().Trim()))
                {
                    this.DataTable = this.SaveData;
                    return;
                }

                // Single quotes are doubled so a keyword such as O'Brien stays inside the SQL
                // string literal; the same text then goes into all three LIKE patterns, each
                // wrapped in % for a substring match.
                var keyWord = this.TrackText.Replace("'", "''");
                var wordCondition = string.Format("and t .code like '%{0}%' or t .name like '%{1}%' or t .alias like '%{2}%'", keyWord, keyWord, keyWord);
                // The inner select orders by create_date descending and the outer rownum filter
                // then caps the result at 5000 rows, so the newest configurations come first.
                var sql = string.Format(@"select * from
                                            (
                                select
	                                t .id,
	                                t .code,
	                                t .name,
	                                t .alias,
	                                t .tracking_status
                                from
	                                t_tracking_config t
                             where 1 = 1 {0} order by t.create_date desc
                                            ) where rownum <= 5000 ", wordCondition);
                // Unlike Query, this runs on the calling thread, so the dialog waits for the
                // search result.
                this.DataTable = Core.Proxy.DataRequest.Query(sql, Utils.DataColumnUtils.IsSelectedDefaultFalse);


            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        public void Query()
        {
            try
            {

                var sql = @"select * from
                                            (
                                select
	                                t .id,
	                                t .code,
	                                t .name,
	                                t .alias,
	                                t .tracking_status
                                from
	                                t_tracking_config t
                             where 1 = 1 order by t.create_date desc
                                            ) where rownum <= 5000 ";
                if (!string.IsNullOrEmpty(sql))
                {

                    // The database call runs off the UI thread; its result is handed over through
                    // e.Result and assigned in RunWorkerCompleted.
                    BackgroundWorker backgroundWorker = new BackgroundWorker();
                    backgroundWorker.DoWork += (sender, e) =>
                    {
                        try
                        {
                            // Clears the grid while the query runs.
                            this.DataTable = null;
                            var dataTable = Core.Proxy.DataRequest.Query(sql, Utils.DataColumnUtils.IsSelectedDefaultFalse);
                            e.Result = dataTable;
                        }
                        catch (Exception ex)
                        {
                            // If the query throws, the message is shown and e.Result stays null,
                            // so the completed handler sets both tables to null.
                            MessageBox.Show(ex.Message);
                        }

                    };
                    backgroundWorker.RunWorkerCompleted += (sender, e) =>
                    {
                        // Both properties receive the same DataTable instance, so ticks made in
                        // the grid are still present in SaveData when a blank search restores it.
                        DataTable = (DataTable)e.Result;
                        SaveData = (DataTable)e.Result;
                    };
                    backgroundWorker.RunWorkerAsync();

                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
       
        public void OK(System.Windows.Window win)
        {
            try
            {
              
                // bool.Parse expects the IsSelected cell to read True or False; any other text,
                // including the empty string from DBNull, throws and lands in the catch below.
                var data = DataTable.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString()));
                if (data != null && data.Any())
                {
                    // Every selected row overwrites the same properties, so with several ticks the
                    // last one in table order wins, e.g. rows 2 and 5 ticked leaves row 5 in
                    // DataRow.
                    foreach (var i in data)
                    {
                        TrackingStatus = Core.Proxy.Converter.Convert<string>(i["TRACKING_STATUS"]);
                        LocalInfo = Core.Proxy.Converter.Convert<string>(i["NAME"]);
                        StandardInfo = Core.Proxy.Converter.Convert<string>(i["ALIAS"]);
                        Track_code = Core.Proxy.Converter.Convert<string>(i["CODE"]);
                        DataRow = i;
                    }
                    // With a null window the values are still set, but nothing closes.
                    if (win != null)
                    {
                        win.DialogResult = true;
                        win.Close();
                    }
                }else
                {
                    // Nothing ticked: the window stays open and the properties keep their earlier
                    // values.
                    MessageBox.Show(Core.Proxy.Language.Get("Lang.PleaseCheckTheData"));
                    return;
                }             

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }
        public void Cancel(System.Windows.Window win)
        {
            try
            {
                // Closes without setting DialogResult, so ShowDialog on the opener does not return
                // true and DataRow is not read.
                if (win != null)
                {
                    win.Close();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        #region 属性

        private DataRowView _row;
        public DataRowView Row
        {
            get { return this._row; }
            set
            {
                this._row = value;
                this.RaisePropertyChanged("Row");

            }
        }
        private Dictionary<string, object> _data = new Dictionary<string, object>();
        public Dictionary<string, object> Data
        {
            get { return this._data; }
            set
            {
                this._data = value;
                this.RaisePropertyChanged("Data");
            }
        }

        #endregion
    }
}
