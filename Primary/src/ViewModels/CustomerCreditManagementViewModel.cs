/*
 * Lists clients with their receipt, payment and unpaid-bill balances, splits them into arrears and
 * non-arrears views, and lets the user change a credit limit or delete selected clients. Query
 * builds one Oracle SQL statement from the filter properties and loads it on a BackgroundWorker
 * into DataTable. The IsSelected column of that table is set row by row by the grid or in bulk by
 * IsSelectAll, and Delete reads it to gather client ids. update uses the selected Row to open the
 * credit-limit dialog. Both update and a successful Delete run Query again to refresh the grid.
 */
using Core.Proxy;
using Primary.Utils;
using System;
using Microsoft.Practices.Prism.ViewModel;
using Microsoft.Practices.Prism.Commands;
using System.Data;
using Export;
using Primary.Views.WIN;
using System.Windows;
using System.ComponentModel;
using System.Diagnostics;
using System.Reflection;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Linq;
using Primary.Views.CM;

namespace Primary.ViewModels
{
    public class CustomerCreditManagementViewModel : NotificationObject
    {
        #region Property
        public DelegateCommand QueryCommand { get; private set; }
        public DelegateCommand AddCommand { get; private set; }
        public DelegateCommand DeleteCommand { get; private set; }
        public DelegateCommand UpdateCommand { get; private set; }
        public DelegateCommand ClientCommand { get; private set; }

        private int? _clientId;
        private string _clientName;
        private string _managerMent;
        private string _settlerName;
        private bool _isArrears = false;
        private bool _isLoading = false;
        private DataTable _dataTable;
        private DataRowView _row;
        /// <summary>
        /// 是否显示欠费数据
        /// </summary>
        public bool IsArrears
        {
            get { return _isArrears; }
            set
            {
                _isArrears = value;
                RaisePropertyChanged("IsArrears");
            }
        }
        /// <summary>
        /// 客户ID
        /// </summary>
        public int? ClientId
        {
            get { return _clientId; }
            set
            {
                _clientId = value;
                RaisePropertyChanged("ClientId");
            }
        }
        /// <summary>
        /// 客户名称
        /// </summary>
        public string ClientName
        {
            get { return _clientName; }
            set
            {
                _clientName = value;
                RaisePropertyChanged("ClientName");
            }
        }
        /// <summary>
        /// 客户经理
        /// </summary>
        public string ManagerMent
        {
            get { return _managerMent; }
            set
            {
                _managerMent = value;
                RaisePropertyChanged("ManagerMent");
            }
        }
        /// <summary>
        /// 结算方名称
        /// </summary>
        public string SettlerName
        {
            get { return _settlerName; }
            set
            {
                _settlerName = value;
                RaisePropertyChanged("SettlerName");
            }
        }

        /// <summary>
        /// 是否正在加载中..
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
        /// <summary>
        /// 表格数据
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
        /// <summary>
        /// Selected grid row. update reads CLIENTID from it, the uppercase form of the query's
        /// clientid alias.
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
        /// <summary>
        /// Backing value for the select-all checkbox. It is nullable so the box can show an
        /// indeterminate state.
        /// </summary>
        private bool? _IsSelectAll = false;
        /// <summary>
        /// 是否全选
        /// </summary>
        public bool? IsSelectAll
        {
            set
            {
                _IsSelectAll = value;
                // A null (indeterminate) value leaves the rows alone; true or false is written to
                // IsSelected in every row. The table must already have an IsSelected column, or
                // the row write throws.
                if (_IsSelectAll != null && DataTable != null)
                {
                    foreach (System.Data.DataRow row in DataTable.Rows)
                    {
                        row["IsSelected"] = value;
                    }
                }
                RaisePropertyChanged("IsSelectAll");
            }
            get { return _IsSelectAll; }
        }
        #endregion

        public CustomerCreditManagementViewModel()
        {
            QueryCommand = new DelegateCommand(Query);
            DeleteCommand = new DelegateCommand(Delete);
            UpdateCommand = new DelegateCommand(update);
            ClientCommand = new DelegateCommand(Client);
        }
        public void Client()
        {
            ClientSelectWindow window = new ClientSelectWindow();
            if (window.ShowDialog() == true)
            {
                ClientId = window.ClientId;
                ClientName = window.ClientName;
            }
        }

        /// <summary>
        /// 查询数据
        /// </summary>
        public void Query()
        {
            string version = FileVersionInfo.GetVersionInfo(Assembly.GetEntryAssembly().Location).ProductVersion;
            // Clears a picked id once the name box has been emptied. The SQL filters only on the
            // name text.
            if (string.IsNullOrEmpty(ClientName))
            {
                ClientId = null;
            }
            try
            {
                string condition = "";
                List<object> parameters = new List<object>();
                // Each fragment adds one ? placeholder and one value together, so the parameters
                // keep the order of the placeholders in the final SQL.
                if (!string.IsNullOrEmpty(ClientName))
                {
                    condition += string.Format(" and upper(t.clientname) like '%'||?||'%'");
                    parameters.Add(ClientName.ToUpper());
                }
                if (!string.IsNullOrEmpty(ManagerMent))
                {
                    // Manager and settler are exact matches here, unlike the client name, which is
                    // an upper-cased substring match.
                    condition += string.Format(" and t.manager_name=?");
                    parameters.Add(ManagerMent);
                }
                if (!string.IsNullOrEmpty(SettlerName))
                {
                    condition += string.Format(" and t.settler_name=?");
                    parameters.Add(SettlerName);
                }
                // totalbalance is receipts − payments − unpaid bills. For example, 500 − 200 − 400
                // gives −100, so the client shows only when IsArrears is true. A result of 0 or
                // more shows only when it is false, so each run returns exactly one of the two
                // views.
                if (IsArrears)
                {
                    condition += string.Format(" and t.totalbalance<0");
                }
                else
                {
                    condition += string.Format(" and t.totalbalance>=0");
                }

                // tr sums t_receipt amounts with status 1, and tp sums t_client_payment amounts
                // with status 1. tb sums bill_amount of bills with payment_status 0 that have at
                // least one item, because the join is to per-bill item counts. Missing sums become
                // 0 through nvl. Clients whose feature is 'test' in any case are left out. There
                // is no ORDER BY, so which 5000 rows are kept when the limit applies is up to the
                // database.
                string sql = string.Format(@"
                                          select * from
                                            (
                                            select
	                                            t.*
                                            from
	                                            (
                                            select
		                                            c. id as clientid,
		                                            c. name as clientname,
		                                            c.status,
		                                            c. type,
		                                            c.settlement_mode,
		                                            c.credit_limit,
		                                            nvl (tr.receipt_amount, 0) - nvl (tp.payment_amount, 0) balance,
		                                            nvl (tr.receipt_amount, 0) - nvl (tp.payment_amount, 0) - nvl (tb.bill_amount, 0) totalbalance,
		                                            c.manager_name,
		                                            c.settler_name
	                                            from
		                                            (select * from t_client c where upper( c.feature)!=upper( 'test') or c.feature is null) c
	                                            left join (
		                                            select
			                                            r.client_id,
			                                            sum (amount) receipt_amount
		                                            from
			                                            t_receipt r
		                                            where
			                                            r.status = 1
		                                            group by
			                                            r.client_id
	                                            ) tr on tr.client_id = c. id
	                                            left join (
		                                            select
			                                            p .client_id,
			                                            sum (amount) payment_amount
		                                            from
			                                            t_client_payment p
		                                            where
			                                            p .status = 1
		                                            group by
			                                            p .client_id
	                                            ) tp on tp.client_id = c. id
	                                            left join (
		                                            select
			                                            cb.client_id,
			                                            sum (cb.bill_amount) bill_amount,
			                                            sum (bi.cnt) cnt
		                                            from
			                                            t_client_bill cb,
			                                            (select bill_id, count (id) cnt from t_client_bill_item group by bill_id) bi
		                                            where
			                                            cb. id = bi.bill_id
		                                            and cb.payment_status = 0
		                                            group by
			                                            cb.client_id
	                                            ) tb on tb.client_id = c. id
	                                            ) t
                                            where 1 = 1  {0}
                                            ) where rownum <= 5000 ", condition);
                if (!string.IsNullOrEmpty(sql))
                {
                    // DoWork runs on a pool thread, and the completed handler runs back on the UI
                    // thread that started the worker.
                    BackgroundWorker bw = new BackgroundWorker();
                    bw.DoWork += (sender, e) =>
                    {
                        try
                        {
                            // The bound table is cleared through the dispatcher because it belongs
                            // to the UI thread.
                            Application.Current.Dispatcher.Invoke(new Action(() => DataTable?.Clear()));
                            IsLoading = true;
                            DataTable dt = DataRequest.Query(sql, parameters.ToArray(), DataColumnUtils.IsSelectedDefaultFalse, true);
                            e.Result = dt;
                        }
                        catch (Exception ex)
                        {
                            // On failure e.Result stays unset, so the completed handler assigns
                            // null to DataTable and clears IsLoading.
                            System.Windows.MessageBox.Show(ex.Message);
                        }
                    };
                    bw.RunWorkerCompleted += (sender, e) =>
                    {
                        DataTable = (DataTable)e.Result;
                        IsLoading = false;
                    };
                    bw.RunWorkerAsync();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// 设置信用额度
        /// </summary>
        public void update()
        {
            int? id = null;
            if (Row != null)
            {
                id = Converter.Convert<int?>(Row["CLIENTID"]);
                SetCreditLineWindow window = new SetCreditLineWindow();
                (window.DataContext as SetCreditLineViewModel).Id = id;
                if (window.ShowDialog() == true)
                {
                    Query();
                }
            }
            else
            {
                // Shown when no grid row is selected.
                System.Windows.MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
            }
        }
        /// <summary>
        /// 删除
        /// </summary>
        public void Delete()
        {
            try
            {
                // Collects the CLIENTID of each row whose IsSelected text parses as true. A null
                // DataTable, or a cell that does not parse as a boolean, throws and is reported by
                // the outer catch.
                List<string> selectList = DataTable.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString())).Select(i => i["CLIENTID"].ToString()).ToList();
                if (selectList.Count > 0)
                {
                    // Nothing is sent unless the user confirms with OK; Cancel leaves the data
                    // untouched.
                    MessageBoxResult result = System.Windows.MessageBox.Show(Language.Get("Lang.Alert.ConfirmDeleteSelected", "Lang.Client"), Language.Get("Lang.Title.Alert"), MessageBoxButton.OKCancel, MessageBoxImage.Question);
                    if (result == MessageBoxResult.OK)
                    {
                        List<object> requestParam = new List<object>();
                        foreach (string item in selectList)
                        {
                            // Each id becomes its own {"id": n} object. For example, ids "12" and
                            // "15" serialize to [{"id":12},{"id":15}].
                            Dictionary<string, long> p = new Dictionary<string, long>();
                            p.Add("id", long.Parse(item.ToString()));
                            requestParam.Add(p);
                        }
                        try
                        {
                            string strClientContent = JsonConvert.SerializeObject(requestParam);
                            // The request counts as successful only when Status is exactly
                            // "success"; any other status shows the returned Message.
                            Result<int?> updateResult = DataRequest.Post<int?>("/client/delete", strClientContent, 300000, true);
                            if (updateResult.Status == "success")
                            {
                                Toast.Show(Language.Get("Lang.DeleteSuccess"));
                                // Runs Query again so the deleted clients leave the grid and their
                                // stale IsSelected flags go with the old table.
                                Query();
                            }
                            else
                            {
                                MessageBox.Show(Language.Get("Lang.DeleteFailed") + " " + updateResult.Message);
                            }
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(ex.Message);
                        }
                    }
                }
                else
                {
                    MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
                }
            }
            catch (Exception ex)
            {
                // Catches errors raised while collecting the selection, before any request is
                // sent; request errors are handled by the inner catch.
                MessageBox.Show(ex.Message);
            }
        }
    }
}
