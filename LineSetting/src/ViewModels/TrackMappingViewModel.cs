/*
 * Drives the tracking-map list screen. It filters and loads up to 5000 rows of t_tracking_map in
 * the background, opens the input dialog for add or edit, deletes checked rows through the server,
 * narrows the network list, and hands the current table to an export window. Add and Update pass
 * an Id to TrackMappingInputViewModel and run Query again only when the dialog returns true.
 * Delete works on the IsSelected column in the query result and removes deleted rows locally
 * instead of querying again. SaveTrackNetwrok keeps the full network list, and DataTrackNetwrok
 * holds the filtered result.
 */
using System;
using LineSetting.Utils;
using System.Linq;
using Controls;
using System.Windows;
using System.ComponentModel;
using Core.Proxy;
using LineSetting.Data;
using System.Collections.Generic;
using System.Data;
using Export;
using LineSetting.Views.CS;
using Controls.ViewModels;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Newtonsoft.Json;

namespace LineSetting.ViewModels
{
    public class TrackMappingViewModel : NotificationObject
    {
        private bool _isLoading = false;
        private bool _isDisplayM;
        private string _manageAuth;
        /// <summary>
        /// Unfiltered network list; TrackNetwrok reads from it and never changes it.
        /// </summary>
        private DataTable _saveTrackNetwrok;
        /// <summary>
        /// Result of TrackNetwrok: either a filtered table or the same instance as SaveTrackNetwrok
        /// when no filter applies.
        /// </summary>
        private DataTable _dataTrackNetwrok;
        /// <summary>
        /// Current query result, replaced as a whole by Query and Delete and handed by reference to
        /// Export.
        /// </summary>
        private DataTable _dataTable;
        /// <summary>
        /// Currently selected row; Update reads ID from it and stops with a prompt when it is null.
        /// </summary>
        private DataRowView _row;
        private string _trackingNetwork;
        private string _trackingMappingExpression;

        #region Property

        public DelegateCommand QueryCommand { get; private set; }

        public DelegateCommand AddCommand { get; private set; }

        public DelegateCommand DeleteCommand { get; private set; }

        public DelegateCommand UpdateCommand { get; private set; }

        public DelegateCommand<string> SelectTrackNetwrokCommand { get; private set; }

        public DelegateCommand ExportCommand { get; private set; }
        public bool IsDisplayM
        {
            get
            {
                return this._isDisplayM;
            }
            set
            {
                this._isDisplayM = value;
                this.RaisePropertyChanged("IsDisplayM");
            }
        }

        public string TrackingMapAuth
        {
            get
            {
                return this._manageAuth;
            }
            set
            {
                this._manageAuth = value;
                this.RaisePropertyChanged("TrackingMapAuth");
            }
        }

        /// <summary>
        /// True while the background query runs: set at the start of DoWork and cleared in
        /// RunWorkerCompleted.
        /// </summary>
        public bool IsLoading
        {
            get => _isLoading;
            set
            {
                _isLoading = value;
                RaisePropertyChanged("IsLoading");
            }
        }

        public DataTable SaveTrackNetwrok
        {
            get
            {
                return _saveTrackNetwrok;
            }
            set
            {
                _saveTrackNetwrok = value;
                RaisePropertyChanged("SaveTrackNetwrok");
            }
        }
        public DataTable DataTrackNetwrok
        {
            get
            {
                return _dataTrackNetwrok;
            }
            set
            {
                _dataTrackNetwrok = value;
                RaisePropertyChanged("DataTrackNetwrok");
            }
        }

        public DataTable DataTable
        {
            get => _dataTable;
            set
            {
                _dataTable = value;
                RaisePropertyChanged("DataTable");
            }
        }

        public DataRowView Row
        {
            get => _row;
            set
            {
                _row = value;
                RaisePropertyChanged("Row");
            }
        }

        public string TrackingNetwork
        {
            get => _trackingNetwork;
            set
            {
                _trackingNetwork = value;
                RaisePropertyChanged("TrackingNetwork");
            }
        }

        public string TrackingMappingExpression
        {
            get => _trackingMappingExpression;
            set
            {
                _trackingMappingExpression = value;
                RaisePropertyChanged("TrackingMappingExpression");
            }
        }

        #endregion

        #region Init
        public TrackMappingViewModel()
        {
            IsDisplayM = UserPermition.HasPermition("W_TrackingMap");
            if (IsDisplayM)
                TrackingMapAuth = "Visible";
            else
                TrackingMapAuth = "Collapsed";

            QueryCommand = new DelegateCommand(Query);
            AddCommand = new DelegateCommand(Add);
            DeleteCommand = new DelegateCommand(Delete);
            UpdateCommand = new DelegateCommand(Update);
            SelectTrackNetwrokCommand = new DelegateCommand<string>(TrackNetwrok);
            ExportCommand = new DelegateCommand(Export);
            // Both start from ConnectedTrackNetwrok; SaveTrackNetwrok is the source TrackNetwrok
            // filters from, and DataTrackNetwrok receives its result.
            DataTrackNetwrok = new DynamicDataProvider().ConnectedTrackNetwrok;
            SaveTrackNetwrok = new DynamicDataProvider().ConnectedTrackNetwrok;
        }

        /// <summary>
        /// 根据找到的结果集查询具体的数据
        /// </summary>
        public void Query()
        {
            try
            {
                string option = "";
                // The network filter is added only for real text; blank input or the localized
                // "none" entry means all networks. Single quotes are doubled, so A'B becomes
                // 'A''B' inside the SQL literal.
                if (!string.IsNullOrWhiteSpace(TrackingNetwork) && TrackingNetwork != Language.Get("Lang.None"))
                {
                    option += " and t1.tracking_network = '" + TrackingNetwork.Replace("'", "''") + "'";
                }
                if (!string.IsNullOrEmpty(TrackingMappingExpression))
                {
                    // Substring match on the match expression: typing ABC gives like '%ABC%'.
                    // Quotes are doubled as above, while % and _ typed by the user keep their LIKE
                    // wildcard meaning.
                    option += string.Format("and t1.match_expression like '%{0}%'", TrackingMappingExpression.Replace("'", "''"));
                }
                // Sorts by create_date descending inside the subquery and applies rownum outside
                // it, so the newest 5000 rows are kept rather than 5000 in no set order.
                string sql = string.Format(@"
                           select * from
                              (
                            select t1.id,
                            t1.tracking_network,
                            t1.tracking_code,
                            t1.match_expression,
                            t1.variable_expression,
                            t1.local_info,
                            t1.standard_info,
                            t1.tracking_status,
                            t1.create_user,
                            t1.create_date,
                            t1.modify_user,
                            t1.modify_date,
                            t1.status
                       from t_tracking_map t1
                       where 1 = 1 {0} order by t1.create_date desc
                                            ) where rownum <= 5000 ", option);
                if (!string.IsNullOrEmpty(sql))
                {
                    // The query runs on a BackgroundWorker so the window stays responsive.
                    // RunWorkerAsync is called from the UI thread, so RunWorkerCompleted is raised
                    // back there and can assign the bound DataTable.
                    BackgroundWorker worker = new BackgroundWorker();
                    worker.DoWork += new DoWorkEventHandler((object sender, DoWorkEventArgs e) =>
                    {
                        try
                        {
                            // The bound table is cleared on the UI thread; the rest runs on the
                            // worker thread.
                            Application.Current.Dispatcher.Invoke(new Action(() => DataTable?.Clear()));
                            IsLoading = true;
                            // Two extra columns are added to the result, and Delete later reads an
                            // IsSelected column from this table. If this call throws, e.Result
                            // stays null and the completed handler sets DataTable to null.
                            DataTable dt = DataRequest.Query(sql, new DataColumn[] { DataColumnUtils.IsSelectedDefaultFalse, DataColumnUtils.MapResult }, true);
                            e.Result = dt;
                        }
                        catch (Exception ex) { MessageBox.Show(ex.Message); }
                    });
                    //工作完成
                    worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler((object sender, RunWorkerCompletedEventArgs e) =>
                    {
                        // Runs even when DoWork failed, so IsLoading is reset either way.
                        DataTable = (DataTable)e.Result;
                        IsLoading = false;
                    });
                    //开始异步执行
                    worker.RunWorkerAsync();
                }
            }
            catch (Exception ex) { MessageBox.Show(ex.Message); }
        }
        /// <summary>
        /// 弹出新增页面
        /// </summary>
        public void Add()
        {
            try
            {
                //弹出窗口
                TrackMappingInputWindow setting = new TrackMappingInputWindow();
                (setting.DataContext as TrackMappingInputViewModel).Id = null;
                //返回工作完成为true
                var rs = setting.ShowDialog();
                if (rs == true)
                {
                    Query();
                }
            }
            catch (Exception ex) { MessageBox.Show(ex.Message); }
        }
        /// <summary>
        /// 从弹出窗口获取需要更新的数据 更新后从新调用查询
        /// </summary>
        public void Update()
        {
            try
            {
                if (Row == null)
                {
                    MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
                    return;
                }
                // The row's ID goes to the input dialog, where a non-null Id selects the edit
                // path.
                int? id = Converter.Convert<int?>(Row.Row["ID"]);
                TrackMappingInputWindow setting = new TrackMappingInputWindow();
                (setting.DataContext as TrackMappingInputViewModel).Id = id;
                var rs = setting.ShowDialog();
                if (rs == true)
                {
                    Query();
                }
            }
            catch (Exception ex) { MessageBox.Show(ex.Message); }
        }
        /// <summary>
        /// 删除跟踪映射
        /// </summary>
        public void Delete()
        {
            try
            {
                if (DataTable == null)
                {
                    MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
                    return;
                }
                // Checked rows are those whose IsSelected value parses as true; bool.Parse accepts
                // the "True"/"False" text of a boolean column.
                var rows = DataTable.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).ToList();
                if (rows.Count > 0)
                {
                    MessageBoxResult result = MessageBox.Show(Language.Get("Lang.Tips.ConfirmDelete"), Language.Get("Lang.Title.Alert"), MessageBoxButton.OKCancel, MessageBoxImage.Question);
                    if (result == MessageBoxResult.OK)
                    {
                        // Both lists are filled in one pass. One becomes the request body, e.g.
                        // [{"id":5},{"id":9}]; the other keeps the DataRow objects to remove once
                        // the server confirms.
                        List<object> listRows = new List<object>();
                        List<DataRow> removeRows = new List<DataRow>();
                        foreach (DataRow da in rows)
                        {
                            Dictionary<string, object> dic = new Dictionary<string, object>();
                            dic.Add("id",Converter.Convert<int>( da["ID"].ToString()));
                            listRows.Add(dic);
                            removeRows.Add(da);
                        }
                        var json = JsonConvert.SerializeObject(listRows);
                        Result<int?> rs = DataRequest.Post<int?>("/tracking/deleteTrackingMap", json, 300000, true);
                        if (rs.Status == "success")
                        {
                            Toast.Show(Language.Get("Lang.DeleteSuccess"));
                            // Rows are removed locally only after success; on failure the table is
                            // left unchanged. ToTable then builds a new table instance that
                            // replaces the bound one.
                            foreach (DataRow da in removeRows)
                            {
                                DataTable.Rows.Remove(da);
                            }
                            DataTable = DataTable.DefaultView.ToTable();
                        }
                        else
                        {
                            MessageBox.Show(Language.Get("Lang.DeleteFailed") + " " + rs.Message);
                        }
                    }
                }
                else
                {
                    MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
                }
            }
            catch (Exception ex) { MessageBox.Show(ex.Message); }
        }

        /// <summary>
        /// Empty text or "none" brings back the full saved network list; other text shows the saved
        /// networks whose NAME contains it.
        /// </summary>
        public void TrackNetwrok(string key)
        {
            // An empty key or "none" assigns the same SaveTrackNetwrok instance, not a copy. Other
            // keys have their quotes doubled, so o'k becomes NAME like '%o''k%', and ToTable
            // returns a new table holding only the matches.
            if (string.IsNullOrEmpty(key) || key.Equals(Language.Get("Lang.None")))
            {
                DataTrackNetwrok = SaveTrackNetwrok;
            }
            else
                DataTrackNetwrok = new DataView(SaveTrackNetwrok, "NAME like '%" + key.Replace("'", "''") + "%'", null, DataViewRowState.CurrentRows).ToTable();
        }

        public void Export()
        {
            // Each column pairs a localized header with the DataTable column it reads; STATUS
            // values are passed through ResourceUtils.Status with "Default" as the first argument.
            List<ExcelGridTextColumn> columns = new List<ExcelGridTextColumn>();
            columns.Add(new ExcelGridTextColumn(Language.Get("Lang.TrackingNetwork"), "TRACKING_NETWORK"));
            columns.Add(new ExcelGridTextColumn(Language.Get("Lang.TrackMappingExpression"), "MATCH_EXPRESSION"));
            columns.Add(new ExcelGridTextColumn(Language.Get("Lang.TrackVariable"), "VARIABLE_EXPRESSION"));
            columns.Add(new ExcelGridTextColumn(Language.Get("Lang.TrackMappingResult"), "TRACKING_CODE"));
            columns.Add(new ExcelGridTextColumn(Language.Get("Lang.TrackMappingResultLocal"), "LOCAL_INFO"));
            columns.Add(new ExcelGridTextColumn(Language.Get("Lang.TrackMappingResultStandard"), "STANDARD_INFO"));
            columns.Add(new ExcelGridTextColumn(Language.Get("Lang.State"), "STATUS", (object value) => { return ResourceUtils.Status("Default", value); }));
            ExportWindow window = new ExportWindow();
            (window.DataContext as ExportViewModel).DataSouce = DataTable;
            (window.DataContext as ExportViewModel).Columns = columns;
            (window.DataContext as ExportViewModel).Name =  Language.Get("Lang.TrackMap");
            // Shown without ShowDialog, so Export returns at once while the export window stays
            // open.
            window.Show();
        }
        #endregion
    }
}
