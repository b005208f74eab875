/*
 * Backs a tracking-configuration list screen. It loads rows from t_tracking_config into a
 * DataTable, keeps each row's IsSelected value in step with a tri-state select-all flag, and opens
 * dialogs for adding, editing and exporting. Query runs its SQL on a BackgroundWorker and swaps in
 * the new table when the worker finishes, while Search runs a filtered query on the calling
 * thread. Delete posts the checked IDs and then calls Query. Add and Update call Query again only
 * when their dialog returns true.
 */
using Controls.ViewModels;
using Core;
using Core.Proxy;
using Export;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Newtonsoft.Json;
using Primary.Utils;
using Primary.ViewModels.WIN;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows;
using Controls;

namespace Primary.ViewModels.Sys
{
    public class TrackSettingViewModel : NotificationObject
    {

        #region 指令

        public DelegateCommand AddCommand { get; private set; }
        public DelegateCommand DeleteCommand { get; private set; }
        public DelegateCommand QueryCommand { get; private set; }
        public DelegateCommand UpdateCommand { get; private set; }
        public DelegateCommand ExportCommand { get; private set; }
        /// <summary>
        /// Set to Search in the constructor, so whoever holds this delegate runs a filtered query
        /// with its text.
        /// </summary>
        public Action<string> SearchAction { get; set; }
        #endregion

        #region 属性

        private string _selectionFormat = "";
        public string SelectionFormat { get { return _selectionFormat; } set { _selectionFormat = value; RaisePropertyChanged("SelectionFormat"); } }
        private bool _isLoading = false;
        public bool IsLoading { get { return _isLoading; } set { _isLoading = value; RaisePropertyChanged("IsLoading"); } }
        private DataTable _dataTable;
        public DataTable DataTable { get { return _dataTable; } set { _dataTable = value; RaisePropertyChanged("DataTable"); } }
        private DataRowView _row;
        public DataRowView Row { get { return _row; } set { _row = value; RaisePropertyChanged("Row"); } }

        /// <summary>
        /// Null stands for a mixed selection. Setting true or false writes that value into every
        /// row's IsSelected, while setting null leaves the rows as they are.
        /// </summary>
        private bool? _IsSelectAll = false;
        public bool? IsSelectAll
        {
            get { return _IsSelectAll; }
            set
            {
                _IsSelectAll = value;
                if (_IsSelectAll.HasValue)
                {
                    if (DataTable != null)
                    {
                        foreach (DataRow item in DataTable.Rows)
                        {
                            item["IsSelected"] = value;
                        }
                    }
                }
                RaisePropertyChanged("IsSelectAll");
            }
        }

        private string _isHiddenAddCommand;
        public string IsHiddenAddCommand { get { return _isHiddenAddCommand; } set { _isHiddenAddCommand = value; RaisePropertyChanged("IsHiddenAddCommand"); } }
        private string _isHiddenUpdateCommand;
        public string IsHiddenUpdateCommand { get { return _isHiddenUpdateCommand; } set { _isHiddenUpdateCommand = value; RaisePropertyChanged("IsHiddenUpdateCommand"); } }
        private string _isHiddenDeleteCommand;
        public string IsHiddenDeleteCommand { get { return _isHiddenDeleteCommand; } set { _isHiddenDeleteCommand = value; RaisePropertyChanged("IsHiddenDeleteCommand"); } }
        #endregion

        public TrackSettingViewModel()
        {
            IsHiddenAddCommand = Models.VisibilityModel.COLLAPSED;
            IsHiddenUpdateCommand = Models.VisibilityModel.COLLAPSED;
            IsHiddenDeleteCommand = Models.VisibilityModel.COLLAPSED;
            SerializeUtils.Get<LoginSettingModel>();
            DeleteCommand = new DelegateCommand(Delete);
            QueryCommand = new DelegateCommand(Query);
            AddCommand = new DelegateCommand(Add);
            UpdateCommand = new DelegateCommand(Update);
            ExportCommand = new DelegateCommand(Export);
            SearchAction = new Action<string>(Search);
            // Runs last so that every command is assigned before the first load starts. The load
            // completes asynchronously, so DataTable may still be null right after construction.
            QueryCommand.Execute();
        }


        /// <summary>
        /// Brings IsSelectAll in line with the IsSelected value of the row whose ID matches id.
        /// Unchecking a row while the flag is true drops it to false, and checking one while the
        /// flag is false sets it to true only if no row is left unchecked. When the flag is null,
        /// neither branch applies.
        /// </summary>
        public void Select(string id)
        {
            for (int i = 0; i < DataTable.Rows.Count; i++)
            {
                if (DataTable.Rows[i]["ID"].ToString().Equals(id))
                {
                    // bool.Parse on the text means the column must hold True or False, and a
                    // DBNull value gives an empty string, which throws.
                    if (!bool.Parse(DataTable.Rows[i]["IsSelected"].ToString()))
                    {
                        if (IsSelectAll == true)
                        {
                            // The backing field is written directly because the setter would push
                            // false into every row and clear the other checks.
                            _IsSelectAll = false;
                            RaisePropertyChanged("IsSelectAll");
                        }
                    }
                    else
                    {
                        if (IsSelectAll == false)
                        {
                            for (int j = 0; j < DataTable.Rows.Count; j++)
                            {
                                // Example: with rows A and B, checking A while B is unchecked
                                // returns here and the flag stays false. Once B is checked too,
                                // the loop completes.
                                if (!bool.Parse(DataTable.Rows[j]["IsSelected"].ToString()))
                                {
                                    return;
                                }
                            }
                            // Going through the setter writes true into every row, which are all
                            // true already, and raises the notification.
                            IsSelectAll = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 查询
        /// </summary>
        public void Query()
        {
            try
            {
                var backgroundworder = new System.ComponentModel.BackgroundWorker();
                backgroundworder.DoWork += (sender, e) =>
                {
                    try
                    {
                        IsLoading = true;
                        // rownum is applied outside the ordered subquery, so the cap keeps the
                        // 5000 newest rows by create_date rather than an unordered 5000.
                        var sql = $@" select *
                                      from (select t.id, t.code, t.name, t.alias, t.tracking_status
                                              from t_tracking_config t
                                             where 1 = 1
                                             order by t.create_date desc)
                                     where rownum <= 5000";
                        // The loaded table has to carry the IsSelected column, because
                        // IsSelectAll, Select and Delete all read it.
                        var table = DataRequest.Query(sql, DataColumnUtils.IsSelectedDefaultFalse);
                        e.Result = table;
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message);
                    }
                };
                backgroundworder.RunWorkerCompleted += (sender, e) =>
                {
                    // RunWorkerCompleted runs back on the thread that started the worker, so the
                    // bound table is swapped there. If the query threw, e.Result stays null and
                    // this sets DataTable to null.
                    DataTable = e.Result as DataTable;
                    IsLoading = false;
                };
                backgroundworder.RunWorkerAsync();
            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// 删除
        /// </summary>
        public void Delete()
        {
            try
            {
                // Deletion acts on the checked rows, not on the current Row, and each ID string is
                // converted back to int for the request.
                var ids = (from i in DataTable.AsEnumerable()
                           where bool.Parse(i["IsSelected"].ToString())
                           select i["ID"].ToString()).ToList();

                if (ids.Count > 0)
                {
                    if (MessageBox.Show(Language.Get("Lang.Tips.ConfirmDelete"), Language.Get("Lang.Title.Alert"), MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK)
                    {
                        List<object> dataList = new List<object>();
                        foreach (var item in ids)
                        {
                            Dictionary<string, object> data = new Dictionary<string, object>();
                            data.Add("id", item.ToString().Convert<int>());
                            dataList.Add(data);
                        }
                        // The body is a JSON array of objects, so IDs 3 and 7 become
                        // [{"id":3},{"id":7}].
                        string txt = JsonConvert.SerializeObject(dataList);
                        var obj = DataRequest.Post<int?>("/tracking/deleteTrackingConfig", txt, 300000, true);
                        if (obj.Status == "success")
                        {
                            MessageBox.Show(Language.Get("Lang.DeleteSuccess"));
                            // On success, the whole list is reloaded instead of removing rows
                            // locally.
                            Query();
                        }
                        else
                        {
                            MessageBox.Show(Language.Get("Lang.DeleteFailed") + " " + obj.Message);

                        }
                    }
                }
                else
                {
                    // Reached when no row is checked, including when the table has no rows.
                    MessageBox.Show(Language.Get("Lang.PleaseCheckTheSata"));
                }
            }
            catch (Exception ex)
            {

                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// 新增
        /// </summary>
        public void Add()
        {

            // The same input window serves adding and editing. This method passes a null Id, while
            // Update passes the selected row's ID.
            Views.Sys.TrackSettingInputWindow taskControlInputWindow = new Views.Sys.TrackSettingInputWindow();
            (taskControlInputWindow.DataContext as TrackSettingInputViewModel).Id = null;

            // ShowDialog blocks until the window closes. Only a true result triggers a reload, so
            // cancelling leaves the list as it is.
            if (taskControlInputWindow.ShowDialog() == true)
            {
                this.Query();
            }
        }

        /// <summary>
        /// 修改
        /// </summary>
        public void Update()
        {
            // Editing works on the current Row, not on the checked rows that Delete uses.
            if (Row == null)
            {
                MessageBox.Show(Language.Get("Lang.PleaseCheckTheSata"));
                return;
            }
            var id = Row.Row["ID"].Convert<int?>();

            Views.Sys.TrackSettingInputWindow taskControlInputWindow = new Views.Sys.TrackSettingInputWindow();
            (taskControlInputWindow.DataContext as TrackSettingInputViewModel).Id = id;

            if (taskControlInputWindow.ShowDialog() == true)
            {
                this.Query();
            }




        }

        /// <summary>
        /// 导出
        /// </summary>
        public void Export()
        {
            // A result with zero rows still has columns, so exporting it is allowed. Only a
            // missing table or one without columns is refused.
            if (this.DataTable == null || this.DataTable.Columns.Count == 0)
            {
                MessageBox.Show(Language.Get("Lang.QueryEmpty"));
                return;
            }
            // Each entry pairs a localized header with the upper-case column name it reads from
            // the DataTable.
            List<Export.ExcelGridTextColumn> datacolumn = new List<ExcelGridTextColumn>()
            {
                new ExcelGridTextColumn(Language.Get("Lang.TrackCode"), "CODE"),//追踪点编码
                new ExcelGridTextColumn(Language.Get("Lang.Name"), "NAME"),//姓名
                new ExcelGridTextColumn(Language.Get("Lang.Alias"), "ALIAS"),
                new ExcelGridTextColumn(Language.Get("Lang.TrackSate"), "TRACKING_STATUS",new Export.ExcelGridConverter(value=>{
                // Status codes go through ResourceUtils.Status, so the export holds display text
                // instead of raw values.
                return ResourceUtils.Status("TRACKING_STATUS", value);
                })),
            };
            var window = new ExportWindow();
            (window.DataContext as ExportViewModel).DataSouce = this.DataTable;
            (window.DataContext as ExportViewModel).Columns = datacolumn;
            (window.DataContext as ExportViewModel).Name = Language.Get("Lang.TrackSetting");//追踪点配置
            // Show is non-modal, so the list stays usable while the export window is open.
            window.Show();
        }

        /// <summary>
        /// 通过查询栏查询
        /// </summary>
        /// <param name="str"></param>
        public void Search(string str)
        {
            string filter = "";
            if (string.IsNullOrEmpty(str))
            {
                // A null or empty search text gives a condition that keeps every row.
                filter = "where 1=1";
            }
            else
            {
                // The keyword is upper-cased and its single quotes are doubled because it sits
                // inside SQL string literals. For example, o'k becomes O''K.
                var keyword = str.ToUpper().Replace("'", "''");
                filter = $"where t.name like '%{keyword}%' or t.code like '%{keyword}%'";

            }
            try
            {
                // Unlike Query, this statement has no row cap or ordering, and it runs on the
                // calling thread without touching IsLoading.
                string sql = $@"
                                select
	                                t .id,
	                                t .code,
	                                t .name,
	                                t .alias,
	                                t .tracking_status
                                from
	                                t_tracking_config t {filter}";
                var table = DataRequest.Query(sql, DataColumnUtils.IsSelectedDefaultFalse);
                // Assigning a new table raises the DataTable notification, so the grid rebinds to
                // the filtered rows.
                DataTable = table;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }


    }
}
