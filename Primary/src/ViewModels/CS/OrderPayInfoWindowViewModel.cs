/*
 * Loads one client's billing statements into a grid when the view runs LoadedCommand, which calls
 * Loaded and then Query. Query builds a single SQL text for ClientId and runs it on a
 * BackgroundWorker so the window stays responsive. The worker clears the old rows, raises
 * IsLoading and hands the new table back through e.Result. The completion handler publishes it as
 * DataList, shows a toast when nothing was billed and lowers IsLoading. Row and SelectedIndex are
 * only stored and announced, for the view's grid to bind to.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Primary.Utils;
using System.ComponentModel;
using Primary.ViewModels.CS;

namespace Primary.ViewModels.CS
{
    /// <summary>
    /// Backs the client billing-statement window: one row per statement of the client in ClientId,
    /// each row also carrying that client's balance, credit and debt figures.
    /// </summary>
    class OrderPayInfoWindowViewModel:Microsoft.Practices.Prism.ViewModel.NotificationObject
    {
        private DataTable _dataList;
        private DataRowView _row;
        private int? _selectedIndex;
        private bool? _isLoading;
        private int? _clientId;
        /// <summary>
        /// Created without a can-execute test, so it can always run; each execution calls Loaded.
        /// </summary>
        public Microsoft.Practices.Prism.Commands.DelegateCommand LoadedCommand { get; set; }
        /// <summary>
        /// Each completed query replaces the whole table rather than appending to it; before that,
        /// the worker clears the previous table's rows in place.
        /// </summary>
        public DataTable DataList
        {
            get { return _dataList; }
            set { _dataList = value; RaisePropertyChanged("DataList"); }
        }
        /// <summary>
        /// Only stored and announced here; nothing in this class reads it, so it serves the view's
        /// binding.
        /// </summary>
        public DataRowView Row
        {
            get { return _row; }
            set { _row = value; RaisePropertyChanged("Row"); }
        }
        /// <summary>
        /// Like Row, only stored and announced here.
        /// </summary>
        public int? SelectedIndex
        {
            get { return _selectedIndex; }
            set { _selectedIndex = value; RaisePropertyChanged("SelectedIndex"); }
        }

        /// <summary>
        /// Null until the first query starts, then true while a worker runs and false once it
        /// completes.
        /// </summary>
        public bool? IsLoading
        {
            get { return _isLoading; }
            set { _isLoading = value; RaisePropertyChanged("IsLoading"); }
        }

        /// <summary>
        /// Setting ClientId only raises the change; the list reloads only when LoadedCommand runs
        /// again.
        /// </summary>
        public int? ClientId
        {
            get { return _clientId; }
            set { _clientId = value; RaisePropertyChanged("ClientId"); }
        }


        /// <summary>
        /// Only the command is wired here; no data loads until LoadedCommand executes.
        /// </summary>
        public OrderPayInfoWindowViewModel()
        {
            LoadedCommand = new Microsoft.Practices.Prism.Commands.DelegateCommand(Loaded);
        }
        #region Methods

        #region public method

        #endregion
        #region private method
        /// <summary>
        /// Runs a fresh query every time, so executing the command again refreshes the list with
        /// the current ClientId.
        /// </summary>
        private void Loaded()
        {
            Query();
        }
        /// <summary>
        /// Does nothing until ClientId has a value, so the window must set it before LoadedCommand
        /// runs; a null id never reaches the SQL text.
        /// </summary>
        private void Query()
        {
            // With no id, the grid keeps whatever rows it had and IsLoading is left untouched.
            if (!ClientId.HasValue)
                return;
            // The rows are statements of this client that have at least one item, newest id first,
            // each with its own item amount, weight and count. Client figures come through a left
            // join, so a statement still appears, with empty client columns, when its client is
            // marked test in feature (in any case) or has no payment row with a null bill_type. A
            // client with several such payment rows makes each statement appear once per row.
            try
            {
                // ClientId is formatted straight into the SQL text; it is an int, so only digits
                // reach the query.
                string sql = string.Format(@"
                                             select cb.id,
                                                   cb.id as bill_id,
                                                   cb.bill_num,
                                                   cb.payment_status,
                                                   cb.create_user,
                                                   cb.status,
                                                   cb.memo,
                                                   cb.create_date,
                                                   cb.bill_date,
                                                   c.client_name,
                                                   c.id as client_id,
                                                   c.pay_account,
                                                   c.paydays,
                                                   c.credit_limit,
                                                   c.manager_name,
                                                   c.settlement_mode,
                                                   c.Customer_Balance,
                                                   c.update_date,
                                                   c.total_amount,
                                                   c.remaining_amount,
                                                   c.total_arrears_Two,
                                                   c.total_arrears,
                                                   (select nvl(sum(te.amount), 0)
                                                      from t_client_bill_item te
                                                     where te.bill_id = cb.id) as bill_amount,
                                                   (select nvl(sum(te.weight), 0)
                                                      from t_client_bill_item te
                                                     where te.bill_id = cb.id) as bill_weight,
                                                   (select count(1)
                                                      from t_client_bill_item cbi2
                                                     where cbi2.bill_id = cb.id) as num
                                              from t_client_bill cb
                                              left join (select c.id,
                                                                c.name client_name,
                                                                p.pay_account,
                                                                c.settlement_mode,
                                                                c.paydays,
                                                                c.credit_limit,
                                                                c.manager_name,
                                                                c.settler_name,
                                                                nvl(ca.amount, 0) Customer_Balance,
                                                                ca.update_date,
                                                                nvl(bi.bill_amount, 0) bill_amount,
                                                                nvl(ob.total_amount, 0) total_amount,
                                                                nvl(c.credit_limit, 0) - nvl(ob.total_amount, 0) remaining_amount,
                                                                nvl(bi.bill_amount, 0) + nvl(ob.total_amount, 0) total_arrears_Two,
                                                                (case
                                                                  when nvl(bi.bill_amount, 0) + nvl(ob.total_amount, 0) -
                                                                       nvl(ca.amount, 0) < 0 then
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
                                                                               from t_client_bill b, t_client_bill_item i
                                                                              where b.id = i.bill_id
                                                                                and i.waybill_num = o.waybill_num
                                                                                and b.status <> 0)
                                                                      group by o.client_id) ob
                                                             on ob.client_id = c. id) c
                                                on cb.client_id = c.id
                                             where cb.client_id = {0}
                                               and cb.id in
                                                   (select cbi.bill_id from t_client_bill_item cbi where 1 = 1)
                                             order by cb.id desc", ClientId);
                // bill_amount sums the items of the client's statements whose payment_status is
                // not 1 and status is not 0 (a null in either also drops the statement, since <>
                // with null is not true). total_amount sums the client's orders whose waybill is
                // in no statement with a status other than 0. remaining_amount is credit_limit
                // minus total_amount, e.g. 5000 - 1200 = 3800. total_arrears adds both sums and
                // subtracts the balance, floored at zero: 300 + 200 - 100 = 400, but with a
                // balance of 800 it gives 0.
                if (!string.IsNullOrEmpty(sql))
                {
                    // A new worker is made for each query, so two quick executions run two
                    // workers, and whichever finishes last sets DataList.
                    BackgroundWorker bw = new BackgroundWorker();
                    // DoWork runs on a pool thread, so DataList and IsLoading are set off the UI
                    // thread here.
                    bw.DoWork += (sender, e) =>
                    {
                        // This inner try keeps the exception out of RunWorkerCompleted, where
                        // reading e.Result for a failed worker would throw again.
                        try
                        {
                            // Emptying the old rows first stops stale statements from showing
                            // while the new query runs.
                            Application.Current.Dispatcher.Invoke(new Action(() => DataList?.Clear()));
                            // Set only after the clear has run, because Dispatcher.Invoke waits
                            // until the UI thread has finished it.
                            IsLoading = true;
                            // The columns come back as the statement fields plus the per-statement
                            // totals bill_amount, bill_weight and num (item count).
                            DataTable table = Core.Proxy.DataRequest.Query(sql, DataColumnUtils.IsSelectedDefaultFalse, true);
                            // The table reaches the completion handler through e.Result instead of
                            // being assigned to DataList from the worker thread.
                            e.Result = table;
                        }
                        catch (Exception ex)
                        {
                            // On failure e.Result stays null, so the completed handler sets
                            // DataList to null and shows no toast.
                            MessageBox.Show(ex.Message);
                        }

                    };

                    // RunWorkerCompleted is raised on the thread that started the worker, here the
                    // UI thread.
                    bw.RunWorkerCompleted += (sender, e) =>
                    {
                        // A null result passes through the cast as null, so DataList is replaced
                        // even when the query failed.
                        DataList = (DataTable)e.Result;
                        // An empty result means no shipment of this client has been billed yet.
                        if (DataList != null && DataList.Rows.Count.Equals(0))
                        {
                            // TryGet, as in ResourceUtils.Enum, falls back to the key text when
                            // the resource is missing, so a toast always shows something.
                            Toast.Show(Core.Proxy.Language.TryGet("Lang.WaybillNotInBill"));
                        }
                        // Cleared on both success and failure, since the DoWork catch keeps the
                        // worker from faulting.
                        IsLoading = false;
                    };
                    // Returns at once, so Query ends before any rows arrive and a caller cannot
                    // read DataList straight after it.
                    bw.RunWorkerAsync();
                }
            }
            catch (Exception ex)
            {
                // This catches only failures in building the text and starting the worker; query
                // errors are caught inside DoWork.
                MessageBox.Show(ex.Message);
            }
        }
        #endregion
        #endregion
    }
}
