/*
 * Backs a customer analysis screen. Filter inputs live in a keyed dictionary plus a date range,
 * and Query turns them into an Oracle-style SQL condition string and loads the joined client and
 * inbound-order-count result into a bindable DataTable. The command parameter decides whether the
 * filters apply or only the default status exclusion. The selected row feeds Report, which builds
 * a per-month order count query for that client and hands it to a report dialog, while select-all
 * writes straight into the loaded table's IsSelected column.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Core.Proxy;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Primary.Utils;
using System.Windows;

namespace Primary.ViewModels.CustomerManage
{
    public class CustomerDataAnalysisViewModel : NotificationObject
    {
        /// <summary>
        /// 增加
        /// </summary>
        public DelegateCommand AddCommand { get; private set; }

        /// <summary>
        /// 修改
        /// </summary>
        public DelegateCommand UpdateCommand { get; private set; }

        /// <summary>
        /// 删除
        /// </summary>
        public DelegateCommand DeleteCommand { get; private set; }

        /// <summary>
        /// 刷新
        /// </summary>
        public DelegateCommand<string> RefreshCommand { get; private set; }

        /// <summary>
        /// 查询
        /// </summary>
        public DelegateCommand<string> QueryCommand { get; private set; }

        // 查看报表
        public DelegateCommand<string> ReportCommand { get; private set; }

        /// <summary>
        /// Replaced as a whole by each successful Query; the setter raises the change so the bound
        /// grid picks up the new table.
        /// </summary>
        private DataTable _dataTable;
        /// <summary>
        /// 表格数据源
        /// </summary>
        public DataTable DataTable
        {

            get
            {
                return _dataTable;
            }
            set
            {
                _dataTable = value;
                this.RaisePropertyChanged("DataTable");
            }
        }

        /// <summary>
        /// Currently selected grid row; Report reads its ID column and refuses to run while this is
        /// null.
        /// </summary>
        private DataRowView _row = null;
        public DataRowView Row
        {
            get
            {
                return _row;
            }
            set
            {
                _row = value;
                this.RaisePropertyChanged("Row");
            }
        }

        /// <summary>
        /// Tri-state header checkbox value; null stands for a partial selection.
        /// </summary>
        private bool? _IsSelectAll = false;
        public bool? IsSelectAll
        {
            get { return _IsSelectAll; }
            set
            {
                _IsSelectAll = value;
                // A null value only raises the notification without touching rows, and nothing is
                // written before the first table is loaded.
                if (_IsSelectAll.HasValue && DataTable != null)
                {
                    foreach (DataRow item in DataTable.Rows)
                    {
                        // Relies on the loaded table carrying an IsSelected column, which is why
                        // Query loads with DataColumnUtils.IsSelectedDefaultFalse.
                        item["IsSelected"] = value;
                    }
                }
                this.RaisePropertyChanged("IsSelectAll");
            }
        }

        /// <summary>
        /// Filter values keyed by name; Query reads every key through the indexer, so all six keys
        /// must exist before any query runs.
        /// </summary>
        private Dictionary<string, object> _data = new Dictionary<string, object>();
        public Dictionary<string, object> Data
        {
            get
            {
                return _data;
            }
            set
            {
                _data = value;
                this.RaisePropertyChanged("Data");
            }
        }

        /// <summary>
        /// Optional inclusive lower bound on the client creation day; null means no lower bound.
        /// </summary>
        private DateTime? _startTime;
        public DateTime? StartTime
        {
            get
            {
                return _startTime;
            }
            set
            {
                _startTime = value;
                this.RaisePropertyChanged("StartTime");
            }
        }

        /// <summary>
        /// Optional inclusive upper bound on the client creation day; null means no upper bound.
        /// </summary>
        private DateTime? _endTime;
        public DateTime? EndTime
        {
            get
            {
                return _endTime;
            }
            set
            {
                _endTime = value;
                this.RaisePropertyChanged("EndTime");
            }
        }

        /// <summary>
        /// Seeds the filter keys before wiring the commands, because the initial query below
        /// already reads them.
        /// </summary>
        public CustomerDataAnalysisViewModel()
        {
            // Empty strings mean no filter for these fields, so the first query filters on status
            // alone.
            this.Data.Add("ACCOUNT", "");
            this.Data.Add("TELEPHONE", "");
            this.Data.Add("EMAIL", "");
            this.Data.Add("MANAGENAME", "");
            this.Data.Add("NAME", "");
            // Null here means the status 1 rows are excluded rather than matching one status.
            this.Data.Add("STATUS", null); //客户状态添加

            // Refresh and Query share one handler; only the command parameter decides which branch
            // runs.
            ReportCommand = new DelegateCommand<string>(Report);
            RefreshCommand = new DelegateCommand<string>(Query);
            QueryCommand = new DelegateCommand<string>(Query);

            //初始查询
            QueryCommand.Execute("查询");
        }

        /// <summary>
        /// Any parameter other than "查询" skips every filter except excluding status 1, so a refresh
        /// ignores the entered criteria.
        /// </summary>
        public void Query(string ClickButton)
        {
            try
            {
                string whereSql1 = "";
                if (ClickButton == "查询")
                {
                    // Status is either excluded at 1 when unset or matched exactly when set, never
                    // both.
                    if (this.Data["STATUS"] == null)
                    {
                        whereSql1 += string.Format("AND T .STATUS!=1");
                    }
                    if (this.Data["STATUS"] != null)
                    {
                        whereSql1 += string.Format("AND T .STATUS='{0}'", this.Data["STATUS"].ToString());
                    }
                    // A filter entry set to null makes ToString throw, which the catch below
                    // reports as a failed query.
                    if (!string.IsNullOrEmpty(this.Data["ACCOUNT"].ToString()))
                    {
                        whereSql1 += string.Format(@"AND T .ACCOUNT='{0}'", this.Data["ACCOUNT"].ToString());
                    }
                    if (!string.IsNullOrEmpty(this.Data["TELEPHONE"].ToString()))
                    {
                        whereSql1 += string.Format(@"AND T .TELEPHONE='{0}'", this.Data["TELEPHONE"].ToString());
                    }
                    if (!string.IsNullOrEmpty(this.Data["EMAIL"].ToString()))
                    {
                        whereSql1 += string.Format(@"AND T .EMAIL='{0}'", this.Data["EMAIL"].ToString());
                    }
                    if (!string.IsNullOrEmpty(this.Data["MANAGENAME"].ToString()))
                    {
                        whereSql1 += string.Format(@"AND T .MANAGER_NAME='{0}'", this.Data["MANAGENAME"].ToString());
                    }
                    if (!string.IsNullOrEmpty(this.Data["NAME"].ToString()))
                    {
                        whereSql1 += string.Format(@"AND T .NAME='{0}'", this.Data["NAME"].ToString());
                    }
                    if (StartTime != null && StartTime.HasValue)
                    {

                        // Invariant culture keeps the digits and separators fixed so they match
                        // the 'yyyy-MM-dd' mask passed to TO_DATE.
                        string start = StartTime.Value.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                        string starttime = "TO_DATE('" + start + "','yyyy-MM-dd')";
                        // trunc drops the time of CREATE_DATE, so a client created at 23:59 on the
                        // start day still matches; the end bound below is inclusive the same way.
                        whereSql1 += string.Format(@"AND trunc(T.CREATE_DATE)>={0}", starttime);

                    }
                    if (EndTime != null && EndTime.HasValue)
                    {
                        string end = EndTime.Value.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                        string endtime = "TO_DATE('" + end + "','yyyy-MM-dd')";
                        whereSql1 += string.Format(@"AND trunc(T.CREATE_DATE)<={0}", endtime);
                    }
                }
                else
                {
                    whereSql1 += string.Format("AND T .STATUS!=1");
                }

                // The inner join keeps only clients with at least one inbound order, and the rows
                // are sorted by that order count, highest first.
                string sql = string.Format("select t.id,\r\n" +
                                           "       t.telephone,\r\n" +
                                           "       t.email,\r\n" +
                                           "       t.name,\r\n" +
                                           "       t.manager_name,\r\n" +
                                           "       t.create_date,\r\n" +
                                           "       t.status,\r\n" +
                                           "       o.last_date,\r\n" +
                                           "       o.CNT\r\n" +
                                           "  from t_client t,\r\n" +
                                           "       (SELECT /*to_char(create_date, 'YYYY/MM') create_month,*/\r\n" +
                                           "         max(create_date) last_date, count(1) CNT, CLIENT_ID\r\n" +
                                           "          from T_SENDIN_ORDER t\r\n" +
                                           "         where 1 = 1\r\n" +
                                           "         group by /*to_char(create_date, 'YYYY/MM'),*/ CLIENT_ID) o\r\n" +
                                           " where t.id = o.client_id {0} order by cnt desc", whereSql1);

                // Passes the IsSelectedDefaultFalse setting along with the SQL; the resulting
                // table replaces the previous one.
                this.DataTable = DataRequest.Query(sql, DataColumnUtils.IsSelectedDefaultFalse);
            }
            catch (Exception ex)
            {
                // On any failure the message is shown and DataTable keeps its previous contents.
                MessageBox.Show("查询失败\r\n" + ex.Message);
            }
        }

        /// <summary>
        /// Only "SendIn" and "SendOut" do anything; both build the same monthly grouping against
        /// different order tables, and any other value is ignored.
        /// </summary>
        public void Report(string aOper)
        {
            if (aOper.Equals("SendIn"))
            {
                int? tmpId = null;
                string sql = "";
                if (this.Row != null)
                {
                    tmpId = Converter.Convert<int?>(this.Row["ID"]);
                    // Months are formatted as zero-padded YYYY/MM, so ordering by M as text gives
                    // chronological order, and 2024/03 sorts before 2024/11.
                    sql = string.Format("SELECT create_month M,count(1) CNT FROM ( SELECT t.*,to_char(create_date,'YYYY/MM') create_month    from T_SENDIN_ORDER t  where client_id = {0} ) where  1=1    group by  create_month order by M "
                        , tmpId);
                    // The query and chart labels are written into the dialog's view model before
                    // it is opened with ShowDialog.
                    ClientReport clientReport = new ClientReport();
                    (clientReport.DataContext as ClientReportViewModel).Sql = sql;
                    (clientReport.DataContext as ClientReportViewModel).Bbname = "Mouth";
                    (clientReport.DataContext as ClientReportViewModel).Sbname = "入库订单数";
                    (clientReport.DataContext as ClientReportViewModel).Title = "入库订单统计";
                    clientReport.ShowDialog();

                }
                else
                {
                    // Shown when no row is selected, so no report is built.
                    MessageBox.Show(Language.Get("Lang.PleaseCheckTheSata"));
                }
            }

            if (aOper.Equals("SendOut"))
            {
                int? tmpId = null;
                string sql = "";
                if (this.Row != null)
                {
                    tmpId = Converter.Convert<int?>(this.Row["ID"]);
                    // Same monthly count as the inbound report, read from T_SENDOUT_ORDER instead.
                    sql = string.Format("SELECT create_month M,count(1) CNT FROM ( SELECT t.*,to_char(create_date,'YYYY/MM') create_month    from T_SENDOUT_ORDER t  where client_id = {0} ) where  1=1    group by  create_month order by M "
                        , tmpId);

                    ClientReport clientReport = new ClientReport();
                    (clientReport.DataContext as ClientReportViewModel).Sql = sql;
                    (clientReport.DataContext as ClientReportViewModel).Bbname = "Mouth";
                    (clientReport.DataContext as ClientReportViewModel).Sbname = "出库订单数";
                    (clientReport.DataContext as ClientReportViewModel).Title = "出库订单统计";
                    clientReport.ShowDialog();
                }
                else
                {
                    MessageBox.Show(Language.Get("Lang.PleaseCheckTheSata"));
                }
            }
        }
    }
}
