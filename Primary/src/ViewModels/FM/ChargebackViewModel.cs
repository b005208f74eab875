/*
 * Backs a WPF screen that queries withhold (chargeback) records and lets the user trim the result.
 * Query turns the client name, bill number and date filters into a parameterised WHERE clause. It
 * either loads a fresh first window of rows or appends the next 5000-row window, fetching on a
 * BackgroundWorker and merging into DataList when the worker finishes. RemoveSelectedItem and
 * KeepSelectedItem then filter DataList by its IsSelected column. Every path that changes the
 * table recomputes TotalCount, TotalFee and TotalWeight from the whole table, so the totals always
 * describe what the grid shows.
 */
using Core.Proxy;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Primary.Utils;
using Primary.Views.WIN;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;

namespace Primary.ViewModels.FM
{
    /// <summary>
    /// Every public property setter raises PropertyChanged under the property's own name, so
    /// bindings refresh whenever a value is assigned, including when the same value is assigned
    /// again.
    /// </summary>
    class ChargebackViewModel : NotificationObject
    {

        /// <summary>
        /// 客户编号
        /// </summary>
        private int? _clientId;

        /// <summary>
        /// 客户名称
        /// </summary>
        private string _clientName;

        /// <summary>
        /// 开始日期
        /// </summary>
        private DateTime? _beginDate;

        /// <summary>
        /// 结束日期
        /// </summary>
        private DateTime? _endDate;

        /// <summary>
        /// 数据绑定
        /// </summary>
        private DataTable _dataList;

        /// <summary>
        /// 账单编码
        /// </summary>
        private string _billNumber;

        /// <summary>
        /// 数量统计
        /// </summary>
        private int _pageCount = 5000;

        /// <summary>
        /// 查询
        /// </summary>
        public DelegateCommand<string> QueryCommand { get; private set; }

        /// <summary>
        /// 客户选择
        /// </summary>
        public DelegateCommand ClientCommand { get; private set; }

        /// <summary>
        /// 删除已选中数据
        /// </summary>
        public DelegateCommand RemoveSelectedItemCommand { get; private set; }

        /// <summary>
        /// 保留已选中数据
        /// </summary>
        public DelegateCommand KeepSelectedItemCommand { get; private set; }

        /// <summary>
        /// 总条数
        /// </summary>
        private int _totalCount = 0;
        /// <summary>
        /// Row count of DataList, reassigned after each load, merge or selection change rather than
        /// tracked incrementally.
        /// </summary>
        public int TotalCount
        {
            get { return _totalCount; }
            set
            {
                this._totalCount = value;
                RaisePropertyChanged("TotalCount");
            }
        }

        /// <summary>
        /// 总费用
        /// </summary>
        private string _totalFee = "0";
        /// <summary>
        /// Sum of the amount column, stored as the text produced by DataTable.Compute; on an empty
        /// table the sum is DBNull, so this shows blank rather than "0".
        /// </summary>
        public string TotalFee
        {
            get { return _totalFee; }
            set
            {
                this._totalFee = value;
                RaisePropertyChanged("TotalFee");
            }
        }

        /// <summary>
        /// 总重量
        /// </summary>
        private string _totalWeight = "0";
        /// <summary>
        /// Sum of the bill_weight column, formatted the same way as TotalFee.
        /// </summary>
        public string TotalWeight
        {
            get { return _totalWeight; }
            set
            {
                this._totalWeight = value;
                RaisePropertyChanged("TotalWeight");
            }
        }

        /// <summary>
        /// 是否需要显示加载中...
        /// </summary>
        private bool _isLoading = false;
        /// <summary>
        /// Set true inside the worker before the database call and false in the completion handler,
        /// including after a failed query.
        /// </summary>
        public bool IsLoading
        {
            get { return _isLoading; }
            set
            {
                this._isLoading = value;
                this.RaisePropertyChanged("IsLoading");
            }
        }

        /// <summary>
        /// 数据绑定
        /// </summary>
        public DataTable DataList
        {
            // Replacing the table raises DataList; adding or removing rows in place relies on the
            // DataTable's own change events for the grid.
            get { return _dataList; }
            set
            {
                _dataList = value;
                this.RaisePropertyChanged("DataList");
            }
        }

        /// <summary>
        /// 客户编号
        /// </summary>
        public int? ClientId
        {
            get { return _clientId; }
            set
            {
                _clientId = value;
                this.RaisePropertyChanged("ClientId");
            }
        }

        /// <summary>
        /// 账单编号
        /// </summary>
        public string BillNumber
        {
            get { return _billNumber; }
            set
            {
                _billNumber = value;
                this.RaisePropertyChanged("BillNumber");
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
                this.RaisePropertyChanged("ClientName");
            }
        }

        /// <summary>
        /// 开始日期
        /// </summary>
        public DateTime? BeginDate
        {
            get { return _beginDate; }
            set
            {
                _beginDate = value;
                this.RaisePropertyChanged("BeginDate");
            }
        }

        /// <summary>
        /// 结束日期
        /// </summary>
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
        /// 数量统计
        /// </summary>
        public int PageCount
        {
            // Size of the first window for a fresh query (type "1"), defaulting to 5000; later
            // scroll windows always grow by a fixed 5000 regardless of this value.
            get { return _pageCount; }
            set
            {
                _pageCount = value;
                RaisePropertyChanged("PageCount");
            }
        }

        /// <summary>
        /// 构造
        /// </summary>
        public ChargebackViewModel()
        {
            // QueryCommand takes the query mode as a string parameter from the view: "1" for a
            // fresh query, "2" to append the next window.
            this.QueryCommand = new DelegateCommand<string>(this.Query);
            this.ClientCommand = new DelegateCommand(this.Client);
            this.RemoveSelectedItemCommand = new DelegateCommand(this.RemoveSelectedItem);
            this.KeepSelectedItemCommand = new DelegateCommand(this.KeepSelectedItem);
        }


        #region ... Methods    ...

        /// <summary>
        /// 查询
        /// </summary>
        /// <param name="type"></param>
        public void Query(string type)
        {
            try
            {
                //入参
                var sqlParameters = new List<object>();

                //条件
                var sqlWhere = "";

                //客户名称
                if (!String.IsNullOrWhiteSpace(ClientName))
                {
                    // Each filter appends its value and its "?" placeholder together, so the
                    // parameter list stays in the same order as the placeholders in sqlWhere.
                    sqlParameters.Add(ClientName);
                    sqlWhere += " and c.name = ?";
                }

                //账单编号
                if (!String.IsNullOrWhiteSpace(BillNumber))
                {
                    sqlParameters.Add(BillNumber);
                    sqlWhere += " and t.bill_num = ?";
                }

                //查询开始日期
                if (BeginDate.HasValue)
                {
                    // Formats the date with the invariant culture as yyyy-MM-dd for to_date's
                    // 'yyyy-MM-dd' mask.
                    var beginDate = BeginDate.Value.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                    sqlParameters.Add(beginDate);
                    // trunc drops the time of day, so a record created at any time on the begin
                    // date is included.
                    sqlWhere += " and trunc(t.create_date)>=to_date(?,'yyyy-MM-dd')";
                }

                //查询截止日期
                if (EndDate.HasValue)
                {
                    var endDate = EndDate.Value.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                    sqlParameters.Add(endDate);
                    sqlWhere += " and trunc(t.create_date)<=to_date(?,'yyyy-MM-dd')";
                }

                //个人设置查询条数
                if (type == "1")
                {
                    // A fresh query resets the window to the first PageCount rows; with the
                    // default, RowsStart 5000 and RowsEnd 0 are passed to SqlUtils.ConvertSql.
                    PageArgument.RowsStart = PageCount;
                    PageArgument.RowsEnd = 0;
                }

                //滚动查询
                if (type == "2")
                {
                    // The next window starts where the previous one ended: after the fresh query
                    // above, a scroll gives RowsEnd 5000 and RowsStart 10000, then 10000 and
                    // 15000. Other mode strings leave both bounds unchanged.
                    PageArgument.RowsEnd = PageArgument.RowsStart;
                    PageArgument.RowsStart += 5000;
                }

                //查询SQL
                var sql = SqlUtils.ConvertSql($@"
                                         select c.name,
                                                   t.bill_num,
                                                   t.amount,
                                                   t.create_user,
                                                   t.create_date,
                                                   t.modify_user,
                                                   t.modify_date,
                                                   t.memo,
                                                   (select nvl(sum(te.weight), 0)
                                                      from t_client_bill_item te, t_client_bill cb
                                                     where te.bill_id = cb.id
                                                       and cb.bill_num = t.bill_num) as bill_weight
                                              from t_withhold t
                                              left join (select * from t_client c where upper( c.feature)!=upper( 'test') or c.feature is null) c
                                                on t.client_id = c.id
                                              where 1=1 {sqlWhere} order by t.create_date desc", PageArgument.RowsStart, PageArgument.RowsEnd);

                // The subquery sums item weights of the client bill sharing this bill number,
                // giving 0 when none match; the left join keeps withhold rows whose client is
                // excluded as 'test', with a null name.
                if (!string.IsNullOrEmpty(sql))
                {
                    //后台异步加载数据
                    var worker = new System.ComponentModel.BackgroundWorker();

                    //业务逻辑
                    worker.DoWork += (sender, e) =>
                    {
                        try
                        {
                            // A fresh query empties the current rows before fetching, so stale
                            // rows disappear while the new window loads.
                            if (type == "1")
                            {
                                // The table may still be bound to the grid, so it is cleared on
                                // the UI thread.
                                Application.Current.Dispatcher.Invoke(new Action(() => DataList?.Clear()));
                            }

                            //显示加载中..
                            IsLoading = true;

                            // On failure the message is shown and e.Result stays null, so the
                            // completion handler skips the merge and only clears IsLoading.
                            var result = DataRequest.Query(sql, sqlParameters.ToArray(), DataColumnUtils.IsSelectedDefaultFalse, true);
                            e.Result = result;
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(ex.Message);
                        }
                    };

                    //业务逻辑执行完毕
                    worker.RunWorkerCompleted += (sender, e) =>
                    {
                        // RunWorkerCompleted runs where the worker was started, so assigning
                        // DataList and the totals here updates bound properties from the UI side.
                        var dt = (DataTable)e.Result;

                        if (dt != null)
                        {
                            // Mode "1" replaces the table outright with the fetched window.
                            if (type == "1")
                            {
                                DataList = dt;
                            }

                            // Mode "2" appends the window's rows to the existing table, cloning
                            // the fetched schema first if nothing has been loaded yet.
                            if (type == "2")
                            {
                                if (dt != null)
                                {
                                    if (DataList == null)
                                    {
                                        DataList = dt.Clone();
                                    }
                                    // Rows are copied by value through ItemArray because a DataRow
                                    // cannot be added to a second table while it belongs to the
                                    // fetched one.
                                    foreach (DataRow item in dt.Rows)
                                    {
                                        DataList.Rows.Add(item.ItemArray);
                                    }
                                }
                            }
                            //总条数
                            TotalCount = DataList.Rows.Count;

                            //总费用
                            TotalFee = DataList.Compute("sum(amount)", "true").ToString();

                            //总重量
                            TotalWeight = DataList.Compute("sum(bill_weight)", "true").ToString();
                        }
                        //隐藏加载中..
                        IsLoading = false;
                    };

                    //异步
                    worker.RunWorkerAsync();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// 客户选择
        /// </summary>
        public void Client()
        {
            var clientSelectWindow = new ClientSelectWindow();
            // Only a dialog result of true copies the chosen client; a cancel or close keeps the
            // previous ClientId and ClientName. Query filters by ClientName, not by ClientId.
            if (clientSelectWindow.ShowDialog() == true)
            {
                ClientId = clientSelectWindow.ClientId;
                ClientName = clientSelectWindow.ClientName;
            }
        }

        /// <summary>
        /// 删除已选数据
        /// </summary>
        public void RemoveSelectedItem()
        {
            try
            {
                // Without a loaded table there is nothing to select, so the user gets a localized
                // prompt instead of an exception.
                if (this.DataList == null)
                {
                    MessageBox.Show(Core.Proxy.Language.Get("Lang.PleaseCheckTheData"));
                    return;
                }

                // The selected rows are collected into a list first, because removing rows while
                // enumerating the table's own rows would change the collection being iterated.
                // bool.Parse accepts only "True" or "False" text, and any other value lands in the
                // catch below.
                var dt = this.DataList.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString()))
                    .ToList();

                foreach (DataRow item in dt)
                {
                    // Rows are removed in place, so the grid updates through the table's row
                    // events rather than a DataList property change.
                    this.DataList.Rows.Remove(item);
                }

                //总条数
                TotalCount = DataList.Rows.Count;

                //总费用
                TotalFee = DataList.Compute("sum(amount)", "true").ToString();

                //总重量
                TotalWeight = DataList.Compute("sum(bill_weight)", "true").ToString();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// 保留已选数据
        /// </summary>
        public void KeepSelectedItem()
        {
            try
            {
                // Same guard as RemoveSelectedItem: with no table loaded, nothing is changed.
                if (this.DataList == null)
                {
                    MessageBox.Show(Core.Proxy.Language.Get("Lang.PleaseCheckTheData"));
                    return;
                }

                var dt = this.DataList.AsEnumerable().Where(i => bool.Parse(i["IsSelected"].ToString()))
                    .ToList();

                var newDt = new DataTable();

                // Clone copies the columns, including IsSelected, but not the rows, so the new
                // table keeps the grid's schema.
                newDt = this.DataList.Clone();

                foreach (DataRow item in dt)
                {
                    // Only selected rows are copied; for example, keeping 3 of 10 rows leaves a
                    // 3-row table and the totals below cover those 3.
                    newDt.Rows.Add(item.ItemArray);
                }

                // Assigning a new table raises DataList so the grid rebinds; the previous table
                // and its unselected rows are dropped.
                this.DataList = newDt;

                //总条数
                TotalCount = DataList.Rows.Count;

                //总费用
                TotalFee = DataList.Compute("sum(amount)", "true").ToString();

                //总重量
                TotalWeight = DataList.Compute("sum(bill_weight)", "true").ToString();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        #endregion
    }
}
