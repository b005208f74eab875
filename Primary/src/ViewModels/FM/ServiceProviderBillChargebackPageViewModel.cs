/*
 * Lists service provider payment records in a page grid, filtered by payment date range, bill
 * number and service provider. It also opens a dialog for adding a record. The constructor sets
 * menu visibility from the "W_ServiceProviderPayment" permission, wires the commands and runs
 * Query at once with empty filters. Query builds a WHERE clause with ? placeholders plus a
 * parallel parameter list. It runs the query on a BackgroundWorker and toggles IsLoading around
 * it. Add reruns Query only when the dialog returns true.
 */
using Core.Proxy;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;

namespace Primary.ViewModels.FM
{
    class ServiceProviderBillChargebackPageViewModel : NotificationObject
    {
        private DataTable _dataTable;
        private DateTime? _beginDate;
        private DateTime? _endDate;
        private string _billNum;
        private int? _serviceProviderId;
        private string _waybillNumber;
        private string _transportNumber;
        private DataRowView _row;
        /// <summary>
        /// Bound visibility of the payment menu, fixed once in the constructor by the permission
        /// check.
        /// </summary>
        private Visibility _menuVisible;


        /// <summary>
        /// 查询
        /// </summary>
        public DelegateCommand QueryCommand { get; private set; }

        /// <summary>
        /// 添加账单
        /// </summary>
        public DelegateCommand AddCommand { get; private set; }
        /// <summary>
        /// True while a background query is running, so the page can show a loading state.
        /// </summary>
        private bool _isLoading = false;

        public ServiceProviderBillChargebackPageViewModel()
        {

            // Users without the permission get the menu collapsed rather than disabled.
            if (Core.Proxy.UserPermition.HasPermition("W_ServiceProviderPayment")) {
                MenuVisible = Visibility.Visible;
            }else
            {
                MenuVisible = Visibility.Collapsed;
            }
            AddCommand = new DelegateCommand(Add);
            QueryCommand = new DelegateCommand(Query);
            // The first load runs with every filter empty, so it shows the 100 most recent
            // records.
            Query();
        }
        public bool IsLoading
        {
            get { return _isLoading; }
            set { _isLoading = value; RaisePropertyChanged("IsLoading"); }
        }
        public DataTable DataTable
        {
            get { return _dataTable; }
            set
            {
                _dataTable = value;
                RaisePropertyChanged("DataTable");
            }
        }

        public DateTime? BeginDate
        {
            get { return _beginDate; }
            set
            {
                _beginDate = value;
                RaisePropertyChanged("BeginDate");
            }
        }

        public DateTime? EndDate
        {
            get { return _endDate; }
            set
            {
                _endDate = value;
                RaisePropertyChanged("EndDate");
            }
        }

        public string BillNum
        {
            get { return _billNum; }
            set
            {
                _billNum = value;
                RaisePropertyChanged("BillNum");
            }
        }
        public int? ServiceProviderId
        {
            get { return _serviceProviderId; }
            set
            {
                _serviceProviderId = value;
                RaisePropertyChanged("ServiceProviderId");
            }
        }
        public string WaybillNumber
        {
            get { return _waybillNumber; }
            set
            {
                _waybillNumber = value;
                RaisePropertyChanged("WaybillNumber");
            }
        }

        public string TransportNumber
        {
            get { return _transportNumber; }
            set
            {
                _transportNumber = value;
                RaisePropertyChanged("TransportNumber");
            }
        }

        public DataRowView Row
        {
            get { return _row; }
            set
            {
                _row = value;
                RaisePropertyChanged("Row");
            }
        }
        public Visibility MenuVisible
        {
            get { return _menuVisible; }
            set
            {
                _menuVisible = value;
                this.RaisePropertyChanged("MenuVisible");
            }
        }
        /// <summary>
        /// 查询
        /// </summary>
        public void Query()
        {
            try
            {
                // Each value is added in the same order as its ? placeholder is appended to
                // sqlWhere, since parameters bind by position.
                List<object> parameters = new List<object>();

                string sqlWhere = "";

                if (BeginDate.HasValue)
                {
                    // Formats the date with the invariant culture as yyyy-MM-dd for to_date.
                    string beginDateStr = BeginDate.Value.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                    parameters.Add(beginDateStr);
                    sqlWhere += " and trunc(spb.payment_date)>=to_date(?,'yyyy-MM-dd')";
                }

                // trunc drops the time of day, so the end date is inclusive; a payment made at
                // 23:59 on the end date still matches.
                if (EndDate.HasValue)
                {
                    string endDateStr = EndDate.Value.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                    parameters.Add(endDateStr);
                    sqlWhere += " and trunc(spb.payment_date)<=to_date(?,'yyyy-MM-dd')";
                }
                if (!string.IsNullOrEmpty(BillNum))
                {
                    // Wrapping the text in % matches any bill number that contains it, so "05"
                    // finds "A2050" and "0512".
                    parameters.Add("%" + BillNum + "%");
                    sqlWhere += " AND SPB.BILL_NUM like ?";
                }
                if (ServiceProviderId.HasValue)
                {
                    parameters.Add(ServiceProviderId);
                    sqlWhere += " and spb.service_provider_id = ?";
                }

                // The ordering is added after all filters because it must close the inner query
                // text.
                sqlWhere += " order by spb.id desc";

                // The limit is applied outside the ordered query, so it keeps the 100 rows with
                // the highest ids.
                string sql = string.Format(@"
                                select * from (select spb.id,
                                       spb.service_provider_id,
                                       sp.name as service_provider_name,
                                       spb.bill_num,
                                       spb.amount,
                                       to_char(spb.payment_date,'yyyy-mm-dd hh24:mi') as payment_date,
                                       spb.description,
                                       spb.create_user,
                                       to_char(spb.create_date,'yyyy-mm-dd hh24:mi') as create_date,
                                       spb.status,
                                       spb.memo
                                       from t_service_provider_payment spb
                                       left join t_service_provider sp
                                            on sp.id = spb.service_provider_id
                                       where 1=1
                                    {0}) where rownum<=100
                                    ", sqlWhere);
                if (!string.IsNullOrEmpty(sql))
                {

                    // Clears the rows on screen at once, before the new result arrives.
                    DataTable?.Clear();
                    // DoWork runs on a thread-pool thread, while RunWorkerCompleted is raised back
                    // on the thread that started the worker.
                    BackgroundWorker worker = new BackgroundWorker();
                    worker.DoWork += (object sender, DoWorkEventArgs e) =>
                    {
                        try
                        {
                            IsLoading = true;
                            // The positional parameter array fills the ? placeholders in order.
                            DataTable dt = DataRequest.Query(sql, parameters.ToArray(), Utils.DataColumnUtils.IsSelectedDefaultFalse, true);//转换datatable
                            e.Result = dt;

                        }
                        catch (Exception ex)
                        {
                            // A caught error leaves e.Result null, so the completed handler then
                            // sets DataTable to null and the grid empties.
                            System.Windows.MessageBox.Show(ex.Message);
                        }
                    };
                    worker.RunWorkerCompleted += (object sender, RunWorkerCompletedEventArgs e) =>
                    {
                        // Replacing the whole table raises one DataTable notification, and
                        // IsLoading is cleared whether or not the query succeeded.
                        DataTable = e.Result as DataTable;
                        IsLoading = false;
                    };
                    worker.RunWorkerAsync();
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }



        /// <summary>
        /// Shows the add dialog modally and requeries only when it reports success through a true
        /// DialogResult.
        /// </summary>
        public void Add()
        {
            try
            {

                Views.FM.ServiceProviderBillAddChargebackWindow view = new Views.FM.ServiceProviderBillAddChargebackWindow();
                bool? result = view.ShowDialog();
                if (result == true)
                {
                    this.Query();
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }
}
