/*
 * Backs DataGridExt with a paged view of an SQL query: the constructor counts the rows, works out
 * the page count and loads page 1. The paging commands move CurrentPage and call Query. Query sets
 * Visible, runs QueryData on a pool thread through the delegate's BeginInvoke, and sets Visible to
 * Hidden again in the callback. QueryData wraps the current sql in a rownum window of PAGE_NUM
 * rows and stores the result in DataTable. ConditionQuery rebuilds sql from the saved original as
 * a LIKE filter and recounts, so every filter starts from the same base query.
 */
using Core.Proxy;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using Primary.Utils;

using Microsoft.Practices.Prism;
using Microsoft.Practices.Prism.ViewModel;
using Microsoft.Practices.Prism.Commands;
using System.Windows;


namespace  Primary.Base 
{
    public class DataGridExtViewModel : NotificationObject
    {
        /// <summary>
        /// Rows per page for both the page window and the page count. The PageNum property is set
        /// to this value, but the SQL reads the constant.
        /// </summary>
        public const int PAGE_NUM = 100;

        /// <summary>
        /// Rows of the page last loaded. QueryData assigns it from the worker thread, and the
        /// setter raises the change notification.
        /// </summary>
        private DataTable _dataTable;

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

        // 当前SQL
        private String sql;
        // 原始SQL
        private String sql_orinal;
        // 当前页数
        private int curPage;
        // 总页数
        private int totalPage;
        // 总行数
        private int totalCount;
        // 每页数据数
        private int pageNum;
        // 页面输入值
        private String _input;
        // 输入发生变更时设置
        private String _condition;

        // 当前页
        public int CurrentPage
        {
            get { return curPage; }
            // Setting CurrentPage loads nothing by itself; the commands call Query after changing
            // it, and JumpTo checks whatever value was stored here before it runs.
            set
            {
                curPage = value;
                RaisePropertyChanged("CurrentPage");
            }
        }
        // 总共页数
        public int TotalPage
        {
            get { return totalPage; }
            set
            {
                totalPage = value;
                RaisePropertyChanged("TotalPage");
            }
        }
        // 总行数
        public int TotalCount
        {
            get
            {
                return totalCount;
            }
            set
            {
                totalCount = value;
                RaisePropertyChanged("TotalCount");
            }
        }

        // 每页行数
        public int PageNum
        {
            get { return pageNum; }
            // Changing PageNum after construction does not change the page size used in the SQL.
            set
            {
                pageNum = value;
                RaisePropertyChanged("PageNum");
            }
        }
        // 输入值
        public String Input
        {
            get { return _input; }
            set
            {
                // Input is the search text, and Condition is the column expression ConditionQuery
                // matches it against.
                _input = value;
                RaisePropertyChanged("Input");
            }
        }
        // 查询条件
        public String Condition
        {
            get { return _condition; }
            set
            {
                _condition = value;
                RaisePropertyChanged("Condition");
            }
        }
        // 上一页
        public DelegateCommand PagePreCommand { get; private set; }
        // 下一页
        public DelegateCommand PageNextCommand { get; private set; }
        // 首页
        public DelegateCommand FirstPageCommand { get; private set; }
        // 末页
        public DelegateCommand LastPageCommand { get; private set; }
        // 跳转到指定页
        public DelegateCommand JumpToCommand { get; private set; }
        // 添加条件限制查询
        public DelegateCommand ConditionCommand { get; private set; }
        // 复制到剪贴板
        public DelegateCommand OnCopyCommand { get; private set; }

        /// <summary>
        /// Leaves every command null and runs no query.
        /// </summary>
        public DataGridExtViewModel()
        { }
        public DataGridExtViewModel(String sql)
        {
            // No command has a CanExecute check, so the boundary cases are handled inside each
            // method with message boxes.
            PagePreCommand = new DelegateCommand(PagePre);
            PageNextCommand = new DelegateCommand(PageNext);
            FirstPageCommand = new DelegateCommand(FirstPage);
            LastPageCommand = new DelegateCommand(LastPage);
            JumpToCommand = new DelegateCommand(JumpTo);
            ConditionCommand = new DelegateCommand(ConditionQuery);


            OnCopyCommand = new DelegateCommand(OnCopy);


            // sql is the query currently paged; sql_orinal is the unfiltered base that
            // ConditionQuery rebuilds from.
            this.sql = sql;
            this.sql_orinal = sql;

            // A new instance always has PageNum 0 at this point, so this sets it to PAGE_NUM.
            if (PageNum == 0)
            {
                PageNum = PAGE_NUM;
            }
            CurrentPage = 1;

            // Each index comes from its own GetTotalPage call, so the count query runs once for
            // each of these two lines; if a count fails, that value becomes 0.
            TotalPage = GetTotalPage()[0];
            this.TotalCount = GetTotalPage()[1];


            // Starts page 1 loading in the background, so the constructor returns before DataTable
            // is set.
            Query();

        }

        // 获取带限制行的SQL
        private String GetPageSql()
        {
            // A rownum window: the inner query numbers rows up to the end of the page and the
            // outer query keeps those past the end of the previous page. curPage 3 keeps rn 201 to
            // 300, and curPage 1 keeps rn 1 to 100.
            return "SELECT * FROM ( select rownum rn, mt.* from (" +
              sql + ") mt where rownum <= " +
                PAGE_NUM * curPage + " ) where rn > "
                + PAGE_NUM * (curPage - 1);
        }

        // 获取总页数
        private List<int> GetTotalPage()
        {
            // Counts the rows of the current sql, with any filter applied, aliased CNT so the row
            // can be read by name.
            string ls_sql = "select count(1) CNT from (" + sql + ")";
            DataTable table = null;
            try
            {
                table = DataRequest.Query(ls_sql, DataColumnUtils.IsSelectedDefaultFalse);
                List<int> list = new List<int>();

                // Pages round up: 250 rows gives 2.5 and so 3 pages, 200 rows gives 2, and 0 rows
                // gives 0.
                Double pageCount = Convert.ToDouble(table.Rows[0]["CNT"]) / Convert.ToDouble(PAGE_NUM);


                // The result is [pages, rows] in that order, and callers read index 0 and index 1.
                list.Add(Convert.ToInt32(Math.Ceiling(pageCount)));
                list.Add(Convert.ToInt32(table.Rows[0]["CNT"]));
                return list;

            }
            catch (Exception)
            {
                // Any failure, including an empty result table, gives 0 pages and 0 rows without
                // telling the user.
                return new List<int>() { 0, 0 };
            }


        }
        // 下一页
        private void PageNext()
        {
            // When the count gave 0 pages, page 1 is not below 0, so this reports the last page.
            if (curPage < totalPage)
            {
                CurrentPage = CurrentPage + 1;
                Query();
            }
            else
            {
                MessageBox.Show("已是最后一页！");
            }

        }

        // 上一页
        private void PagePre()
        {
            if (CurrentPage > 1)
            {
                CurrentPage = CurrentPage - 1;
                Query();
            }
            else
            {
                MessageBox.Show("已是第一页！");
            }
        }

        // 末页
        private void LastPage()
        {
            // When the count gave 0 pages, page 1 differs from 0, so CurrentPage becomes 0 and the
            // window rownum <= 0 loads no rows.
            if (this.CurrentPage == totalPage)
            {
                MessageBox.Show("已是最后一页！");
            }
            else
            {
                this.CurrentPage = totalPage;
                Query();
            }

        }
        // 跳转
        private void JumpTo()
        {
            // Checks the page already stored in CurrentPage. A value out of range is reset to 1
            // without reloading, so the grid keeps the rows it showed before.
            if (this.CurrentPage <= 0 || this.CurrentPage > this.TotalPage)
            {
                MessageBox.Show("输入页数应该在（1-" + this.TotalPage + ")之间！");
                this.CurrentPage = 1;
            }
            else
            {
                Query();
            }

        }
        // 首页
        private void FirstPage()
        {
            if (CurrentPage == 1)
            {
                MessageBox.Show("已是第一页！");
            }
            else
            {
                CurrentPage = 1;
                Query();
            }

        }

        // 添加查询条件查询
        private void ConditionQuery()
        {
            // With no column chosen, the current sql and page stay as they were.
            if (String.IsNullOrEmpty(this.Condition))
            {
                return;
            }
            // Doubling single quotes keeps the typed text inside the string literal, so ab'c
            // becomes '%ab''c%'. A null Input counts as empty, which gives '%%'.
            string input = (this.Input ?? "").Replace("'", "''");
            // Always built from sql_orinal, so a new search replaces the previous filter rather
            // than adding to it; Condition is inserted as written.
            this.sql = "select * from ( " + this.sql_orinal + " ) where " + this.Condition + " like '%" + input + "%'";
            // Recounts before going back to page 1 so the pager shows the filtered row count.
            this.TotalPage = GetTotalPage()[0];
            this.TotalCount = GetTotalPage()[1];
            this.CurrentPage = 1;
            Query();
        }

        // Copy操作
        private void OnCopy()
        {
        }


        private Visibility  visible;

        public Visibility Visible
        {
            get
            {
                return visible;
            }
            set
            {
                visible = value;
                this.RaisePropertyChanged("Visible");
            }
        }

        private void Query()
        {

            // Visible marks a query in progress, and CallBackMethod sets it back to Hidden.
            this.Visible = Visibility.Visible;
           
                delegateQuery dq = new delegateQuery(QueryData);
                AsyncCallback callback = new AsyncCallback(CallBackMethod);
                // BeginInvoke runs QueryData on a thread-pool thread and returns at once, so the
                // paging commands do not wait for the data.
                IAsyncResult result = dq.BeginInvoke(callback,dq);
           
        }


        private delegate void delegateQuery();

        private void CallBackMethod(IAsyncResult ar)
        {

            // Runs on the worker thread after QueryData returns, whether or not the query
            // succeeded, because QueryData catches its own exceptions.
            this.Visible = Visibility.Hidden;

        }


        private void QueryData()
        {
            // The page window uses curPage and sql as they are when the worker runs.
            String ls_sql = this.GetPageSql();
            try
            {
                SetDataTable(ls_sql);
            }
            catch (Exception ex)
            {
                // On an error the message is shown and DataTable keeps its previous rows.
                MessageBox.Show(ex.Message);
            }
        }



        // 查詢业务方法
        private void SetDataTable(String ls_sql)
        {
            // Each load replaces the whole table, and the property setter raises the change
            // notification.
            this.DataTable = DataRequest.Query( ls_sql, DataColumnUtils.IsSelectedDefaultFalse);
        }

    }
}
