/*
 * Loads a grid of rows for a WPF view from a SQL template on a background worker and handles the
 * view's menu operations on that grid. Loaded sets up permissions and the query template, then
 * calls Query, which empties the bound table on the UI thread, runs the query off-thread and
 * assigns the result back on completion while toggling IsLoading. Menu reads the checked rows
 * through the IsSelected column. For "Del" it posts the checked IDs as JSON and, on success,
 * removes the same rows locally through DeleteRows.
 */
using Core.Proxy;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Newtonsoft.Json;
using Primary.Utils;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;

namespace Primary.ViewModels.BD
{
    class ReplenishmentWindowViewModel : NotificationObject
    {

        #region 菜单权限类
        /// <summary>
        /// Three Visibility flags the view binds to; each setter raises change notification so
        /// bound controls update as soon as a flag is assigned.
        /// </summary>
        public class MenuPermition : NotificationObject
        {
            private Visibility _addVisibleVisibility;
            public Visibility AddVisible
            {
                get { return _addVisibleVisibility; }
                set { _addVisibleVisibility = value; RaisePropertyChanged("AddVisible"); }
            }

            private Visibility _modVisibleVisibility;
            public Visibility ModVisible
            {
                get { return _modVisibleVisibility; }
                set { _modVisibleVisibility = value; RaisePropertyChanged("ModVisible"); }
            }

            private Visibility _delVisibleVisibility;
            public Visibility DelVisible
            {
                get { return _delVisibleVisibility; }
                set { _delVisibleVisibility = value; RaisePropertyChanged("DelVisible"); }
            }
        }
        #endregion




        #region 字段属性
        /// <summary>
        /// Composite format string with two slots, {0} for a where fragment and {1} for an ordering
        /// clause; it stays null until Loaded assigns it, and Query formats it.
        /// </summary>
        private string BaseSql;
        private DataTable _dataList;
        private DataRowView _row;
        private int? _selectedIndex;
        /// <summary>
        /// True only while the background query in Query is running; the worker's completion
        /// handler sets it back to false.
        /// </summary>
        private bool? _isLoading = false;
        /// <summary>
        /// Created up front so bindings to Permition.AddVisible and the others never see a null
        /// object before MenuInit runs.
        /// </summary>
        private MenuPermition _permition = new MenuPermition();
        #endregion


        #region 公开属性
        public DelegateCommand LoadedCommand { get; set; }
        public DelegateCommand UnLoadedCommand { get; set; }
        public DelegateCommand RefreshCommand { get; set; }
        public DelegateCommand RowDoubleClickCommand { get; set; }
        /// <summary>
        /// Exposed as a plain delegate rather than a command, so the view can call it directly with
        /// the search text.
        /// </summary>
        public Action<string> SearchAction { get; set; }
        public DelegateCommand<string> MenuCommand { get; set; }
        /// <summary>
        /// Replaced as a whole by Query's completion handler, while Menu and DeleteRows read and
        /// remove its rows in place, relying on its ID and IsSelected columns.
        /// </summary>
        public DataTable DataList
        {
            get
            {
                return this._dataList;
            }
            set
            {
                this._dataList = value;
                base.RaisePropertyChanged("DataList");
            }
        }
        public DataRowView Row
        {
            get
            {
                return this._row;
            }
            set
            {
                this._row = value;
                base.RaisePropertyChanged("Row");
            }
        }
        public int? SelectedIndex
        {
            get
            {
                return this._selectedIndex;
            }
            set
            {
                this._selectedIndex = value;
                base.RaisePropertyChanged("SelectedIndex");
            }
        }
        public bool? IsLoading
        {
            get
            {
                return this._isLoading;
            }
            set
            {
                this._isLoading = value;
                base.RaisePropertyChanged("IsLoading");
            }
        }
        public MenuPermition Permition
        {
            get
            {
                return this._permition;
            }
            set
            {
                this._permition = value;
                base.RaisePropertyChanged("Permition");
            }
        }
        #endregion


        #region 构造函数
        /// <summary>
        /// Only wires each command to its handler; nothing is loaded until the view fires
        /// LoadedCommand.
        /// </summary>
        public ReplenishmentWindowViewModel()
        {
            LoadedCommand = new DelegateCommand(this.Loaded);
            UnLoadedCommand = new DelegateCommand(this.UnLoaded);
            RefreshCommand = new DelegateCommand(this.Refresh);
            RowDoubleClickCommand = new DelegateCommand(this.RowDoubleClick);
            SearchAction = new Action<string>(this.Search);
            MenuCommand = new DelegateCommand<string>(Menu);
        }
        #endregion


        #region 方法
        /// <summary>
        /// The order matters: permissions are set first, then BaseSql, and only then Query, which
        /// formats BaseSql.
        /// </summary>
        private void Loaded()
        {
            //菜单权限初始化
            MenuInit();
            //基础Sql查询
            BaseSql = @"
                            select  ''id,''name from dual where 1=1  {0} {1}
                            ";
            this.Query();
        }
        private void UnLoaded()
        {
        }
        /// <summary>
        /// Each operation name is tested in its own if and compared case-sensitively with Equals,
        /// so a name matching none of them does nothing.
        /// </summary>
        private void Menu(string aOperType)
        {
            //菜单
            if (aOperType.Equals("Add"))
            {
                try
                {
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Exception:" + ex.Message);
                }
            }
            if (aOperType.Equals("Mod"))
            {
                // Collects the ID text of every row whose IsSelected value parses as true; when
                // DataList is null the ?. chain yields a null list, which the next check handles.
                List<string> selectedList = this.DataList?.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).Select(i => i["ID"].ToString()).ToList();
                // Exactly one checked row is required; zero rows and two or more rows both show
                // the same prompt.
                if (selectedList == null || selectedList.Count != 1)
                {
                    MessageBox.Show(Language.TryGet("Lang.PleaseSelectedOne"));
                    return;
                }
                try
                {
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Exception:" + ex.Message);
                }
            }
            if (aOperType.Equals("Del"))
            {
                // Same selection as for "Mod", but here any count of one or more rows is accepted.
                List<string> selectedList = this.DataList?.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).Select(i => i["ID"].ToString()).ToList();
                if (selectedList != null && selectedList.Count > 0)
                {
                    MessageBoxResult result1 = MessageBox.Show(Language.Get("Lang.Alert.ConfirmDeleteSelected", "Lang.Discount"),
                    Language.Get("Lang.Title.Alert"), MessageBoxButton.OKCancel, MessageBoxImage.Question);
                    if (result1 == MessageBoxResult.OK)
                    {
                        try
                        {
                            // Serializes to an object holding the ID strings, e.g.
                            // {"id":["3","7"]}, because the IDs were turned into text by ToString.
                            var paramList = new { id = selectedList };
                            string param = JsonConvert.SerializeObject(paramList);
                            var resutlt = DataRequest.Post<int?>("/XX/XX/XX", param, 300000);
                            if (resutlt.Status == "success")
                            {
                                Toast.Show(Language.Get("Lang.DeleteSuccess"));
                                // Rows are picked again from DataList by ID, since selectedList
                                // holds strings rather than rows; ToList materializes them before
                                // any removal so the table is not changed while it is being
                                // enumerated.
                                DeleteRows(this.DataList.AsEnumerable().Where(i => selectedList.Contains(i["ID"].ToString())).ToList());
                            }
                            else
                            {
                                MessageBox.Show(Language.Get("Lang.DeleteFailed") + " " + resutlt.Message);
                            }
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show("Exception:" + ex.Message);
                            // Leaves Menu at once; the DownloadTemplate and Import checks below
                            // would not match "Del" anyway.
                            return;
                        }
                    }
                }
                else
                {
                    // Reached when no row is checked or DataList is null.
                    MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
                }
            }
            if (aOperType.Equals("DownloadTemplate"))
            {
            }
            if (aOperType.Equals("Import"))
            {
            }
        }

        private void Refresh()
        {
        }
        public void Search(string str)
        {
        }
        private void RowDoubleClick()
        {
        }
        /// <summary>
        /// Fills BaseSql with an empty where fragment and " order by id"; the parameter list stays
        /// empty and is passed as an empty array.
        /// </summary>
        private void Query()
        {
            try
            {
                string where = "";
                List<object> parameters = new List<object>();
                //拼接sql
                string sql = string.Format(BaseSql, where, " order by id");
                if (!string.IsNullOrEmpty(sql))
                {
                    BackgroundWorker worker = new BackgroundWorker();
                    // DoWork runs on a pool thread, so clearing DataList is marshalled to the UI
                    // dispatcher with a synchronous Invoke, which empties the bound grid before
                    // the query starts.
                    worker.DoWork += delegate (object sender, DoWorkEventArgs e)
                    {
                        try
                        {
                            Application.Current.Dispatcher.Invoke(new Action(() => DataList?.Clear()));
                            IsLoading = true;
                            // Whatever is stored in e.Result is handed to the completion handler;
                            // if the query throws, e.Result is never set and the handler assigns
                            // null to DataList.
                            e.Result = DataRequest.Query(sql, parameters.ToArray(), DataColumnUtils.IsSelectedDefaultFalse);
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(ex.Message);
                        }
                    };
                    // Raised through the context that started the worker, so when Query runs on
                    // the UI thread the DataList assignment notifies the view from that thread.
                    worker.RunWorkerCompleted += delegate (object sender, RunWorkerCompletedEventArgs e)
                    {
                        DataList = (DataTable)e.Result;
                        IsLoading = false;
                    };
                    worker.RunWorkerAsync();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void RefreshRow(int? id)
        {
        }
        /// <summary>
        /// The argument is cast to List&lt;DataRow&gt; with as, so any other type gives null and
        /// the foreach throws a NullReferenceException.
        /// </summary>
        private void DeleteRows(object list)
        {
            foreach (DataRow dr in list as List<DataRow>)
            {
                DataList.Rows.Remove(dr);
            }
        }
        /// <summary>
        /// Single-row overload; Remove takes the row out of DataList's row collection.
        /// </summary>
        private void DeleteRows(DataRow dr)
        {
            DataList.Rows.Remove(dr);
        }
        private void MenuInit()
        {

        }
        #endregion
    }
}
