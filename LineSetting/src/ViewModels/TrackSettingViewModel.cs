/*
 * View model for a screen that lists, searches, adds, edits, deletes and exports tracking
 * configuration rows. Every path that reads or changes data goes through the bindable DataTable
 * property: Query and Search replace it with a fresh query result, and Delete removes rows and
 * then swaps in a copy. Add and Update open a modal input window and run Query again only when the
 * dialog returns true. The constructor checks a permission, wires the commands and starts the
 * first load at once.
 */
using Core.Proxy;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Newtonsoft.Json;
using LineSetting.Utils;
using LineSetting.Views.CS;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;

namespace LineSetting.ViewModels
{
    /// <summary>
    /// 走件网络界面逻辑
    /// </summary>
    public class TrackSettingViewModel : NotificationObject
    {
        public DelegateCommand QueryCommand { get; private set; }

        public DelegateCommand AddCommand { get; private set; }

        public DelegateCommand DeleteCommand { get; private set; }

        public DelegateCommand UpdateCommand { get; private set; }

        public DelegateCommand ExportCommand { get; private set; }

        /// <summary>
        /// 快速查询动作
        /// </summary>
        public Action<string> SearchAction { get; set; }

        private bool _isDisplayM;

        /// <summary>
        /// Set once in the constructor from the "W_TrackingConfig" permission; TrackingConfigAuth
        /// carries the same answer as a visibility name.
        /// </summary>
        public bool IsDisplayM
        {
            get { return _isDisplayM; }
            set
            {
                _isDisplayM = value;
                RaisePropertyChanged("IsDisplayM");
            }
        }
        private string _trackingConfigAuth;

        /// <summary>
        /// Holds "Visible" or "Collapsed", the names of WPF Visibility values, so a view can bind
        /// element visibility to it.
        /// </summary>
        public string TrackingConfigAuth
        {
            get { return _trackingConfigAuth; }
            set
            {
                _trackingConfigAuth = value;
                RaisePropertyChanged("TrackingConfigAuth");
            }
        }

        private bool _isLoading = false;

        /// <summary>
        /// 是否正在加载值中，用于控制Loading窗体开什和关闭.
        /// </summary>
        public bool IsLoading
        {
            get { return _isLoading; }
            set
            {
                _isLoading = value;
                RaisePropertyChanged("IsLoading");
            }
        }
        private DataTable _dataTable;

        /// <summary>
        /// Every setter call raises a change notification, so assigning a new table refreshes bound
        /// grids; changing rows inside the same instance raises nothing here.
        /// </summary>
        public DataTable DataTable
        {
            get { return _dataTable; }
            set
            {
                _dataTable = value;
                RaisePropertyChanged("DataTable");
            }
        }

        private DataRowView _row;

        /// <summary>
        /// The row the user has picked in the grid; Update reads its "ID" column.
        /// </summary>
        public DataRowView Row
        {
            get { return _row; }
            set
            {
                _row = value;
                RaisePropertyChanged("Row");
            }
        }

        public TrackSettingViewModel()
        {
            // The permission is checked before the commands exist, so the visibility values are
            // set by the time the first load starts.
            IsDisplayM = UserPermition.HasPermition("W_TrackingConfig");
            if (IsDisplayM)
            {
                TrackingConfigAuth = "Visible";
            }
            else
            {
                TrackingConfigAuth = "Collapsed";
            }
            QueryCommand = new DelegateCommand(Query);
            DeleteCommand = new DelegateCommand(Delete);
            AddCommand = new DelegateCommand(Add);
            UpdateCommand = new DelegateCommand(Update);
            ExportCommand = new DelegateCommand(Export);
            SearchAction = new Action<string>(Search);
            // Starts the first background load as soon as the view model is created, so the grid
            // fills without user action.
            QueryCommand.Execute();
        }

        /// <summary>
        /// 快速查询
        /// </summary>
        /// <param name="str">以'%'为通配符的..</param>
        public void Search(string str)
        {
            // With empty or null input the filter is "where 1=1", which matches every row.
            string type = "";
            if (string.IsNullOrEmpty(str))
            {
                type = "where 1=1";
            }
            else
            {
                // The keyword is uppercased and each single quote is doubled before it goes into
                // the SQL literal. For example, O'k becomes O''K, giving like '%O''K%' for both
                // name and code.
                string keyword = str.ToUpper().Replace("'", "''");
                type = $"where t.name like '%{keyword}%' or t.code like '%{keyword}%'";
            }

            try
            {
                string sql = $@"
                                select
	                                t .id,
	                                t .code,
	                                t .name,
	                                t .alias,
	                                t .tracking_status
                                from
	                                t_tracking_config t {type}";
                // Unlike Query, this runs on the calling thread, has no row limit and no ordering.
                DataTable = DataRequest.Query(sql, DataColumnUtils.IsSelectedDefaultFalse);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        public void Query()
        {
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += (sender, e) =>
            {
                try
                {
                    // Clearing goes through the UI dispatcher because the table may be bound to
                    // the grid and DoWork runs on a worker thread.
                    Application.Current.Dispatcher.Invoke(new Action(() => DataTable?.Clear()));
                    IsLoading = true;
                    // The inner query sorts by create_date descending and the outer rownum filter
                    // keeps the first 5000 rows, so only the newest 5000 records are shown.
                    string sql = $@" select *
                                      from (select t.id, t.code, t.name, t.alias, t.tracking_status
                                              from t_tracking_config t
                                             where 1 = 1
                                             order by t.create_date desc)
                                     where rownum <= 5000";
                    DataTable = DataRequest.Query(sql, DataColumnUtils.IsSelectedDefaultFalse);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
            };
            worker.RunWorkerCompleted += (sender, e) =>
            {
                // Runs when DoWork ends, including after a caught exception, so the loading
                // indicator is always cleared.
                IsLoading = false; 
            };
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// 添加事件
        /// </summary>
        public void Add()
        {
            TrackSettingInputWindow win = new TrackSettingInputWindow();
            (win.DataContext as TrackSettingInputViewModel).Id = null;
            // ShowDialog returns true, false or null; only an explicit true triggers a reload.
            var ret = win.ShowDialog();
            if (ret == true)
            {
                Query();
            }
        }

        /// <summary>
        /// 修改走件网络编辑
        /// </summary>
        public void Update()
        {
            // Without a selected row there is no ID to edit, so the user is prompted and no window
            // opens.
            if (Row == null)
            {
                MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
                return;
            }
            // Converts the row's ID to a nullable int, which is handed to the input view model the
            // same way Add hands over null.
            int? id = Converter.Convert<int?>(Row.Row["ID"]);
            TrackSettingInputWindow win = new TrackSettingInputWindow();
            (win.DataContext as TrackSettingInputViewModel).Id = id;
            var ret = win.ShowDialog();
            if (ret == true)
            {
                Query();
            }
        }

        /// <summary>
        /// 删除走件网络设置
        /// </summary>
        public void Delete()
        {
            try
            {
                // Reads the checkbox column added by the query call. bool.Parse throws on text
                // other than True or False, and the catch below reports that.
                List<DataRow> rows = DataTable.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).ToList();
                if (rows.Count > 0)
                {
                    var ret = MessageBox.Show(Core.Proxy.Language.Get("Lang.Tips.ConfirmDelete"), Language.Get("Lang.Title.Alert"), MessageBoxButton.OKCancel, MessageBoxImage.Question);
                    if (ret == MessageBoxResult.OK)
                    {
                        List<object> json = new List<object>();
                        List<DataRow> deleteRows = new List<DataRow>();
                        foreach (var item in rows)
                        {
                            Dictionary<string, object> dicK = new Dictionary<string, object>();
                            // Each selected row becomes one {"id": n} object, so rows with IDs 3
                            // and 7 produce [{"id":3},{"id":7}].
                            dicK.Add("id", Converter.Convert<int>(item["ID"].ToString()));
                            json.Add(dicK);
                            deleteRows.Add(item);
                        }
                        string jsondata = JsonConvert.SerializeObject(json);
                        // All selected IDs go to the server in one request, so they succeed or
                        // fail as one result.
                        var result = DataRequest.Post<int?>("/tracking/deleteTrackingConfig", jsondata, 5 * 60 * 1000, true);

                        if (result.Status == "success")
                        {
                            Toast.Show(Language.Get("Lang.DeleteSuccess"));
                            foreach (var k in deleteRows)
                            {
                                // Local rows are removed only after the server reports success, so
                                // a failed delete leaves the grid unchanged.
                                DataTable.Rows.Remove(k);
                            }
                            // ToTable builds a new table instance, and assigning it raises the
                            // change notification that removing rows in place does not.
                            DataTable = DataTable.DefaultView.ToTable();
                        }
                        else
                        {
                            MessageBox.Show(Language.Get("Lang.DeleteFailed") + " " + result.Message);
                        }
                    }
                }
                else
                {
                    MessageBox.Show(Core.Proxy.Language.Get("Lang.PleaseCheckTheData"));
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        //导出数据
        /// <summary>
        /// 导出
        /// </summary>
        public void Export()
        {
            if (DataTable == null || DataTable.Rows.Count == 0)
            {
                MessageBox.Show(Core.Proxy.Language.Get("Lang.Tips.DataRequired"));
            }
            else
            {
                var columns = new List<Export.ExcelGridTextColumn>();
                // Each column pairs a localized header with a field name in the table; the four
                // listed fields are exported and the id column is not.
                columns.Add(new Export.ExcelGridTextColumn(Core.Proxy.Language.Get("Lang.TrackCode"), "CODE"));
                columns.Add(new Export.ExcelGridTextColumn(Core.Proxy.Language.Get("Lang.Name"), "NAME"));
                columns.Add(new Export.ExcelGridTextColumn(Core.Proxy.Language.Get("Lang.Alias"), "ALIAS"));
                columns.Add(new Export.ExcelGridTextColumn(Core.Proxy.Language.Get("Lang.TrackSate"), "TRACKING_STATUS"));


                Controls.ExportWindow win = new Controls.ExportWindow();
                (win.DataContext as Controls.ViewModels.ExportViewModel).DataSouce = DataTable;
                (win.DataContext as Controls.ViewModels.ExportViewModel).Columns = columns;
                (win.DataContext as Controls.ViewModels.ExportViewModel).Name = Language.Get("Lang.TrackSetting");
                // Show opens the export window without blocking, unlike the modal edit windows.
                win.Show();
            }
        }
    }
}
