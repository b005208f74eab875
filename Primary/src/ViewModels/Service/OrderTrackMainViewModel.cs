/*
 * Loads a table of orders, each paired with its most recent tracking entry, as soon as the view
 * model is built. Query builds one SQL text, a BackgroundWorker's DoWork fetches a DataTable, and
 * RunWorkerCompleted assigns it to DataTable and clears IsLoading. IsLoading is true from the
 * start of the fetch until the completed handler runs, so a bound view can show progress during
 * that time.
 */
using Core.Proxy;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Primary.Utils;
using System;
using System.ComponentModel;
using System.Data;
using System.Windows;

namespace Primary.ViewModels.Service
{
    class OrderTrackMainViewModel : NotificationObject
    {
        public DelegateCommand QueryCommand { get; private set; }

        /// <summary>
        /// True while a fetch is in flight. It is set in DoWork and cleared in RunWorkerCompleted
        /// whether or not the fetch succeeded.
        /// </summary>
        private bool _isLoading;
        public bool IsLoading
        {
            get { return _isLoading; }
            set
            {
                _isLoading = value;
                RaisePropertyChanged("IsLoading");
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
        /// Query result for binding. It is null while loading and also after a failed fetch.
        /// </summary>
        private DataTable _dataTable;
        public DataTable DataTable
        {
            get { return _dataTable; }
            set
            {
                _dataTable = value;
                RaisePropertyChanged("DataTable");
            }
        }

        public OrderTrackMainViewModel()
        {
            QueryCommand = new DelegateCommand(Query);
            // Runs the first query at construction, so data starts loading as soon as the view
            // model exists.
            QueryCommand.Execute();
        }

        public void Query()
        {
            try
            {
                string whereStr = "";
                // Extra condition appended to the outer WHERE through {0}. It must begin with
                // "and" because it follows the client id join condition.
                whereStr += "and c.name like '%selnovo%'";

                // The inner subqueries number each order's track rows by CREATE_DATE, newest
                // first, and keep rn 1, so each order keeps only its latest track; for example,
                // three rows at different times leave just the newest. Inbound orders supply
                // SHIPPING_NUM and outbound orders supply WAYBILL_NUM as ORDER_NUM, tagged IN or
                // OUT. UNION then merges them, dropping identical rows, before the join to the
                // client table.
                string sql = string.Format(@"
                                SELECT o.*, c.name
                  FROM (SELECT t.ID TRACK_ID,
                               t.SEND_ORDER_ID,
                               t.POS,
                               t.PLACE,
                               t.INFO,
                               t.STATUS TRACK_STATUS,
                               t.MEMO TRACK_MEMO,
                               t.CREATE_USER TRACK_CUSER,
                               t.CREATE_DATE TRACK_CDATE,
                               t.MODIFY_USER TRACK_MUSER,
                               t.MODIFY_DATE TRACK_MDATE,
                               s.ID ORDER_ID,
                               S.SHIPPING_NUM ORDER_NUM,
                               S.CLIENT_ID,
                               S.DEPOT_CODE,
                               S.STATUS,
                               S.MEMO,
                               S.CREATE_USER,
                               S.CREATE_DATE,
                               S.MODIFY_USER,
                               S.MODIFY_DATE,
                               S.SOURCE,
                               'IN' ORDER_TYPE
                          from (SELECT *
                                  FROM (select t.*,
                                               row_number() over(partition by T.SEND_ORDER_ID order by T.CREATE_DATE desc) rn
                                          from T_ORDER_TRACK t)
                                 where rn = '1') t,
                               T_SENDIN_ORDER s
                         where t.send_order_id = s.id
                        union
                        SELECT t.ID TRACK_ID,
                               t.SEND_ORDER_ID,
                               t.POS,
                               t.PLACE,
                               t.INFO,
                               t.STATUS TRACK_STATUS,
                               t.MEMO TRACK_MEMO,
                               t.CREATE_USER TRACK_CUSER,
                               t.CREATE_DATE TRACK_CDATE,
                               t.MODIFY_USER TRACK_MUSER,
                               t.MODIFY_DATE TRACK_MDATE,
                               s.ID ORDER_ID,
                               S.WAYBILL_NUM ORDER_NUM,
                               S.CLIENT_ID,
                               S.DEPOT_CODE,
                               S.STATUS,
                               S.MEMO,
                               S.CREATE_USER,
                               S.CREATE_DATE,
                               S.MODIFY_USER,
                               S.MODIFY_DATE,
                               S.SOURCE,
                               'OUT' ORDER_TYPE
                          from (SELECT *
                                  FROM (select t.*,
                                               row_number() over(partition by T.SEND_ORDER_ID order by T.CREATE_DATE desc) rn
                                          from T_ORDER_TRACK t)
                                 where rn = '1') t,
                               T_SENDOUT_ORDER s
                         where t.send_order_id = s.id) o,
                       t_Client c
                 where o.Client_id = c.id {0}
                ", whereStr);

                if (!string.IsNullOrEmpty(sql))
                {
                    BackgroundWorker worker = new BackgroundWorker();
                    worker.DoWork += (sender, e) =>
                    {
                        try
                        {
                            // Cleared before the fetch so the view shows no stale rows while the
                            // new query runs.
                            DataTable = null;
                            IsLoading = true;

                            DataTable dt = DataRequest.Query(sql, DataColumnUtils.IsSelectedDefaultFalse);

                            // Handed to RunWorkerCompleted through e.Result. If the query throws,
                            // the catch below leaves e.Result null.
                            e.Result = dt;
                        }
                        catch (Exception exception)
                        {
                            MessageBox.Show(exception.Message);
                        }
                    };

                    worker.RunWorkerCompleted += (sender, e) =>
                    {
                        // The cast accepts null, so a failed fetch ends with DataTable set to null
                        // rather than with an error.
                        DataTable = (DataTable)e.Result;
                        IsLoading = false;
                    };
                    worker.RunWorkerAsync();
                }
            }
            catch (Exception e)
            {
                // Catches failures in building the SQL or starting the worker. Errors inside
                // DoWork are handled by its own catch.
                MessageBox.Show(e.Message);
            }
        }
    }
}
