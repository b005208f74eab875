/*
 * Drives a country list page. The constructor sets the add, update and delete button visibility
 * from user permissions and runs a first Query. Query builds a parameterised SQL filter from
 * CnName, EnName and Code and loads up to 5000 rows into DataTable on a BackgroundWorker, with
 * IsLoading set around the load. Add and Update open the same add window, passing a null Id or the
 * selected Row's ID, and re-query when the dialog returns true. Delete gathers the IDs of rows
 * flagged IsSelected, asks for confirmation, posts the IDs as a JSON array and re-queries on
 * success.
 */
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Core.Proxy;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows;
using System.Data;
using Primary.Models;
using Primary.Utils;
using Primary.Views.Sys;
using System.ComponentModel;

namespace Primary.ViewModels.Sys
{
    class CountryManagementListPageViewModel : NotificationObject
    {
        /// <summary>
        /// These three fields hold VisibilityModel strings for the add, update and delete buttons.
        /// </summary>
        private string _isHiddenAddCommand;
        private string _isHiddenUpdateCommand;
        private string _isHiddenDeleteCommand;
        // 显示 初始化
        private bool _isLoading;
        private string _cnName;
        private string _enName;
        private string _code;
        private DataTable _dataTable;
        /// <summary>
        /// The currently selected grid row; Update reads its ID.
        /// </summary>
        private DataRowView _row;

        public DelegateCommand QueryCommand { get; private set; }
        public DelegateCommand AddCommand { get; private set; }
        public DelegateCommand UpdateCommand { get; private set; }
        public DelegateCommand DeleteCommand { get; private set; }
        public DelegateCommand MouseDoubleClickModifyCommand { get; private set; }

        public CountryManagementListPageViewModel()
        {
            // Each button starts collapsed and becomes visible only when its matching permission
            // check passes.
            IsHiddenAddCommand = VisibilityModel.COLLAPSED;
            IsHiddenUpdateCommand = VisibilityModel.COLLAPSED;
            IsHiddenDeleteCommand = VisibilityModel.COLLAPSED;

            if (UserPermition.HasPermition(Language.TryGet("Lang.RolePermissionsSetting.AddCountry")))
            {
                IsHiddenAddCommand = VisibilityModel.VISIBLE;
            }
            if (UserPermition.HasPermition(Language.TryGet("Lang.RolePermissionsSetting.UpdateCountry")))
            {
                IsHiddenUpdateCommand = VisibilityModel.VISIBLE;
            }
            if (UserPermition.HasPermition(Language.TryGet("Lang.RolePermissionsSetting.DeleteCountry")))
            {
                IsHiddenDeleteCommand = VisibilityModel.VISIBLE;
            }

            this.QueryCommand = new DelegateCommand(Query);
            this.AddCommand = new DelegateCommand(Add);
            this.UpdateCommand = new DelegateCommand(Update);
            this.DeleteCommand = new DelegateCommand(Delete);
            // A double click runs the same Update as the button, so it also needs a selected Row.
            this.MouseDoubleClickModifyCommand = new DelegateCommand(Update);
            // The list loads once, as soon as the page is created.
            Query();
        }

        // 用户权限
        public string IsHiddenAddCommand
        {
            get { return this._isHiddenAddCommand; }
            set { this._isHiddenAddCommand = value; RaisePropertyChanged("IsHiddenAddCommand"); }
        }
        public string IsHiddenUpdateCommand
        {
            get { return this._isHiddenUpdateCommand; }
            set { this._isHiddenUpdateCommand = value; RaisePropertyChanged("IsHiddenUpdateCommand"); }
        }
        public string IsHiddenDeleteCommand
        {
            get { return this._isHiddenDeleteCommand; }
            set { this._isHiddenDeleteCommand = value; RaisePropertyChanged("IsHiddenDeleteCommand"); }
        }

        /// <summary>
        /// 数据查询，进度条绑定
        /// </summary>
        public bool IsLoading
        {
            get { return this._isLoading; }
            set { this._isLoading = value; RaisePropertyChanged("IsLoading"); }
        }
        public string CnName
        {
            get { return this._cnName; }
            set { this._cnName = value; RaisePropertyChanged("CnName"); }
        }
        public string EnName
        {
            get { return this._enName; }
            set { this._enName = value; RaisePropertyChanged("EnName"); }
        }
        public string Code
        {
            get { return this._code; }
            set { this._code = value; RaisePropertyChanged("Code"); }
        }
        /// <summary>
        /// 表格数据
        /// </summary>
        public DataTable DataTable
        {
            get { return this._dataTable; }
            set { this._dataTable = value; RaisePropertyChanged("DataTable"); }
        }
        public DataRowView Row
        {
            get { return _row; }
            set { _row = value; RaisePropertyChanged("Row"); }
        }

        /// <summary>
        /// 查询
        /// </summary>
        public void Query()
        {
            try
            {
                List<dynamic> parameters = new List<dynamic>();
                string sqlWhere = "";
                // Each filter adds its value and a clause with one ? placeholder in the same
                // order, which keeps parameters aligned with placeholders. For example, CnName "中"
                // and Code "cn" give two clauses and the parameters ["中", "cn"].
                if (!string.IsNullOrEmpty(this.CnName))
                {
                    parameters.Add(this.CnName);
                    // Wrapping the value as '%' || ? || '%' turns the like into a contains match.
                    sqlWhere += " and c.cname like '%' || ? ||'%' ";
                }
                if (!string.IsNullOrEmpty(this.EnName))
                {
                    parameters.Add(this.EnName);
                    sqlWhere += " and c.ename like '%' || ? || '%' ";
                }
                if (!string.IsNullOrEmpty(this.Code))
                {
                    parameters.Add(this.Code);
                    // Both sides are upper-cased, so the code search ignores case.
                    sqlWhere += " and upper(c.code) like upper('%' || ? || '%') ";
                }

                // The inner select sorts cname by nlssort pinyin order, and the outer rownum <=
                // 5000 then caps the already sorted rows.
                var sql = string.Format(@" select * from (select
                                            c.id,
                                            c.cname,
                                            c.ename,
                                            c.code from t_country c where 1=1  {0}
                                            order by nlssort(c.cname,'NLS_SORT=SCHINESE_PINYIN_M'))
                                            where rownum <= 5000 ", sqlWhere);

                if (!string.IsNullOrEmpty(sql))
                {
                    // The query runs on a BackgroundWorker so the page is not blocked while
                    // IsLoading drives the progress bar.
                    BackgroundWorker work = new BackgroundWorker();
                    work.DoWork += delegate (object sender, DoWorkEventArgs e)
                    {
                        try
                        {
                            // Clearing DataTable first empties the grid for the duration of the
                            // load.
                            this.DataTable = null;
                            this.IsLoading = true;
                            var dt = DataRequest.Query(sql, parameters.ToArray(), DataColumnUtils.IsSelectedDefaultFalse, true);
                            e.Result = dt;
                        }
                        catch (Exception ex)
                        {
                            // If the query throws, e.Result stays null, so the completed handler
                            // below sets DataTable to null.
                            MessageBox.Show(ex.Message);
                        }
                    };
                    work.RunWorkerCompleted += delegate (object sender, RunWorkerCompletedEventArgs e)
                    {
                        // The as-cast yields null when there is no result, which leaves the grid
                        // empty; IsLoading is reset in every case.
                        this.DataTable = e.Result as DataTable;
                        this.IsLoading = false;
                    };
                    work.RunWorkerAsync();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        public void Add()
        {
            try
            {
                CountryManagementAddWindow w = new CountryManagementAddWindow();
                CountryManagementAddWindowViewModel UVM = w.DataContext as CountryManagementAddWindowViewModel;
                // Add passes a null Id, where Update passes the selected row's ID into the same
                // window model.
                UVM.Id = null;
                // The list is refreshed only when the dialog reports true.
                if (w.ShowDialog() == true)
                {
                    Query();//查询并刷新列表
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        public void Update()
        {
            int? Id = null;
            if (Row != null)
            {
                // The row's ID is converted to int? before it is handed to the window model.
                Id = Converter.Convert<int?>(Row["ID"]);
                CountryManagementAddWindow w = new CountryManagementAddWindow();
                CountryManagementAddWindowViewModel UVM = w.DataContext as CountryManagementAddWindowViewModel;
                UVM.Id = Id;
                if (w.ShowDialog() == true)
                {
                    Query();//查询并刷新列表
                }
            }
            else
            {
                MessageBox.Show(Language.Get("Lang.PleaseCheckTheSata"));
            }
        }

        // 删除
        public void Delete()
        {
            try
            {
                //筛选需要删除的
                var list = DataTable.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).Select(i => i["ID"].ToString()).ToList();
                // The list holds the ID text of rows whose IsSelected column parses as true.
                // bool.Parse throws on any other text, and a null DataTable also throws; both go
                // to the outer catch, which shows the message.
                if (list.Count > 0)
                {
                    if (MessageBox.Show(Language.Get("Lang.ConfirmDeleteSelected", "Lang.Order"),
                        Language.Get("Lang.Title.Hint"), MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK)
                    {
                        //拼接上数组对象
                        List<long> listDelete = new List<long>();
                        foreach (var i in list)
                        {
                            // long.Parse throws on a non-numeric ID; the outer catch then shows
                            // the message and nothing is posted.
                            listDelete.Add(long.Parse(i.ToString()));
                        }
                        // The body is a JSON array of IDs, for example [3,7].
                        string param = JsonConvert.SerializeObject(listDelete);
                        var re = DataRequest.Post<int?>("/country/delete", param, 300000, true);
                        // Only "success" counts; reloading afterwards removes the deleted rows
                        // from the grid.
                        if (re.Status == "success")
                        {
                            MessageBox.Show(Language.Get("Lang.DeleteSuccess"));
                            Query();
                        }
                        else
                        {
                            MessageBox.Show(Language.Get("Lang.DeleteFailed") + " " + re.Message);
                        }
                    }
                }
                else
                {
                    MessageBox.Show(Language.Get("Lang.PleaseCheckTheSata"));
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }
}
