/*
 * Lists up to 100 service provider payment records, newest by id first, with optional filters on
 * payment date range, bill number and provider. Query adds one SQL condition and one positional
 * parameter for each filter that is set. It then runs the query on a BackgroundWorker and
 * publishes the rows through DataTable, with IsLoading marking the time in between. Add opens the
 * entry dialog and calls Query again afterwards, so both paths fill the same DataTable.
 */
using Core.Proxy;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Primary.Utils;
using Primary.Views.ServiceProvider;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Windows;

namespace Primary.ViewModels.ServiceProvider
{
    /// <summary>
    /// Lists provider payment records, capped at 100 rows, filtered by payment date range, bill
    /// number and provider.
    /// </summary>
    internal class ServiceProviderBillChargebackPageViewModel : NotificationObject
    {
        private System.Data.DataTable _dataTable;
        private DateTime? _beginDate;

        private DateTime? _endDate;

        private string _billNum;

        private int? _serviceProviderId; 

        private string _waybillNumber;

        private string _transportNumber;
 

        private bool _isLoading;
        private DataRowView _row;
        private Visibility _menuVisible;

        public DelegateCommand QueryCommand { get; private set; }
        public DelegateCommand AddCommand { get; private set; }
        public ServiceProviderBillChargebackPageViewModel()
        {

            this.AddCommand = new DelegateCommand(Add);
            this.QueryCommand = new DelegateCommand(Query);
            // Loads the list once when the page is created, with no filters set.
            this.Query();
        }

        /// <summary>
        /// Set to true inside the worker's DoWork and back to false in RunWorkerCompleted, so it
        /// covers only the time the query runs.
        /// </summary>
        public bool IsLoading
        {
            get => this._isLoading;
            set
            {
                this._isLoading = value;
                this.RaisePropertyChanged(nameof(IsLoading));
            }
        }
        /// <summary>
        /// Replaced as a whole on every load rather than filled row by row, so views bound to it
        /// get a single property change per query.
        /// </summary>
        public DataTable DataTable
        {
            get => this._dataTable;
            set
            {
                this._dataTable = value;
                this.RaisePropertyChanged(nameof(DataTable));
            }
        }
        public DateTime? BeginDate
        {
            get
            {
                return this._beginDate;
            }
            set
            {
                this._beginDate = value;
                this.RaisePropertyChanged(nameof(BeginDate));
            }
        }

        public DateTime? EndDate
        {
            get
            {
                return this._endDate;
            }
            set
            {
                this._endDate = value;
                this.RaisePropertyChanged(nameof(EndDate));
            }
        }

        public string BillNum
        {
            get
            {
                return this._billNum;
            }
            set
            {
                this._billNum = value;
                this.RaisePropertyChanged(nameof(BillNum));
            }
        }
         

        public int? ServiceProviderId
        {
            get
            {
                return this._serviceProviderId;
            }
            set
            {
                this._serviceProviderId = value;
                this.RaisePropertyChanged(nameof(ServiceProviderId));
            }
        }

        public string WaybillNumber
        {
            get
            {
                return this._waybillNumber;
            }
            set
            {
                this._waybillNumber = value;
                this.RaisePropertyChanged(nameof(WaybillNumber));
            }
        }

        public string TransportNumber
        {
            get
            {
                return this._transportNumber;
            }
            set
            {
                this._transportNumber = value;
                this.RaisePropertyChanged(nameof(TransportNumber));
            }
        }
        
        
        public DataRowView Row
        {
            get => this._row;
            set
            {
                this._row = value;
                this.RaisePropertyChanged(nameof(Row));
            }
        }
     


        public Visibility MenuVisible
        {
            get => this._menuVisible;
            set
            {
                this._menuVisible = value;
                this.RaisePropertyChanged(nameof(MenuVisible));
            }
        }

        /// <summary>
        /// The filter properties are read when the SQL is built, before the worker starts, so later
        /// edits to them do not affect a query that is already running.
        /// </summary>
        public void Query()
        {
            try
            {
                // Values are added in the same order as the ? placeholders appended to where,
                // because the parameters are positional; adding a clause without its value in the
                // same place shifts every later binding.
                var parameters = new List<object>();

                string where = "";
                // trunc removes the time of day from payment_date, so both date bounds include the
                // whole day. A payment made late on the chosen end date still matches.
                if (this.BeginDate.HasValue)
                {
                    // The date is written as invariant yyyy-MM-dd text for to_date(?,'yyyy-MM-dd').
                    var beginDate = BeginDate.Value.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                    parameters.Add(beginDate);
                    where += " and trunc(spb.payment_date)>=to_date(?,'yyyy-MM-dd')";
                }
                if (this.EndDate.HasValue)
                {
                    var endDate = EndDate.Value.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                    parameters.Add(endDate);
                    where += " and trunc(spb.payment_date)<=to_date(?,'yyyy-MM-dd')";
                }

                if (!string.IsNullOrEmpty(BillNum))
                {
                    // Wrapped in % so the bill number matches anywhere in BILL_NUM.
                    parameters.Add("%" + BillNum + "%");
                    where += " AND SPB.BILL_NUM like ?";
                }

                // The nullable int goes into the list as its boxed value, and the clause is added
                // only when it has a value.
                if (ServiceProviderId.HasValue)
                {
                    parameters.Add(ServiceProviderId);
                    where += " and spb.service_provider_id = ?";
                }
                 

                where += " order by spb.id desc";
                // The filters are placed after "where 1=1" so each clause can begin with "and".
                // The order by sits inside the subquery so rownum<=100 is applied to rows already
                // sorted by id descending, which keeps the 100 newest records and not an arbitrary
                // 100.
                var sql = $@"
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
                                    {where}) where rownum<=100
                                    ";
                if (string.IsNullOrEmpty(sql))
                    return;
                var backgroundWorker = new System.ComponentModel.BackgroundWorker();
                // The database call runs off the UI thread so the page stays responsive while it
                // loads.
                backgroundWorker.DoWork += (sender, e) =>
                {
                    try
                    {
                        this.IsLoading = true;
                        e.Result = DataRequest.Query(sql, parameters.ToArray(), DataColumnUtils.IsSelectedDefaultFalse, true);
                    }
                    catch (Exception ex)
                    {
                        // After an exception here e.Result stays null, so the completed handler
                        // sets DataTable to null and IsLoading to false.
                        MessageBox.Show(ex.Message);
                    }
                };
                // BackgroundWorker raises RunWorkerCompleted on the thread that started it when
                // that thread has a synchronization context, as the WPF UI thread does, so
                // DataTable is assigned there.
                backgroundWorker.RunWorkerCompleted += (sender, e) =>
                {
                    this.DataTable = (System.Data.DataTable)e.Result;
                    this.IsLoading = false;
                };
                // The old rows are cleared before the worker starts so the grid is empty while
                // loading. The ?. covers the first call from the constructor, when no table exists
                // yet.
                this.DataTable?.Clear();
                backgroundWorker.RunWorkerAsync();
            }
            catch (Exception ex)
            {
                // This catch covers only building the SQL and starting the worker; errors in the
                // query itself are handled inside DoWork.
                MessageBox.Show(ex.Message);
            }
        }
        public void Add()
        {
            try
            {
                // The window is created on each call, so every add starts from a fresh dialog.
                ServiceProviderBillAddChargebackWindow serviceProviderBillAddChargebackWindow = new ServiceProviderBillAddChargebackWindow();
                // Reloads the list only when the dialog closes with a true result, i.e. after a
                // successful save.
                if (serviceProviderBillAddChargebackWindow.ShowDialog() == true)
                    this.Query();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }
}
