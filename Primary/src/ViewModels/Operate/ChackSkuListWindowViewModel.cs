/*
 * Loads a per-SKU comparison of planned and scanned cargo for one order into a DataTable that the
 * window binds to. QueryCommand builds an Oracle query from OrderId and replaces DataTable with
 * the result, while CloseCommand closes the window passed as its parameter. OrderId has to be set
 * before querying, because a null id makes Query return without touching the current table.
 */
using Core.Proxy;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using System;
using System.Data;
using System.Windows;
using static Primary.Utils.DataColumnUtils;

namespace Primary.ViewModels.Operate
{
    public class ChackSkuListWindowViewModel :NotificationObject
    {
        /// <summary>
        /// 查询
        /// </summary>
        public DelegateCommand QueryCommand { get; private set; }
        /// <summary>
        /// 取消
        /// </summary>
        public DelegateCommand<Window> CloseCommand { get; private set; }
        private long? _orderId;
        private DataTable _dataTable;
        private DataRowView _row;
        public long? OrderId
        {
            get { return _orderId; }
            set { _orderId = value; RaisePropertyChanged("OrderId"); }
        }

        public DataTable DataTable
        {
            get { return _dataTable; }
            set { _dataTable = value; RaisePropertyChanged("DataTable"); }
        }
        public DataRowView Row
        {
            get { return _row; }
            set { _row = value; RaisePropertyChanged("Row"); }
        }
        public ChackSkuListWindowViewModel()
        {
            QueryCommand = new DelegateCommand(Query);
            CloseCommand = new DelegateCommand<Window>(CloseWindown);
        }

        public void Query()
        {
            if (OrderId == null)
                return;
            try
            {
                // Subquery a sums quantity and actual quantity per SKU over the order's packing
                // lists and joins their packing numbers, sorted and comma-separated. Subquery b
                // does the same for quantity over the pre packing lists. The filter on o.id drops
                // cargo without a matching packing list and order, and the outer left join keeps
                // only SKUs found in a. NVL takes b's planned total when it exists, else a's.
                var sql = string.Format(@"select a.sku,
                                       NVL(b.PRE_NUM,a.PRE_NUM) AS  PRE_NUM,
                                       a.SCAN_NUM,
                                       b.Pre_PACKING_NO_LIST,
                                       a.Scan_PACKING_NO_LIST
                                  from (SELECT cc.sku,
                                                sum(cc.quantity) as PRE_NUM,
                                               sum(cc.actual_quantity) as SCAN_NUM,
                                               LISTAGG(PACKING_NO, ',') WITHIN GROUP(ORDER BY PACKING_NO) Scan_PACKING_NO_LIST
                                          FROM (select c.SKU,
                                                       c.actual_quantity as actual_quantity,
                                                       c.QUANTITY        as quantity,
                                                       pl.PACKING_NO
                                                  from T_CARGO c
                                                  left join T_PACKING_LIST pl
                                                    on pl.ID = c.PACKING_LIST_ID
                                                  left join T_ORDER o
                                                    on o.ID = pl.ORDER_ID
                                                 where 1 = 1
                                                   and o.id = {0}) cc
                                         group by cc.SKU) a left join
                                       (SELECT cc.sku,
                                               sum(cc.quantity) as PRE_NUM,
                                               LISTAGG(PACKING_NO, ',') WITHIN GROUP(ORDER BY PACKING_NO) Pre_PACKING_NO_LIST
                                          FROM (select c.SKU, c.QUANTITY as quantity, pl.PACKING_NO
                                                  from T_CARGO c
                                                  left join T_PACKING_LIST_PRE pl
                                                    on pl.ID = c.PACKING_LIST_ID
                                                  left join T_ORDER o
                                                    on o.ID = pl.ORDER_ID
                                                 where 1 = 1
                                                   and o.id = {0}) cc
                                         group by cc.SKU) b on a.sku=b.sku

                                ", OrderId);
                // For example, SKU X in lists P2 (qty 3, scanned 3) and P1 (qty 2, scanned 1) with
                // no pre rows gives PRE_NUM 5, SCAN_NUM 4 and "P1,P2". The result replaces
                // DataTable and notifies bindings, and IsSelectedDefaultFalse is passed through to
                // DataRequest.Query.
                DataTable = DataRequest.Query(sql, IsSelectedDefaultFalse);

            }
            catch (Exception e)
            {
                // Any query failure only shows the exception text, and DataTable keeps its
                // previous rows.
                MessageBox.Show(e.Message);
            }
        }
        public void CloseWindown(Window win)
        {
            win.Close();
        }
    }
}
