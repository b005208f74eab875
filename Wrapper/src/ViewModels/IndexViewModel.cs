/*
 * Backs a work-order dashboard. A summary query fills six count properties, and a second query
 * fills a per-user table with one count column per order type. Each query is built by formatting a
 * filter string into the {0} slot of a SQL template. The filter joins an optional status
 * condition, an inclusive date range on the order's creation day and an optional user id, all
 * taken from the bound properties. Both queries run on BackgroundWorker threads: the summary
 * writes its properties from the worker, while the table is replaced in the completed handler.
 */
using Core.Proxy;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Primary.Utils;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;

namespace Wrapper.ViewModels
{
    public class IndexViewModel : NotificationObject
    {
        /// <summary>
        /// Template for the per-user breakdown. Its single {0} follows a fixed where clause, so the
        /// filter put there must start with a conjunction such as " and".
        /// </summary>
        private string sql;
        /// <summary>
        /// Template for the six summary counts, filled the same way. QueryBaseWithParam reads its
        /// result columns by their aliases.
        /// </summary>
        private string baseSql;
        /// <summary>
        /// The count properties hold text converted from the summary query result, and in this
        /// class only QueryBaseWithParam writes them.
        /// </summary>
        private string _totalCsc;
        public string TotalCsc
        {
            get { return _totalCsc; }
            set
            {
                _totalCsc = value;
                this.RaisePropertyChanged("TotalCsc");
            }
        }

        private string _processingCsc;
        public string ProcessingCsc
        {
            get { return _processingCsc; }
            set
            {
                _processingCsc = value;
                this.RaisePropertyChanged("ProcessingCsc");
            }
        }

        private string _waitingFeedBack;
        public string WaitingFeedBack
        {
            get { return _waitingFeedBack; }
            set
            {
                _waitingFeedBack = value;
                this.RaisePropertyChanged("WaitingFeedBack");
            }
        }

        private string _waitingJnetFeedBack;
        public string WaitingJnetFeedBack
        {
            get { return _waitingJnetFeedBack; }
            set
            {
                _waitingJnetFeedBack = value;
                this.RaisePropertyChanged("WaitingJnetFeedBack");
            }
        }

        private string _finishedCsc;
        public string FinishedCsc
        {
            get { return _finishedCsc; }
            set
            {
                _finishedCsc = value;
                this.RaisePropertyChanged("FinishedCsc");
            }
        }

        private string _timeOutCsc;
        public string TimeOutCsc
        {
            get { return _timeOutCsc; }
            set
            {
                _timeOutCsc = value;
                this.RaisePropertyChanged("TimeOutCsc");
            }
        }

        /// <summary>
        /// Replaced as a whole when a table query completes and cleared just before one starts. It
        /// becomes null after a table query fails.
        /// </summary>
        private DataTable _dataTable;
        public DataTable CscDistributeData
        {
            get { return _dataTable; }
            set
            {
                _dataTable = value;
                this.RaisePropertyChanged("CscDistributeData");
            }
        }

        private DataRowView _row;
        public DataRowView CscDistributeRow
        {
            get { return _row; }
            set
            {
                _row = value;
                this.RaisePropertyChanged("CscDistributeRow");
            }
        }

        /// <summary>
        /// True from the moment a table query starts on its worker until that query's completed
        /// handler runs; the summary query never touches it.
        /// </summary>
        private bool _isLoading = false;
        public bool IsLoading
        {
            get { return _isLoading; }
            set
            {
                _isLoading = value;
                this.RaisePropertyChanged("IsLoading");
            }
        }

        /// <summary>
        /// Both bounds default to the construction time, with the start moved back one day.
        /// Filtering compares truncated days, so the first query covers the previous and the
        /// current calendar day.
        /// </summary>
        private DateTime? _beginDate = DateTime.Now.AddDays(-1);
        public DateTime? BeginDate
        {
            get { return _beginDate; }
            set
            {
                _beginDate = value;
                this.RaisePropertyChanged("BeginDate");
            }
        }

        private DateTime? _endDate = DateTime.Now;
        public DateTime? EndDate
        {
            get { return _endDate; }
            set
            {
                _endDate = value;
                this.RaisePropertyChanged("EndDate");
            }
        }

        /// <summary>
        /// Passed through ToSqlNumber before it enters the SQL; null means no user filter.
        /// </summary>
        private string _custormServiceId;
        public string CustormServiceId
        {
            get { return _custormServiceId; }
            set
            {
                _custormServiceId = value;
                this.RaisePropertyChanged("CustormServiceId");
            }
        }
        public DelegateCommand<string> QueryCommand { get; private set; }
        public DelegateCommand LoadedCommand { get; private set; }

        public DelegateCommand TotalCscClickCommand { get; private set; }
        public DelegateCommand ProcessingCscClickCommand { get; private set; }
        public DelegateCommand WaitingFeedBackCscClickCommand { get; private set; }
        public DelegateCommand WaitingJnetFeedBackCscClickCommand { get; private set; }
        public DelegateCommand FinishedCscCscClickCommand { get; private set; }
        public DelegateCommand TimeOutCscCscClickCommand { get; private set; }
        public DelegateCommand SelectedCustormServiceCommand { get; private set; }
        public IndexViewModel()
        {
            // The first sum counts every joined row. Subtracting two DATE values gives days, hence
            // the factor 24 to get hours. TimeOutCsc counts orders not in status 30 whose rounded
            // age in hours is at least 24: an order 23.6 hours old rounds to 24 and is counted,
            // while one 23.4 hours old rounds to 23 and is not.
            baseSql = @"select 
               sum(case when 1=1 then 1 else 0 end) TotalCsc, 
               sum(case when o.status = 10 then 1 else 0 end) ProcessingCsc,
               sum(case when o.status = 20 then 1 else 0 end) WaitingFeedBack,
               sum(case when o.status = 11 then 1 else 0 end) WaitingJnetFeedBack,
               sum(case when o.status = 30 then 1 else 0 end) FinishedCsc,
               sum(case when o.status <> 30 and round((cast(SYSDATE AS DATE) - cast(o.create_date AS DATE)) * 24) > =24 then 1 else 0 end) TimeOutCsc
               FROM T_WORK_ORDER o 
               left join t_user u on o.user_id = u.id
               where 1=1 {0}";
            // Groups orders by the user's name, keeping only users with one of the listed role ids
            // and status 1. The counts are spread over sixteen columns, one for each type_id from
            // 1 to 16, so a type id outside that range adds to no column.
            sql = @"select u.name CustomerService,
                            sum(case when o.type_id=1 then 1 else 0 end) WorkOrderType1,
                            sum(case when o.type_id=2 then 1 else 0 end) WorkOrderType2,
                            sum(case when o.type_id=3 then 1 else 0 end) WorkOrderType3,
                            sum(case when o.type_id=4 then 1 else 0 end) WorkOrderType4,
                            sum(case when o.type_id=5 then 1 else 0 end) WorkOrderType5,
                            sum(case when o.type_id=6 then 1 else 0 end) WorkOrderType6,
                            sum(case when o.type_id=7 then 1 else 0 end) WorkOrderType7,
                            sum(case when o.type_id=8 then 1 else 0 end) WorkOrderType8,
                            sum(case when o.type_id=9 then 1 else 0 end) WorkOrderType9,
                            sum(case when o.type_id=10 then 1 else 0 end) WorkOrderType10,
                            sum(case when o.type_id=11 then 1 else 0 end) WorkOrderType11,
                            sum(case when o.type_id=12 then 1 else 0 end) WorkOrderType12,
                            sum(case when o.type_id=13 then 1 else 0 end) WorkOrderType13,
                            sum(case when o.type_id=14 then 1 else 0 end) WorkOrderType14,
                            sum(case when o.type_id=15 then 1 else 0 end) WorkOrderType15,
                            sum(case when o.type_id=16 then 1 else 0 end) WorkOrderType16
                            from t_work_order o
                            left join t_user u on o.user_id = u.id
                            left join t_user_role ur on ur.user_id=u.id
                            where ur.role_id in (26,30,33) and u.status=1 {0}
                            group by u.name";
            // Only the query command and the six status commands are created here.
            this.QueryCommand = new DelegateCommand<string>(Query);
            this.TotalCscClickCommand = new DelegateCommand(TotalCscClick);
            this.ProcessingCscClickCommand = new DelegateCommand(ProcessingCscClick);
            this.WaitingFeedBackCscClickCommand = new DelegateCommand(WaitingFeedBackCscClick);
            this.WaitingJnetFeedBackCscClickCommand = new DelegateCommand(WaitingJnetFeedBackCscClick);
            this.FinishedCscCscClickCommand = new DelegateCommand(FinishedCscCscClick);
            this.TimeOutCscCscClickCommand = new DelegateCommand(TimeOutCscCscClick);
        }

        /// <summary>
        /// With "Loaded", this refreshes the counts and then runs TotalCscClickCommand, which
        /// builds the same date and user filter again and loads the table without a status
        /// condition. Any other argument refreshes the counts and the table using the filter built
        /// here. In both cases the two queries run on separate workers and can finish in either
        /// order.
        /// </summary>
        private void Query(string type)
        {
            if(type == "Loaded")
            {
                var paramList = new List<dynamic>();
                var param = "";
                if (BeginDate != null)
                {
                    // The date is written into the SQL as a TO_DATE literal, and trunc drops the
                    // time of day from create_date, so both bounds are inclusive whole days. With
                    // begin and end on the same day, every order created on that day matches.
                    string v_beginDate = string.Format("{0}{1}{2}", "TO_DATE('", BeginDate?.ToString("yyyy-MM-dd"), "','yyyy-MM-dd')");
                    param += string.Format(" AND trunc(o.create_date)>={0}", v_beginDate);
                }

                if (EndDate != null)
                {
                    string v_endDate = string.Format("{0}{1}{2}", "TO_DATE('", EndDate?.ToString("yyyy-MM-dd"), "','yyyy-MM-dd')");
                    param += string.Format(" AND trunc(o.create_date)<={0}", v_endDate);
                }

                if (CustormServiceId != null)
                {
                    param += string.Format(" and u.id = {0}", ToSqlNumber(CustormServiceId));
                }
                QueryBaseWithParam(param, paramList);
                TotalCscClickCommand.Execute();
            }
            else
            {
                var paramList = new List<dynamic>();
                var param = "";
                if (BeginDate != null)
                {
                    string v_beginDate = string.Format("{0}{1}{2}", "TO_DATE('", BeginDate?.ToString("yyyy-MM-dd"), "','yyyy-MM-dd')");
                    param += string.Format(" AND trunc(o.create_date)>={0}", v_beginDate);
                }

                if (EndDate != null)
                {
                    string v_endDate = string.Format("{0}{1}{2}", "TO_DATE('", EndDate?.ToString("yyyy-MM-dd"), "','yyyy-MM-dd')");
                    param += string.Format(" AND trunc(o.create_date)<={0}", v_endDate);
                }
                if (CustormServiceId != null)
                {
                    param += string.Format(" and u.id = {0}", ToSqlNumber(CustormServiceId));
                }
                QueryBaseWithParam(param, paramList);
                QueryWithParam(param, paramList);
            }
        }

        /// <summary>
        /// Loads the table with no status condition; " and 1=1" adds nothing to the filter.
        /// </summary>
        private void TotalCscClick()
        {
            var paramList = new List<dynamic>();
            var param = " and 1=1";
            if (BeginDate != null)
            {
                string v_beginDate = string.Format("{0}{1}{2}", "TO_DATE('", BeginDate?.ToString("yyyy-MM-dd"), "','yyyy-MM-dd')");
                param += string.Format(" AND trunc(o.create_date)>={0}", v_beginDate);
            }

            if (EndDate != null)
            {
                string v_endDate = string.Format("{0}{1}{2}", "TO_DATE('", EndDate?.ToString("yyyy-MM-dd"), "','yyyy-MM-dd')");
                param += string.Format(" AND trunc(o.create_date)<={0}", v_endDate);
            }
            if (CustormServiceId != null)
            {
                param += string.Format(" and u.id = {0}", ToSqlNumber(CustormServiceId));
            }
            QueryWithParam(param, paramList);
        }

        private void ProcessingCscClick()
        {
            var paramList = new List<dynamic>();
            // The same filter as TotalCscClick, plus the status condition that the ProcessingCsc
            // column of baseSql counts.
            var param = " and 1=1 and o.status = 10";
            if (BeginDate != null)
            {
                string v_beginDate = string.Format("{0}{1}{2}", "TO_DATE('", BeginDate?.ToString("yyyy-MM-dd"), "','yyyy-MM-dd')");
                param += string.Format(" AND trunc(o.create_date)>={0}", v_beginDate);
            }

            if (EndDate != null)
            {
                string v_endDate = string.Format("{0}{1}{2}", "TO_DATE('", EndDate?.ToString("yyyy-MM-dd"), "','yyyy-MM-dd')");
                param += string.Format(" AND trunc(o.create_date)<={0}", v_endDate);
            }
            if (CustormServiceId != null)
            {
                param += string.Format(" and u.id = {0}", ToSqlNumber(CustormServiceId));
            }
            QueryWithParam(param, paramList);
        }

        private void WaitingFeedBackCscClick()
        {
            var paramList = new List<dynamic>();
            // Adds the status condition counted by the WaitingFeedBack column of baseSql.
            var param = " and 1=1 and o.status = 20";
            if (BeginDate != null)
            {
                string v_beginDate = string.Format("{0}{1}{2}", "TO_DATE('", BeginDate?.ToString("yyyy-MM-dd"), "','yyyy-MM-dd')");
                param += string.Format(" AND trunc(o.create_date)>={0}", v_beginDate);
            }

            if (EndDate != null)
            {
                string v_endDate = string.Format("{0}{1}{2}", "TO_DATE('", EndDate?.ToString("yyyy-MM-dd"), "','yyyy-MM-dd')");
                param += string.Format(" AND trunc(o.create_date)<={0}", v_endDate);
            }
            if (CustormServiceId != null)
            {
                param += string.Format(" and u.id = {0}", ToSqlNumber(CustormServiceId));
            }
            QueryWithParam(param, paramList);
        }

        private void WaitingJnetFeedBackCscClick()
        {
            var paramList = new List<dynamic>();
            // Adds the status condition counted by the WaitingJnetFeedBack column of baseSql.
            var param = " and 1=1 and o.status = 11";
            if (BeginDate != null)
            {
                string v_beginDate = string.Format("{0}{1}{2}", "TO_DATE('", BeginDate?.ToString("yyyy-MM-dd"), "','yyyy-MM-dd')");
                param += string.Format(" AND trunc(o.create_date)>={0}", v_beginDate);
            }

            if (EndDate != null)
            {
                string v_endDate = string.Format("{0}{1}{2}", "TO_DATE('", EndDate?.ToString("yyyy-MM-dd"), "','yyyy-MM-dd')");
                param += string.Format(" AND trunc(o.create_date)<={0}", v_endDate);
            }
            if (CustormServiceId != null)
            {
                param += string.Format(" and u.id = {0}", ToSqlNumber(CustormServiceId));
            }
            QueryWithParam(param, paramList);
        }

        private void FinishedCscCscClick()
        {
            var paramList = new List<dynamic>();
            // Adds the status condition counted by the FinishedCsc column of baseSql.
            var param = " and 1=1 and o.status = 30";
            if (BeginDate != null)
            {
                string v_beginDate = string.Format("{0}{1}{2}", "TO_DATE('", BeginDate?.ToString("yyyy-MM-dd"), "','yyyy-MM-dd')");
                param += string.Format(" AND trunc(o.create_date)>={0}", v_beginDate);
            }

            if (EndDate != null)
            {
                string v_endDate = string.Format("{0}{1}{2}", "TO_DATE('", EndDate?.ToString("yyyy-MM-dd"), "','yyyy-MM-dd')");
                param += string.Format(" AND trunc(o.create_date)<={0}", v_endDate);
            }
            if (CustormServiceId != null)
            {
                param += string.Format(" and u.id = {0}", ToSqlNumber(CustormServiceId));
            }
            QueryWithParam(param, paramList);
        }

        private void TimeOutCscCscClick()
        {
            var paramList = new List<dynamic>();
            // Uses the same age rule as the TimeOutCsc column. SYSDATE is read when the query
            // runs, so an order can enter this set between two clicks.
            var param = " and 1=1 and o.status <> 30 and round((cast(SYSDATE AS DATE) -cast(o.create_date AS DATE)) *24) > = 24";
            if (BeginDate != null)
            {
                string v_beginDate = string.Format("{0}{1}{2}", "TO_DATE('", BeginDate?.ToString("yyyy-MM-dd"), "','yyyy-MM-dd')");
                param += string.Format(" AND trunc(o.create_date)>={0}", v_beginDate);
            }

            if (EndDate != null)
            {
                string v_endDate = string.Format("{0}{1}{2}", "TO_DATE('", EndDate?.ToString("yyyy-MM-dd"), "','yyyy-MM-dd')");
                param += string.Format(" AND trunc(o.create_date)<={0}", v_endDate);
            }
            if (CustormServiceId != null)
            {
                param += string.Format(" and u.id = {0}", ToSqlNumber(CustormServiceId));
            }
            QueryWithParam(param, paramList);
        }

        /// <summary>
        /// Returns the value reparsed as a 64-bit integer in invariant form, or the text NULL when
        /// it does not parse. Leading and trailing spaces and a sign are accepted: " 42 " becomes
        /// 42 and "-3" stays -3. Input like "abc", or a number beyond the long range, becomes NULL.
        /// Since u.id = NULL is never true, that filter then matches no rows.
        /// </summary>
        private static string ToSqlNumber(string value)
        {
            long number;
            return long.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out number)
                ? number.ToString(CultureInfo.InvariantCulture)
                : "NULL";
        }

        /// <summary>
        /// Formats the filter into the per-user template and passes the result through
        /// SqlUtils.ConvertSql; nothing runs if that returns null or empty. paramList is empty in
        /// every caller here, so all filter values travel inside the SQL text.
        /// </summary>
        private void QueryWithParam(string param, List<object> paramList)
        {
            var sql = SqlUtils.ConvertSql(string.Format(this.sql, param), 100, 0);
            if (!string.IsNullOrEmpty(sql))
            {
                // Each call starts its own worker. If calls overlap, the last one to finish sets
                // the table.
                var bw = new BackgroundWorker();
                bw.DoWork += (sender, e) =>
                {
                    try
                    {
                        // This clears the current table on the UI thread before the new data
                        // arrives, so the old rows disappear while IsLoading is true.
                        Application.Current.Dispatcher.Invoke(new Action(() => CscDistributeData?.Clear()));
                        IsLoading = true;
                        // The table goes back through e.Result rather than being assigned here, so
                        // the property changes in the completed handler.
                        var dt = DataRequest.Query(sql, paramList.ToArray(), DataColumnUtils.IsSelectedDefaultFalse, true);
                        e.Result = dt;
                    }
                    catch (Exception ex)
                    {
                        // On failure the message is shown from the worker thread and e.Result
                        // stays null. The completed handler then sets CscDistributeData to null
                        // and clears IsLoading.
                        MessageBox.Show(ex.Message);
                    }
                };
                // BackgroundWorker raises this on the synchronization context that was current at
                // RunWorkerAsync, normally the UI thread when started from a command.
                bw.RunWorkerCompleted += (sender, e) =>
                {
                    CscDistributeData = (DataTable)e.Result;
                    IsLoading = false;
                };
                bw.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Same flow as QueryWithParam but against baseSql. It passes 1 instead of 100 to
        /// ConvertSql and reads a single dictionary result instead of a table.
        /// </summary>
        private void QueryBaseWithParam(string param, List<object> paramList)
        {
            var sql = SqlUtils.ConvertSql(string.Format(this.baseSql, param), 1, 0);
            if (!string.IsNullOrEmpty(sql))
            {
                var bw = new BackgroundWorker();
                bw.DoWork += (sender, e) =>
                {
                    try
                    {
                        // If the result is null, the six count properties keep their previous
                        // values.
                        var dt = DataRequest.QueryDictionary(sql, paramList.ToArray(), true);
                        if(dt != null)
                        {
                            // The keys are the upper-case forms of the aliases in baseSql, so
                            // renaming an alias there means changing the matching key here.
                            TotalCsc = Converter.Convert<string>(dt["TOTALCSC"]);
                            ProcessingCsc = Converter.Convert<string>(dt["PROCESSINGCSC"]);
                            WaitingFeedBack = Converter.Convert<string>(dt["WAITINGFEEDBACK"]);
                            WaitingJnetFeedBack = Converter.Convert<string>(dt["WAITINGJNETFEEDBACK"]);
                            FinishedCsc = Converter.Convert<string>(dt["FINISHEDCSC"]);
                            TimeOutCsc = Converter.Convert<string>(dt["TIMEOUTCSC"]);
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure leaves all six counts unchanged.
                        MessageBox.Show(ex.Message);
                    }
                };
                bw.RunWorkerCompleted += (sender, e) =>
                {
                   
                };
                bw.RunWorkerAsync();
            }
        }
    }
}
