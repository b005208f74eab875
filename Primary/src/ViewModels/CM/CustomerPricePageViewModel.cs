/*
 * Loads client price-plan assignments into a grid and handles add, edit and delete on them. Query
 * builds a filter and its parameter list, places them into the BaseSql template set in the
 * constructor, and runs the request on a BackgroundWorker; the completed handler then replaces
 * DataList. Menu dispatches on "Add", "Mod" and "Del". Add and Mod open CustomerPriceDetailWindow
 * and run Query again when it reports a save. Del posts the checked rows' ids and removes those
 * rows locally once the server succeeds. The Mod and Del paths read the IsSelected column that
 * Query adds to every row.
 */
using Core.Proxy;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Newtonsoft.Json;
using Primary.Utils;
using Primary.Views.CM;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace Primary.ViewModels.CM
{
    /// <summary>
    /// Lists clients' price-plan assignments, up to 5000 rows, and lets users add, edit or delete
    /// them.
    /// </summary>
    class CustomerPricePageViewModel : NotificationObject
    {
        #region 命令
        /// <summary>
        /// Bound to RowDoubleClick, which runs the same path as the "Mod" menu entry.
        /// </summary>
        public DelegateCommand RowDoubleClickCommand { get; set; }
        /// <summary>
        /// The parameter is compared with "Add", "Mod" and "Del" exactly; any other string matches
        /// none of them and does nothing.
        /// </summary>
        public DelegateCommand<string> MenuCommand { get; set; }
        public DelegateCommand QueryCommand { get; set; }
        #endregion
        #region 属性
        /// <summary>
        /// Format template with two placeholders, assigned once in the constructor and filled on
        /// every Query call.
        /// </summary>
        private string BaseSql;
        /// <summary>
        /// Empty or null adds no name condition to the query.
        /// </summary>
        private string _ClientName;
        public string ClientName
        {
            get { return _ClientName; }
            set
            {
                _ClientName = value;
                RaisePropertyChanged("ClientName");
            }
        }
        /// <summary>
        /// Empty or null adds no manager condition; otherwise it is a case-sensitive substring
        /// match on manager_name.
        /// </summary>
        private string _ManagerMent;
        public string ManagerMent
        {
            get { return _ManagerMent; }
            set
            {
                _ManagerMent = value;
                RaisePropertyChanged("ManagerMent");
            }
        }
        /// <summary>
        /// Holds the visibility of the add, edit and delete menu entries, for binding by the view.
        /// </summary>
        public class MenuPermition : Microsoft.Practices.Prism.ViewModel.NotificationObject
        {
            /// <summary>
            /// The three fields start at Visibility's default, Visible, so every menu entry shows
            /// until a value is assigned.
            /// </summary>
            private Visibility _addVisibleVisibility;
            private Visibility _modVisibleVisibility;
            private Visibility _delVisibleVisibility;
            public Visibility AddVisible
            {
                get { return _addVisibleVisibility; }
                set { _addVisibleVisibility = value; RaisePropertyChanged("AddVisible"); }
            }
            public Visibility ModVisible
            {
                get { return _modVisibleVisibility; }
                set { _modVisibleVisibility = value; RaisePropertyChanged("ModVisible"); }
            }
            public Visibility DelVisible
            {
                get { return _delVisibleVisibility; }
                set { _delVisibleVisibility = value; RaisePropertyChanged("DelVisible"); }
            }
        }
        /// <summary>
        /// Created at construction so bindings to Permition.AddVisible and the others resolve
        /// before anything replaces it.
        /// </summary>
        private MenuPermition _permition = new MenuPermition();
        public MenuPermition Permition
        {
            get { return _permition; }
            set
            {
                _permition = value;
                RaisePropertyChanged("Permition");
            }
        }
        private DataTable _dataList;
        public DataTable DataList
        {
            get { return _dataList; }
            set
            {
                _dataList = value;
                RaisePropertyChanged("DataList");
            }
        }
        private DataRowView _row;
        public DataRowView Row
        {
            get { return _row; }
            set
            {
                _row = value;
                RaisePropertyChanged("Row");
            }
        }

        /// <summary>
        /// Set to true from the worker thread inside DoWork and back to false in the completed
        /// handler.
        /// </summary>
        private bool? _isLoading = false;
        public bool? IsLoading
        {
            get { return _isLoading; }
            set
            {
                _isLoading = value;
                RaisePropertyChanged("IsLoading");
            }
        }
        #endregion
        public CustomerPricePageViewModel()
        {
            RowDoubleClickCommand = new DelegateCommand(RowDoubleClick);
            MenuCommand = new DelegateCommand<string>(Menu);
            QueryCommand = new DelegateCommand(Query);
            // {0} takes the filter conditions and {1} the row limit; results are sorted by client
            // name in pinyin order.
            this.BaseSql = @"select t.id,
                                       t.client_id,
                                       c.name client_name,
                                       t.express_model_id,
                                       m.name emname,
                                       t.price_id,
                                       p.name  price_name,
                                       t.create_user,
                                       t.create_date,
                                       t.modify_user,
                                       t.modify_date,
                                       c.manager_name,
                                       t.status,
                                       t.memo
                                  from T_CLIENT_PRICE t 
                                  left join t_express_model m 
                                    on t.express_model_id = m.id 
                                  left join t_client c 
                                    on t.client_id = c.id
                                    left join t_price p 
                                    on t.price_id = p.id
                                 where 1 = 1
                                 {0} {1} order by nlssort(c.name,'NLS_SORT=SCHINESE_PINYIN_M')";

        }
        private void Query()
        {
            var curVersion = FileVersionInfo.GetVersionInfo(Assembly.GetEntryAssembly().Location).ProductVersion;
            try
            {
                var where = "";
                var parameters = new List<Object>();
                // Each condition appends its '?' placeholder and pushes its value in the same
                // order, so the placeholders and values stay aligned.
                if (!string.IsNullOrEmpty(ClientName))
                {
                    where += string.Format(@"and upper(c.name)  like '%'||?||'%'");
                    parameters.Add(ClientName.ToUpper());
                }
                if (!string.IsNullOrEmpty(ManagerMent))
                {
                    where += string.Format(@"and c.manager_name like'%'||?||'%'");
                    parameters.Add(ManagerMent);
                }
                //市场业务员只能查看自已的
                var haspermition = UserPermition.HasPermition("R_ClientPrice");
                // With the permission, a name filter "ab", and a manager filter "x", the
                // parameters become ["AB", "x", Environmental.Name], matching the three
                // placeholders in order.
                if (haspermition == true)
                {
                    where += string.Format(@"and c.manager_name={0} ", "?");
                    parameters.Add(Environmental.Name);
                }
                // The row limit is checked before the sort is applied, so the list holds up to
                // 5000 rows that are not always the first 5000 by name.
                var sql = string.Format(BaseSql, where, " and rownum <= 5000");
                if (!string.IsNullOrEmpty(sql))
                {
                    var worker = new BackgroundWorker();
                    worker.DoWork += (sender, e) =>
                    {
                        try
                        {
                            // Clearing the old rows at the start keeps the grid from showing stale
                            // data while the new rows load.
                            Application.Current.Dispatcher.Invoke(new Action(() => DataList?.Clear()));
                            // Set after the grid is cleared, so the loading state covers only the
                            // request itself.
                            IsLoading = true;
                            // Every returned row gets an IsSelected column set to false, which is
                            // the column that the Mod and Del paths parse as a bool.
                            var dt = Core.Proxy.DataRequest.Query(sql, parameters.ToArray(), DataColumnUtils.IsSelectedDefaultFalse, true);
                            e.Result = dt;
                        }
                        catch (Exception exp)
                        {
                            // After this message, e.Result stays unset, so the completed handler
                            // receives null.
                            MessageBox.Show(exp.Message);
                        }
                    };
                    worker.RunWorkerCompleted += (sender, e) =>
                    {
                        // If the query failed, e.Result is null and the grid is cleared, unlike
                        // the subscription screen, which keeps its old rows.
                        DataList = e.Result as DataTable;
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

        private void Menu(string aOperType)
        {
            // The detail window opens with no client preset.
            if (aOperType.Equals("Add"))
            {
                //新增明细信息头记录操作
                try
                {
                    var win = new CustomerPriceDetailWindow();
                    win.ShowDialog();
                    // DialogResult is read after ShowDialog returns; null and false both skip the
                    // reload.
                    bool? haveSave = win.DialogResult;
                    // The list is reloaded only when the detail window reports a save.
                    if (haveSave != null && haveSave == true)
                    {
                        Query();
                    }
                }
                catch (Exception err)
                {
                    MessageBox.Show("Exception:" + err.Message);
                }
            }
            // Editing needs exactly one checked row.
            if (aOperType.Equals("Mod"))
            {
                //修改操作,弹出修改画面
                List<string> clientIdlist = DataList?.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).Select(i => i["ID"].ToString()).ToList();
                // A null DataList gives a null list, so zero checked rows, several checked rows,
                // and no loaded data all show the same prompt and stop.
                if (clientIdlist == null || clientIdlist.Count != 1)
                {
                    MessageBox.Show(Core.Proxy.Language.TryGet("Lang.PleaseSelectedOne"));
                    return;
                }
                try
                {
                    // The client is read from the checked row.
                    var checkedRow = DataList.AsEnumerable().First(i => bool.Parse(i["IsSelected"].ToString()));
                    var detWin = new CustomerPriceDetailWindow();
                    (detWin.DataContext as CustomerPriceDetailWindowViewModel).ClientId = Core.Proxy.Converter.Convert<int?>(checkedRow["CLIENT_ID"]);
                    (detWin.DataContext as CustomerPriceDetailWindowViewModel).ClientName =Core.Proxy.Converter.Convert<string>(checkedRow["CLIENT_NAME"]);
                    detWin.ShowDialog();
                    var result = detWin.DialogResult;
                    // A successful save reloads the whole list rather than updating one row.
                    if (result == true)
                    {
                        Query();
                    }
                }
                catch (Exception err)
                {
                    MessageBox.Show("Exception:" + err.Message);
                }
            }
            // Deletion works on every checked row, not just one.
            if (aOperType.Equals("Del"))
            {
                //删除操作
                var lsrows = DataList?.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).ToList();
                // A null DataList or no checked rows falls through to the prompt asking the user
                // to check data.
                if (lsrows != null && lsrows.Count > 0)
                {
                    var resultmsg = MessageBox.Show(Language.Get("Lang.Alert.ConfirmDeleteSelected", "Lang.CustomerSpecialPrice"), Language.Get("Lang.Title.Alert"), MessageBoxButton.OKCancel, MessageBoxImage.Question);
                    if (resultmsg == MessageBoxResult.OK)
                    {
                        try
                        {
                            var listParam = new List<int>();
                            var dr_sel = new List<DataRow>();
                            foreach (DataRow dr in lsrows)
                            {
                                // ID values are converted to int for the payload; the same DataRow
                                // objects are kept so they can be removed from the table later.
                                listParam.Add(Core.Proxy.Converter.Convert<int>(dr["ID"].ToString()));
                                dr_sel.Add(dr);
                            }
                            // The ids are sent as {"all":[...]}, which differs from the array of
                            // id objects the subscription screen sends.
                            var json = new { all = listParam };
                            // For example, checked rows with IDs 3 and 7 serialize to
                            // {"all":[3,7]}.
                            String aStrParam = JsonConvert.SerializeObject(json);
                            // Runs on the calling thread with a 300000 ms timeout, so the screen
                            // waits for the reply.
                            Result<int?> results = Core.Proxy.DataRequest.Post<int?>("/client/price/delete", aStrParam, 300000);
                            if (results.Status == "success")
                            {
                                Toast.Show(Language.Get("Lang.DeleteSuccess"));
                                // Grid rows are removed only after the server confirms the delete.
                                foreach (DataRow dr in dr_sel)
                                {
                                    DataList.Rows.Remove(dr);
                                }
                                // The remaining rows are copied into a new table and assigned
                                // again so the bound grid refreshes. Unlike the subscription
                                // screen, this screen keeps no row count to update.
                                DataList = DataList.DefaultView.ToTable();
                            }
                            else
                            {
                                // The server's message is appended to the localized failure text,
                                // and the grid is left unchanged.
                                MessageBox.Show(Language.Get("Lang.DeleteFailed") + " " + results.Message);
                            }

                        }
                        catch (Exception err)
                        {
                            // A failure while building the ids or posting also leaves every grid
                            // row in place.
                            MessageBox.Show("Exception:" + err.Message);
                            return;
                        }

                    }

                }
                else
                {
                    MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
                }
            }
        }
        #region 命令执行方法

        /// <summary>
        /// A double-click opens the same edit flow as the Mod menu entry, including the check for
        /// exactly one checked row.
        /// </summary>
        private void RowDoubleClick()
        {
            Menu("Mod");
        }
        #endregion
    }
}
