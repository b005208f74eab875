/*
 * Drives a dialog for picking the not-fully-paid bills of one service provider. Loaded is bound to
 * both the load and the filter commands. It queries the bills on a BackgroundWorker and publishes
 * them through Data, with IsLoading true meanwhile. OK copies every row whose IsSelected column is
 * true into DataRows and closes the dialog with a true result. Cancel just closes it.
 * ServiceProviderId must be set before Loaded runs, because it is formatted into the query.
 */
namespace Primary.ViewModels.FM {
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Data;
    using System.Windows;

    using Core.Proxy;
    using Microsoft.Practices.Prism.Commands;
    using Microsoft.Practices.Prism.ViewModel;

    using Primary.Views.WIN;

    public class BillSelectWindowViewModel : NotificationObject {
        #region  

        private int? _serviceProviderId;
        private DataTable _data;
        private string _keyWords;
        private bool _isLoading;

        #endregion

        #region  

        public DelegateCommand LoadedCommand { get; private set; }

        public DelegateCommand FilterCommand { get; private set; }

        public DelegateCommand<BillSelectWindow> OKCommand { get; private set; }

        public DelegateCommand<BillSelectWindow> CancelCommand { get; private set; }

        #endregion

        #region  

        public int? ServiceProviderId { get { return this._serviceProviderId; } set { this._serviceProviderId = value; this.RaisePropertyChanged("ServiceProviderId"); } }

        public DataTable Data { get { return this._data; } set { this._data = value; this.RaisePropertyChanged("Data"); } }
        public string KeyWords { get { return this._keyWords; } set { this._keyWords = value; this.RaisePropertyChanged("KeyWords"); } }

        public bool IsLoading { get { return _isLoading; } set { _isLoading = value; this.RaisePropertyChanged("IsLoading"); } }

        #endregion
        /// <summary>
        /// Filled by OK with the chosen rows. It is not cleared here, so rows are appended to
        /// whatever it already holds.
        /// </summary>
        private List<DataRow> _dataRows = new List<DataRow>();
        public List <DataRow>  DataRows { get { return _dataRows; } set { _dataRows = value; this.RaisePropertyChanged("DataRows"); } }

        /// <summary>
        /// Typed column layout matching the columns selected in Loaded: id, bill number, amount,
        /// amount still to pay, status, creation date and memo.
        /// </summary>
        private DataTable _template; 

        public BillSelectWindowViewModel() {
           

            this.LoadedCommand = new DelegateCommand(this.Loaded);
            // Filtering simply reruns Loaded with the same query.
            this.FilterCommand = new DelegateCommand(this.Loaded);
            this.OKCommand = new DelegateCommand<BillSelectWindow>(this.OK);
            this.CancelCommand = new DelegateCommand<BillSelectWindow>(this.Cancel);

            _template = new DataTable();
            _template.Columns.Add("ID", typeof(int));
            _template.Columns.Add("BILL_NUM", typeof(string));
            _template.Columns.Add("AMOUNT", typeof(decimal));
            _template.Columns.Add("TOPAY", typeof(decimal));
            _template.Columns.Add("STATUS", typeof(int));
            _template.Columns.Add("CREATE_DATE", typeof(DateTime));
            _template.Columns.Add("MEMO", typeof(string));

        }
        #region  

        public void Loaded() {
            var worker = new BackgroundWorker();
            // DoWork runs off the UI thread, so the query does not block the window.
            worker.DoWork += delegate (object sender, DoWorkEventArgs e) {
                try {
                    IsLoading = true;
                    DataTable data = this._template.Clone();
                 
                    // Lists the provider's bills whose payment_status is not 1. ToPay is the bill
                    // amount minus the summed payment_amount of pay items with the same bill_num,
                    // and nvl makes a bill with no pay items count as zero paid. For example,
                    // AMOUNT 500 with payments of 200 and 100 gives ToPay 200, and with no
                    // payments it gives 500.
                    string sql = string.Format(
                                    @"select t.id, t.BILL_NUM,
                                        t.AMOUNT,
                                       (t.amount - (select nvl(sum(payment_amount), 0)
                      FROM T_SERVICE_PROVIDER_PAY_ITEM
                     where bill_num = t.bill_num)) ToPay,
                                       t.payment_status STATUS,
                                        CREATE_DATE,
                                        MEMO
                                         from t_service_provider_bill t where  t.payment_status <>1 and t.service_provider_id = {0}", 
                                         this.ServiceProviderId);


                    data = DataRequest.Query(sql, Utils.DataColumnUtils.IsSelectedDefaultFalse, true);


                    this.Data = data;
                } catch (Exception ex) {
                    MessageBox.Show(ex.Message);
                }
            };
            // Runs after DoWork ends, also when DoWork caught an exception, so the loading flag is
            // always cleared.
            worker.RunWorkerCompleted += delegate (object sender, RunWorkerCompletedEventArgs e) {
                IsLoading = false;

            };
            worker.RunWorkerAsync();
        }
        #endregion

        /// <summary>
        /// With nothing loaded yet, OK does nothing and shows no message.
        /// </summary>
        public void OK(BillSelectWindow win) {
            if (this.Data == null) return;

            foreach (DataRow i in this.Data.Rows) {
                // Only a value that converts to exactly true counts. A null result of the nullable
                // conversion is treated as not selected.
                if (Converter.Convert<bool?>(i["IsSelected"]) == true ) {
                    this.DataRows.Add(i);
                }
            }

            // At least one selected row closes the dialog with a true result. With none, the user
            // is asked to tick rows and the dialog stays open.
            if (!this.DataRows.Count.Equals(0)) {
                win.DialogResult = true;
            }
            else {
                MessageBox.Show(Language.Get("Lang.PleaseCheckTheData"));
            }
        }

        /// <summary>
        /// A null window is ignored, and a failure while closing is shown rather than thrown.
        /// </summary>
        public void Cancel(Window win) {
            try { if (win!=null)win.Close(); } catch (Exception ex) { MessageBox.Show(ex.Message); }
        }
    }
}
