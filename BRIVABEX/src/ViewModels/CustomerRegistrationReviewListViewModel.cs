/*
 * Drives the customer registration review list. Query builds a filtered SQL statement from the
 * bound search fields and loads up to 5000 rows on a background worker into DataTable, where the
 * IsSelected column marks checked rows. Delete and Activate act on the checked rows through the
 * /client/delete and /client/update endpoints and rerun Query after a success to refresh the grid.
 * Update opens an edit dialog for the focused Row, and Export hands the current table to an export
 * window. The constructor reads the W_ClientAuditing permission once to set the toolbar visibility
 * values.
 */
using CM;
using BRIVABEX.Models;
using Core;
using Core.Messages;
using Core.Proxy;
using CM.Utils;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Windows;
using Export;
using CM.Views;
using Newtonsoft.Json;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using System.ComponentModel;
using BRIVABEX.ViewModels.WIN;
using CM.Views.WIN;

namespace BRIVABEX.ViewModels
{
    /// <summary> 客户注册审核视图模型 </summary>
    public class CustomerRegistrationReviewListViewModel : NotificationObject
    {

        /// <summary> 工具栏权限控制 </summary>
        private bool _isDisplayM;

        /// <summary> 权限传递带视图模型中 </summary>
        private string _clientAuditingAuth;
        /// <summary> 正在加载 </summary>
        private bool _isLoading;

        /// <summary> 表格 </summary>
        private DataTable _dataTable;

        #region 显示的行
        /// <summary>
        /// This is the focused grid row. Update uses its ID and ignores the IsSelected checkboxes.
        /// </summary>
        private DataRowView _row;
        #endregion

        #region 查询

        private string _mobilePhone;

        private string email;

        private string manageName;

        private string name;

        private DateTime? sdate;

        private DateTime? edate;

        #endregion


        /// <summary> 审核命令 </summary>
        public DelegateCommand ActivateCommand { get; private set; }

        /// <summary> 查询命令 </summary>
        public DelegateCommand QueryCommand { get; private set; }

        /// <summary> 删除命令 </summary>
        public DelegateCommand DeleteCommand { get; private set; }

        /// <summary> 修改命令 </summary>
        public DelegateCommand UpdateCommand { get; private set; }

        /// <summary>
        /// Opens the export window for the rows currently loaded.
        /// </summary>
        public DelegateCommand ExportCommand { get; private set; }



        #region 通知属性


        /// <summary>
        /// True when the user holds the W_ClientAuditing permission. It is set only in the
        /// constructor.
        /// </summary>
        public bool IsDisplayM
        {
            get => _isDisplayM;
            set
            {
                _isDisplayM = value;
                RaisePropertyChanged("IsDisplayM");
            }
        }

        /// <summary>
        /// Holds "Visible" or "Collapsed", the names of WPF Visibility values, matching IsDisplayM.
        /// </summary>
        public string ClientAuditingAuth
        {
            get => _clientAuditingAuth;
            set { _clientAuditingAuth = value; RaisePropertyChanged("ClientAuditingAuth"); }
        }


        /// <summary> 客户信息列表数据 </summary>
        public DataTable DataTable
        {
            get => _dataTable;
            set
            {
                _dataTable = value;
                RaisePropertyChanged("DataTable");
            }
        }

        /// <summary> 表中的行 </summary>
        public DataRowView Row
        {
            get => _row;
            set
            {
                _row = value;
                RaisePropertyChanged("Row");
            }
        }

        #region 查询参数
        /// <summary>
        /// These are the search fields. Query adds no condition for an empty string or a null date,
        /// so leaving every field blank applies only the fixed conditions in the SQL.
        /// </summary>
        public string MobilePhone
        {
            get => _mobilePhone;
            set
            {
                _mobilePhone = value;
                RaisePropertyChanged("MobilePhone");
            }
        }

        public string Email
        {
            get => email;
            set
            {
                email = value;
                RaisePropertyChanged("Email");
            }
        }

        public string ManageName
        {
            get => manageName;
            set
            {
                manageName = value;
                RaisePropertyChanged("ManageName");
            }
        }


        public string Name
        {
            get => name;
            set
            {
                name = value;
                RaisePropertyChanged("Name");
            }
        }

        public DateTime? Sdate
        {
            get => sdate;
            set
            {
                sdate = value;
                RaisePropertyChanged("Sdate");
            }
        }

        public DateTime? Edate
        {
            get => edate;
            set
            {
                edate = value;
                RaisePropertyChanged("Edate");
            }
        }

        public bool IsLoading { get => _isLoading; set { _isLoading = value; RaisePropertyChanged("IsLoading"); } }

        #endregion


        #endregion

        /// <summary> 构造函数 </summary>
        public CustomerRegistrationReviewListViewModel()
        {
            // 工具栏权限控制
            IsDisplayM = UserPermition.HasPermition("W_ClientAuditing");
            if (IsDisplayM)
            {
                ClientAuditingAuth = "Visible";
            }
            else
            {
                ClientAuditingAuth = "Collapsed";
            }
            // 查询命令
            QueryCommand = new DelegateCommand(Query);
            // 删除命令
            DeleteCommand = new DelegateCommand(Delete);
            // 激活命令
            ActivateCommand = new DelegateCommand(Activate);
            // 修改命令
            UpdateCommand = new DelegateCommand(Update);
            //导出命令
            ExportCommand = new DelegateCommand(Export);
        }

        /// <summary> 通过参数查询 </summary>
        public void Query()
        {
            try
            {
                // sele collects the extra WHERE conditions, and parameters receives their values
                // in the same order, because the ? placeholders are bound by position. Adding a
                // clause without adding its value at the same point would shift every later
                // binding.
                string sele = "";
                List<object> parameters = new List<object>();
                if (!string.IsNullOrEmpty(MobilePhone))
                {
                    sele += string.Format("AND T .MOBILE_PHONE=? ");
                    parameters.Add(MobilePhone);
                }
                if (!string.IsNullOrEmpty(Email))
                {
                    sele += string.Format("AND T .EMAIL=? ");
                    parameters.Add(Email);
                }
                if (!string.IsNullOrEmpty(ManageName))
                {
                    sele += string.Format("AND T .MANAGER_NAME=? ");
                    parameters.Add(ManageName);
                }
                if (!string.IsNullOrEmpty(Name))
                {
                    // Name is the only partial match: || concatenation wraps the value in %, so
                    // "ab" matches any name containing it. The other fields must match exactly.
                    sele += string.Format("AND (T .NAME like '%'||?||'%')");
                    parameters.Add(Name);
                }
                if (Sdate.HasValue)
                {
                    // Formats the date with the invariant culture so the text always fits
                    // TO_DATE's 'yyyy-MM-dd', whatever the current culture's layout.
                    string sdate = Sdate.Value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                    sele += string.Format(" AND trunc(T .CREATE_DATE)>=TO_DATE(?,'yyyy-MM-dd')");
                    parameters.Add(sdate);
                }
                if (Edate.HasValue)
                {
                    // Same formatting as the start date. Both bounds compare against
                    // trunc(CREATE_DATE), so the end date's whole day is included.
                    string edate = Edate.Value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                    sele += string.Format("AND trunc(T .CREATE_DATE)<=TO_DATE(?,'yyyy-MM-dd')");
                    parameters.Add(edate);
                }
                // Users with Q_Client see only clients whose manager name equals their own
                // Environmental.Name, in addition to any ManageName filter entered.
                if (UserPermition.HasPermition("Q_Client"))
                {
                    sele += string.Format("AND T .MANAGER_NAME=? ");
                    parameters.Add(Environmental.Name);
                }
                // Only status 1 clients that have no payment row, or whose joined payment row has
                // a null bill_type, are listed. The inner query sorts newest first, so the outer
                // rownum limit keeps the latest 5000.
                string sql = string.Format(
                                    @"
                                    select * from
                                            (
                                            select t.id,
                                                   t.mobile_phone,
                                                   t.email,
                                                   t.name,
                                                   t.manager_name,
                                                   t.create_date,
                                                   p.pay_account
                                              from t_client t
                                              left join t_client_payment p
                                                        on t.id = p.client_id 
                                             where 1 = 1 and t.status = 1 and p.bill_type is null {0}
                                                   order by t.create_date desc
                                            ) where rownum <= 5000 ", sele);
                if (!string.IsNullOrEmpty(sql))
                {
                    var backgroundWorker = new BackgroundWorker();
                    backgroundWorker.DoWork += (sender, e) =>
                    {
                        try
                        {
                            // Runs on the worker thread. The table is cleared and IsLoading set on
                            // the UI thread before the worker starts.
                            var dt = DataRequest.Query(sql, parameters.ToArray(), DataColumnUtils.IsSelectedDefaultFalse, true);
                            // The table is passed to RunWorkerCompleted through e.Result.
                            e.Result = dt;
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(ex.Message);
                        }
                    };
                    // If DoWork caught an exception, e.Result stays null and DataTable becomes
                    // null, which Activate and Export then report as no data.
                    backgroundWorker.RunWorkerCompleted += (sender, e) =>
                    {
                        this.DataTable = (DataTable)e.Result;
                        this.IsLoading = false;
                    };
                    // The old rows are cleared before the worker starts, so stale results are not
                    // acted on while the query runs.
                    this.DataTable?.Clear();
                    this.IsLoading = true;
                    backgroundWorker.RunWorkerAsync();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("查询失败\r\n" + ex.Message);
            }
        }

        /// <summary> 删除 </summary>
        public void Delete()
        {
            try
            {
                // Picks the ID of every row whose IsSelected text parses as true. bool.Parse
                // throws on any other text, and the outer catch shows that error.
                var Ids = this.DataTable?.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).Select(i => i["ID"].ToString()).ToList();
                if (Ids.Count > 0)
                {
                    // Nothing is deleted unless the user confirms with OK.
                    if (MessageBox.Show(Language.Get("Lang.Alert.ConfirmDeleteSelected", "Lang.Client"), Language.Get("Lang.Title.Alert"), MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK)
                    {
                        // Builds one {"id": n} object per selected row, so selecting ids 7 and 9
                        // sends [{"id":7},{"id":9}] in a single request.
                        List<Object> ObjList = new List<object>();
                        foreach (var item in Ids)
                        {
                            Dictionary<string, Int64> dic = new Dictionary<string, Int64>();
                            dic.Add("id", Int64.Parse(item.ToString()));
                            ObjList.Add(dic);
                        }
                        try
                        {
                            var res = JsonConvert.SerializeObject(ObjList);
                            Result<int?> result = DataRequest.Post<int?>("/client/delete", res, 300000, true);
                            if (result.Status == "success")
                            {
                                Toast.Show(Language.Get("Lang.DeleteSuccess"));
                                // Reruns the search with the current filters so the deleted rows
                                // leave the grid.
                                Query();
                            }
                            else
                            {


                                MessageBox.Show(Language.Get("Lang.DeleteFailed") + " " + result.Message);
                            }
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(ex.Message);
                            return;
                        }
                    }
                }
                else
                {
                    // Reached when no row is checked.
                    MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }


        /// <summary> 激活 </summary>
        public void Activate()
        {
            //获取所选择的行
            if (DataTable == null)
            {
                MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
                return;
            }
            // Uses the same selection rule as Delete: rows whose IsSelected text parses as true.
            var rows = DataTable?.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).ToList();

            if (rows.Count <= 0)
            {
                MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
                return;
            }
            bool activated = false;
            // Each row is validated and posted separately. The first row missing a name, mobile
            // phone or email stops the loop; later rows are not sent, and rows already posted stay
            // activated.
            foreach (var row in rows)
            {
                if (string.IsNullOrEmpty(row["NAME"].ToString()))
                {
                    MessageBox.Show(Language.Get("Lang.Alert.Required", "Lang.Name"));
                    break;
                }
                // DataTable column lookup by name ignores case when no two columns differ only in
                // case, so "mobile_phone" finds the query's column.
                if (string.IsNullOrEmpty(row["mobile_phone"].ToString()))
                {
                    MessageBox.Show(Language.Get("Lang.Alert.Required", "Lang.MobliePhone"));
                    break;
                }
                if (string.IsNullOrEmpty(row["email"].ToString()))
                {
                    MessageBox.Show(Language.Get("Lang.Alert.Required", "Lang.Email"));
                    break;
                }
                // Sets status to 2 for this client id. A failed response is reported, and the loop
                // moves on to the next row.
                string result = JsonConvert.SerializeObject(new { id = row["ID"] == null ? "" : row["ID"].ToString(), status = 2 });
                Result<int?> res = DataRequest.Post<int?>("/client/update", result, 300000, true);
                if (res.Status == "success")
                {

                    Toast.Show(Language.Get("Lang.UpdateSuccess"));
                    // The list is reloaded once after the loop when any row succeeded.
                    activated = true;
                }
                else
                {
                    MessageBox.Show(Language.Get("Lang.UpdateFailed") + ":" + res.Message);
                }
            }
            if (activated)
            {
                Query();
            }

        }


        /// <summary> 修改 </summary>
        public void Update()
        {
            //获取所选择的行
            int? id = default;

            // Works on the focused Row, not the checked rows. The list is reloaded only if the
            // edit dialog returns true.
            if (Row != null)
            {
                // ID is converted to a nullable int and passed to the input view model before the
                // dialog is shown.
                id = Converter.Convert<int?>(Row["ID"]);
                CustomerRegistrationInputWindow win = new CustomerRegistrationInputWindow();
                (win.DataContext as CustomerRegistrationInputViewModel).Id = id;
                if (win.ShowDialog() == true)
                {
                    Query();
                }

            }
            else
            {
                MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
            }
        }
        /// <summary> 导出 </summary>
        public void Export()
        {
            // Exports the rows already loaded rather than running a new query.
            if (DataTable == null || DataTable.Rows.Count.Equals(0))
            {
                MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
                return;
            }
            // Each column pairs a localized header with the table column it reads.
            List<ExcelGridTextColumn> columns = new List<ExcelGridTextColumn>();
            columns.Add(new ExcelGridTextColumn(Language.Get("Lang.MobliePhone"), "MOBILE_PHONE"));
            columns.Add(new ExcelGridTextColumn(Language.Get("Lang.Email"), "EMAIL"));
            columns.Add(new ExcelGridTextColumn(Language.Get("Lang.ClientName"), "NAME"));
            columns.Add(new ExcelGridTextColumn(Language.Get("Lang.HandlePerson"), "MANAGER_NAME"));
            columns.Add(new ExcelGridTextColumn(Language.Get("Lang.Time"), "CREATE_DATE"));
            ExportWindow window = new ExportWindow();
            (window.DataContext as ExportViewModel).DataSouce = DataTable;
            (window.DataContext as ExportViewModel).Columns = columns;
            (window.DataContext as ExportViewModel).Name = Language.Get("Lang.CustomerRegistrationReview");
            // Show is non-modal, so the export window stays open alongside this view.
            window.Show();
        }

    }
}
