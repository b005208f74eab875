/*
 * Shows the items of one stock check read-only. Loaded copies the check's header fields from
 * ParaRow, which the opening window supplies, and builds a SQL query. The query joins the check's
 * items to storage block names and item codes and adds a computed DIFF column. Query fills that
 * SQL with an empty filter and the ORDER BY clause, applies the page row range, and loads the
 * result into DataList for the grid. ParaRow must be set before the Loaded command fires, because
 * Loaded reads it without a null check.
 */
using Core.Proxy;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Newtonsoft.Json;
using NLog;
using Primary.Utils;
using System;
using System.Collections.Generic;
using System.Data;
using System.Dynamic;
using System.Linq;
using System.Text;
using System.Windows;
using static NPOI.HSSF.Util.HSSFColor;

namespace Primary.ViewModels.WH
{
    internal class StorageCheckItemDetailWindowViewModel : NotificationObject
    {
        /// <summary>
        /// 基础查询语句
        /// </summary>
        private string BaseSql;
        /// <summary>
        /// Text substituted into BaseSql's second placeholder by Query, so rows come back in item
        /// id order.
        /// </summary>
        private string BaseSqlOrder;

        #region 事件声明

        /// <summary>事件 - 已载入</summary>
        public DelegateCommand LoadedCommand { get; set; }
        /// <summary>事件 - 已释&放</summary>
        public DelegateCommand UnLoadedCommand { get; set; }

        /// <summary>刷新数据</summary>
        public DelegateCommand RefreshCommand { get; set; }

        /// <summary>查询命令</summary>
        public DelegateCommand<string> QueryCommand { get; set; }

        
        /// <summary>行双击命令</summary>
        public DelegateCommand RowDoubleClickCommand { get; set; }

        /// <summary>
        /// 接收视图查询操作
        /// </summary>
        public Action<string> SearchAction { get; set; }

        /// <summary>菜单命令</summary>
        public DelegateCommand<string> MenuCommand { get; set; }


        /// <summary>
        /// 撤销
        /// </summary>
        public DelegateCommand DeleteCommand { get; set; }

        /// <summary>
        /// 明细
        /// </summary>
        public DelegateCommand DetailCommand { get; set; }


        #endregion

        #region 属性声明

        #region 数据


        // 数据集合 
        private DataTable _dataList;
        /// <summary>
        /// 数据集合
        /// </summary>
        public DataTable DataList
        {
            get
            {
                return _dataList;
            }
            set
            {
                _dataList = value;
                RaisePropertyChanged("DataList");
            }
        }

        // 所在行 
        private DataRowView _row;

        /// <summary>
        /// 所在行
        /// </summary>
        public DataRowView Row
        {
            get
            {
                return _row;
            }
            set
            {
                _row = value;
                RaisePropertyChanged("Row");
            }
        }


        /// <summary>
        /// The last fully formatted, paged SQL that was sent, exposed for binding.
        /// </summary>
        private string _querySql;
        /// <summary>
        /// 翻页查询语句
        /// </summary>
        public string QuerySql
        {
            get { return _querySql; }
            set
            {
                _querySql = value;
                RaisePropertyChanged("QuerySql");
            }
        }

        #endregion
        /// <summary>
        /// Must contain SNAPSHOT_TIME, CHECK_DATE, MEMO1, INNER_NUMBER, STATUS and ID, since Loaded
        /// reads each of them by name.
        /// </summary>
        private DataRowView _paraRow;
        /// <summary>
        /// 接受主窗体参数
        /// </summary>
        public DataRowView ParaRow
        {
            get { return _paraRow; }
            set
            {
                _paraRow = value;
                RaisePropertyChanged("ParaRow");
            }
        }

        private DateTime _bookTime;
        public DateTime BookTime
        {
            get { return _bookTime; }
            set
            {
                _bookTime = value;
                RaisePropertyChanged("BookTime");
            }
        }


        private DateTime _theEndTimeOfTheCount;


        public DateTime TheEndTimeOfTheCount
        {
            get { return _theEndTimeOfTheCount; }
            set
            {
                _theEndTimeOfTheCount = value;
                RaisePropertyChanged("TheEndTimeOfTheCount");
            }
        }


        private string _memo;
        public string Memo
        {
            get { return _memo; }
            set
            {
                _memo = value;
                RaisePropertyChanged("Memo");
            }
        }

        private string _state;
        public string State
        {
            get { return _state; }
            set
            {
                _state = value;
                RaisePropertyChanged("State");
            }
        }
        private string _checkResult;
        public string Checkresult
        {
            get { return _checkResult; }
            set
            {
                _checkResult = value;
                RaisePropertyChanged("Checkresult");
            }
        }

        private string _codeNumber;
        public string Codenumber
        {
            get { return _codeNumber; }
            set
            {
                _codeNumber = value;
                RaisePropertyChanged("Codenumber");
            }
        }
        #endregion
        /// <summary>
        /// 参数
        /// </summary>
        private string parameter;
        /// <summary>
        /// Bind values sent with the query; Query resets this list to empty on every run.
        /// </summary>
        private List<object> Parameters;


        public StorageCheckItemDetailWindowViewModel()
        {
            this.LoadedCommand = new DelegateCommand(this.Loaded);
            this.UnLoadedCommand = new DelegateCommand(this.UnLoaded);
            this.QueryCommand = new DelegateCommand<string>(this.Query);
            this.MenuCommand = new DelegateCommand<string>(this.Menu);

        }
     

        /// <summary>
        /// 加载
        /// </summary>
        private void Loaded()
        {
            // DateTime.Parse uses the current culture and throws on empty or DBNull text, and
            // Loaded has no try block around these reads.
            BookTime = DateTime.Parse(ParaRow["SNAPSHOT_TIME"].ToString());
            TheEndTimeOfTheCount = DateTime.Parse(ParaRow["CHECK_DATE"].ToString());
            Memo = ParaRow["MEMO1"].ToString();
            Codenumber = ParaRow["INNER_NUMBER"].ToString();
            State = ParaRow["STATUS"].ToString();

            // The check ID is formatted straight into the WHERE clause. nvl turns a missing
            // quantity into 0 for DIFF, so snapshot 10 with no real count gives DIFF -10, while
            // the raw columns stay null.
            this.BaseSql = string.Format( @"
                        SELECT i.storage_block_id,
                       sb.name             sbname,
                       i.storage_item_id,
                       si.code             sicode,
                       i.snapshot_quantity,
                       i.real_quantity,
                       nvl(i.real_quantity,0)  - nvl(i.snapshot_quantity,0)  DIFF,
                       i.memo
                  FROM t_Storage_Check_Item i

                  left join t_storage_item si
                    on i.storage_item_id = si.id
                  left join t_storage_block sb
                    on i.storage_block_id = sb.id
                    where i.storage_check_id = {0}", ParaRow["ID"].Convert<int?>());

            // The first Format already consumed the {0} for the check id, so these new {0} and {1}
            // placeholders are left for Query to fill with the filter text and the ORDER BY.
            this.BaseSql += " {0} {1} ";
            this.BaseSqlOrder = " ORDER BY i.id";
            // Loads the first page as soon as the header fields are set.
            this.Query("1");
        }

        /// <summary>
        /// 查询
        /// </summary>
        /// <param name="type">查询操作类型 0-条件查询 1-刷新 3-条件方式转换 4-分页操作转换</param>
        private void Query(string type)
        {
            // The type argument is not read. Every call clears the filter and parameters and
            // reloads the current page range.
            try
            {
                this.parameter = "";
                this.Parameters = new List<object>();

                // With an empty filter, the SQL ends as "... where i.storage_check_id = 5   ORDER
                // BY i.id ". It is then passed to SqlUtils.ConvertSql with PageArgument.RowsStart
                // and RowsEnd.
                this.QuerySql = SqlUtils.ConvertSql(string.Format(this.BaseSql, this.parameter, this.BaseSqlOrder), PageArgument.RowsStart, PageArgument.RowsEnd);
                // The result comes back with the IsSelected column added, and assigning DataList
                // raises the change notification that rebinds the grid.
                this.DataList = DataRequest.Query(QuerySql, this.Parameters.ToArray(), DataColumnUtils.IsSelectedDefaultFalse, true);


            }
            catch (Exception ex)
            {
                // Query or paging errors are shown as a message, and DataList keeps its previous
                // contents.
                MessageBox.Show(ex.Message);
            }
        }






        void Menu(string aOperType)
        {
        }

        /// <summary>
        /// 卸载
        /// </summary>
        private void UnLoaded() { }

    }
}
