/*
 * Shows a per-client balance and arrears grid and lets the user open balance, credit-limit and
 * export windows for it. Query builds one Oracle SQL statement from the filter properties and runs
 * it on a BackgroundWorker, then puts the result in DataTable. The grid's selected row, held in
 * Row, supplies the client id, pay account and address to the dialog commands. CreditLine runs
 * Query again after a confirmed dialog so the grid shows the new limit. Export hands the current
 * DataTable and a fixed column list to an export window.
 */
using Controls;
using Controls.ViewModels;
using Core.Proxy;
using Export;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Primary.Utils;
using Primary.ViewModels.CM;
using Primary.ViewModels.WIN;
using Primary.Views.CM;
using Primary.Views.WIN;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;

namespace Primary.ViewModels
{
    public class CustomerBalanceInquiryViewModel : NotificationObject
    {
        #region Property
        public DelegateCommand QueryCommand { get; private set; }
        public DelegateCommand AccountBalanceCommand { get; private set; }
        public DelegateCommand CreditLineCommand { get; private set; }
        public DelegateCommand ClientCommand { get; private set; }
        public DelegateCommand ExportCommand { get; private set; }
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
        /// Selected grid row. AccountBalance and CreditLine read CLIENT_ID, PAY_ACCOUNT and ADDRESS
        /// from it by the uppercase names Oracle gives the query's unquoted aliases, so renaming an
        /// alias in the SQL breaks these lookups.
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
        #endregion
        /// <summary>
        /// CreditLineCommand and the other commands have no CanExecute delegate, so they are always
        /// enabled; each handler checks its own preconditions, such as a selected row or loaded
        /// data.
        /// </summary>
        public CustomerBalanceInquiryViewModel()
        {
            QueryCommand = new DelegateCommand(Query);
            AccountBalanceCommand = new DelegateCommand(AccountBalance);
            ExportCommand = new DelegateCommand(Export);
            ClientCommand = new DelegateCommand(Client);
            CreditLineCommand = new DelegateCommand(CreditLine);
        }
        /// <summary>
        /// Copies the id and name only when the picker returns true; cancelling keeps the previous
        /// filter values.
        /// </summary>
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
            // Clears a picked id once the name box has been emptied. The SQL below filters only on
            // ClientName, never on ClientId.
            if (string.IsNullOrEmpty(ClientName))
            {
                ClientId = null;
            }
            try
            {
                // Each condition fragment adds one ? placeholder and one value at the same time,
                // so the parameters stay in the order of the placeholders in the final SQL;
                // reordering these blocks must keep that pairing.
                List<object> parameters = new List<object>();
                string condition = "";
                string condition2 = "";
                if (!string.IsNullOrEmpty(ClientName))
                {
                    // Both sides are upper-cased for a case-insensitive substring match: "abc"
                    // becomes ABC and matches a client named "xAbCy".
                    condition += string.Format(" and upper(client_name) like '%'||?||'%'");
                    parameters.Add(ClientName.ToUpper());
                }
                if (!string.IsNullOrEmpty(ManagerMent))
                {
                    condition += string.Format("and manager_name like '%'||?||'%'");
                    parameters.Add(ManagerMent);
                }
                if (!string.IsNullOrEmpty(SettlerName))
                {
                    condition += string.Format("and settler_name=?");
                    parameters.Add(SettlerName);
                }
                // Users who have the Q_Client permission see only clients whose manager_name
                // equals their own Environmental.Name, on top of any other filters.
                bool isHasPermit = UserPermition.HasPermition("Q_Client");
                if (isHasPermit)
                {
                    condition += string.Format("and manager_name=? ");
                    parameters.Add(Environmental.Name);
                }
                // total_arrears is bill_amount + total_amount − amount, floored at 0. For example,
                // bills 300 + unbilled orders 200 − cached balance 600 gives 0, so the row is
                // dropped. With a balance of 100 it gives 400, so the row is kept. condition2 goes
                // after condition in the same WHERE clause.
                if (IsArrears)
                {
                     condition2 += string.Format("and total_arrears>0 ");
                }

                // The innermost select keeps clients whose feature is null or is not 'test' in any
                // case. It inner-joins their payment rows with a null bill_type, so a client with
                // no such row is missing from the grid. bi sums item amounts of bills with
                // payment_status <> 1 and status <> 0. ob sums orders whose waybill is on no bill
                // with status <> 0. remaining_amount is credit_limit − total_amount; for example,
                // 1000 − 200 gives 800. The filters apply outside the pinyin-ordered subquery, and
                // rownum then keeps the first 5000 rows in that order.
                string sql = string.Format(@"
                                           select *
                                                       from (select *
                                                               from (select c. id as client_id,
                                                                            c.address,
                                                                            c. name as client_name,
                                                                            c.status,
                                                                            c. type,
                                                                            p.pay_account,
                                                                            nvl(ca.amount, 0) amount,
                                                                            ca.update_date,
                                                                            c.settlement_mode,
                                                                            c.create_date,
                                                                            c.credit_limit,
                                                                            c.manager_name,
                                                                            c.settler_name,
                                                                            c.paydays,
                                                                            nvl(bi.bill_amount, 0) bill_amount,
                                                                            nvl(ob.total_amount, 0) total_amount,
                                                                            nvl(c.credit_limit, 0) - nvl(ob.total_amount, 0) remaining_amount,
                                                                            nvl(bi.bill_amount, 0) + nvl(ob.total_amount, 0) total_arrears_two,
                                                                            (case
                                                                              when nvl(bi.bill_amount, 0) +
                                                                                   nvl(ob.total_amount, 0) - nvl(ca.amount, 0) < 0 then
                                                                               0
                                                                              else
                                                                               nvl(bi.bill_amount, 0) + nvl(ob.total_amount, 0) -
                                                                               nvl(ca.amount, 0)
                                                                            end) total_arrears
                                                                       from (select *
                                                                               from t_client c
                                                                              where upper(c.feature) != upper('test')
                                                                                 or c.feature is null) c
                                                                      inner join t_client_payment p
                                                                         on c.id = p.client_id
                                                                        and p.bill_type is null
                                                                       left join t_cache_amount ca
                                                                         on p.pay_account = ca.pay_account
                                                                       left join (select nvl(sum(i.amount), 0) bill_amount,
                                                                                        t.client_id
                                                                                   from t_client_bill t, t_client_bill_item i
                                                                                  where t.id = i.bill_id
                                                                                    and t.payment_status <> 1
                                                                                    and t.status <> 0
                                                                                  group by t.client_id) bi
                                                                         on bi.client_id = c. id
                                                                       left join (select sum(o.total_amount) total_amount,
                                                                                        o.client_id
                                                                                   from t_order o
                                                                                  where not exists
                                                                                  (select 1
                                                                                           from t_client_bill      b,
                                                                                                t_client_bill_item i
                                                                                          where b.id = i.bill_id
                                                                                            and i.waybill_num = o.waybill_num
                                                                                            and b.status <> 0)
                                                                                  group by o.client_id) ob
                                                                         on ob.client_id = c. id
                                                                      where 1 = 1
                                                                      order by nlssort(c. name, 'NLS_SORT=SCHINESE_PINYIN_M'))
                                                              where 1 = 1{0}{1})  
                                                where rownum <= 5000", condition, condition2);
                // The format template is never empty, so this check always passes.
                if (!string.IsNullOrEmpty(sql))
                {
                    // DoWork runs on a pool thread. RunWorkerCompleted is raised back on the UI
                    // thread because the worker is started from the UI thread.
                    BackgroundWorker bw = new BackgroundWorker();
                    bw.DoWork += (sender, e) =>
                    {
                        try
                        {
                            // The bound table belongs to the UI thread, so it is cleared through
                            // the dispatcher. This empties the grid while the new query runs.
                            Application.Current.Dispatcher.Invoke(new Action(() => DataTable?.Clear()));
                            IsLoading = true;
                            // parameters is captured by the closure and turned into an array here,
                            // after every filter value has been added.
                            DataTable dt = DataRequest.Query(sql, parameters.ToArray(), DataColumnUtils.IsSelectedDefaultFalse, true);
                            e.Result = dt;
                        }
                        catch (Exception ex)
                        {
                            // After a failure e.Result is never set, so the completed handler
                            // assigns null to DataTable and still clears IsLoading.
                            System.Windows.MessageBox.Show(ex.Message);
                        }
                    };
                    bw.RunWorkerCompleted += (sender, e) =>
                    {
                        // Replaces the whole table rather than filling the old one, so bindings
                        // see a new DataTable reference.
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
        /// 账户余额
        /// </summary>
        public void AccountBalance()
        {
           // Needs a selected row. The client id, pay account and address go into the window's
           // view model before the modal dialog opens. Nothing is refreshed afterwards.
           int? id = null;
           string paymentAccount = "";
            if (Row != null)
            {
                id = Converter.Convert<int?>(Row["CLIENT_ID"]);
                paymentAccount = Converter.Convert<string>(Row["PAY_ACCOUNT"]);
                AccountBalanceWindow window = new AccountBalanceWindow();
                (window.DataContext as AccountBalanceViewModel).ClientId = id;
                (window.DataContext as AccountBalanceViewModel).PaymentAccount = paymentAccount;
                (window.DataContext as AccountBalanceViewModel).ClientAddress = Converter.Convert<string>(Row["ADDRESS"]); ;
                window.ShowDialog();
            }
            else
            {
                // Shown when no grid row is selected.
                System.Windows.MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
            }
        }
        /// <summary>
        /// 设置信用额度
        /// </summary>
        public void CreditLine()
        {
            // Opens the credit-limit dialog for the selected client. A true dialog result runs
            // Query again, so credit_limit and remaining_amount are refreshed from the database.
            int? id = null;
            if (Row != null)
            {
                id = Converter.Convert<int?>(Row["CLIENT_ID"]);
                SetCreditLineWindow window = new SetCreditLineWindow();
                (window.DataContext as SetCreditLineViewModel).Id = id;
                if (window.ShowDialog() == true)
                {
                    Query();
                }
            }
            else
            {
                System.Windows.MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
            }
        }
        /// <summary>
        /// 数据导出
        /// </summary>
        public void Export()
        {
            // A table with columns but zero rows still passes this check and is exported empty.
            // Only a null table or one without columns is refused.
            if (DataTable == null || DataTable.Columns.Count == 0)
            {
                MessageBox.Show(Language.Get("Lang.Tips.DataRequired"));
            }
            else
            {
                // Each column pairs a localized header with an uppercase query alias. These names
                // must match the SELECT list above or the values cannot be found.
                List<ExcelGridTextColumn> columns = new List<ExcelGridTextColumn>();
                columns.Add(new ExcelGridTextColumn(Language.Get("Lang.ClientName"), "CLIENT_NAME"));
                // STATUS, TYPE and SETTLEMENT_MODE hold codes. Their converters turn each code
                // into display text through ResourceUtils, with the keys "Client", "ClientType"
                // and "BillingMode".
                columns.Add(new ExcelGridTextColumn(Language.Get("Lang.ClientState"), "STATUS", new ExcelGridConverter(value =>
                {
                    return ResourceUtils.Status("Client", value);
                })));
                columns.Add(new ExcelGridTextColumn(Language.Get("Lang.ClientType"), "TYPE", new ExcelGridConverter(value =>
                {
                    return ResourceUtils.Enum("ClientType", value);
                })));
                columns.Add(new ExcelGridTextColumn(Language.Get("Lang.SettlementMode"), "SETTLEMENT_MODE", new ExcelGridConverter(value =>
                {
                    return ResourceUtils.Enum("BillingMode", value);
                })));
                columns.Add(new ExcelGridTextColumn(Language.Get("Lang.AccountPeriod"), "PAYDAYS")); //账期
                columns.Add(new ExcelGridTextColumn(Language.Get("Lang.LineOfCredit"), "CREDIT_LIMIT")); //信用额度
                columns.Add(new ExcelGridTextColumn(Language.Get("Lang.TotalArrearageFee"), "TOTAL_AMOUNT")); //欠款总额
                columns.Add(new ExcelGridTextColumn(Language.Get("Lang.TotalAmountOfNoPayBill"), "BILL_AMOUNT")); //欠款总额(未开票)
                columns.Add(new ExcelGridTextColumn(Language.Get("Lang.TotalArrearsTwo"), "TOTAL_ARREARS_TWO")); //欠款总额2
                columns.Add(new ExcelGridTextColumn(Language.Get("Lang.TotalArrears"), "TOTAL_ARREARS")); //欠款总额
                columns.Add(new ExcelGridTextColumn(Language.Get("Lang.HandlePerson"), "MANAGER_NAME")); //经办人
                columns.Add(new ExcelGridTextColumn(Language.Get("Lang.Settler"), "SETTLER_NAME")); //结算方名称
                columns.Add(new ExcelGridTextColumn(Language.Get("Lang.CustomerBalance"), "AMOUNT")); //客户余额
                columns.Add(new ExcelGridTextColumn(Language.Get("Lang.UpdateTime"), "UPDATE_DATE")); //更新时间
                // The export view model gets the current DataTable, the column list and a
                // localized file name. Show is non-modal, so the inquiry view stays usable while
                // exporting.
                ExportWindow exportWindow = new ExportWindow();
                (exportWindow.DataContext as ExportViewModel).DataSouce = DataTable;
                (exportWindow.DataContext as ExportViewModel).Columns = columns;
                (exportWindow.DataContext as ExportViewModel).Name = Language.Get("Lang.ClientAmount");
                exportWindow.Show();
            }
        }
    }
}
