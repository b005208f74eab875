/*
 * Loads the detail lines of one inbound accept record. Query sums the accepted quantities per
 * storage item for the accept ID, pairs each item with its expected quantity from the inbound
 * given by OrderId, and adds item code, name and alias. ID and OrderId must be set before
 * QueryCommand runs; the result replaces DataList, and its first row supplies InnerNumber.
 */
using System.Data;
using System;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using System.Linq;

namespace Primary.ViewModels.OM
{
    public class InboundAcceptDetailViewModel : NotificationObject
    {
        public DelegateCommand QueryCommand { get; private set; }

        private DataTable _dataList;
        /// <summary>
        /// Rebuilt on every Query from the current ID and OrderId.
        /// </summary>
        public string BaseSql { get; set; }

        public DataTable DataList
        {
            get { return _dataList; }
            set { _dataList = value; RaisePropertyChanged("DataList"); }
        }

        /// <summary>
        /// Key of the accept record whose lines are summed.
        /// </summary>
        private int? _id;

        public int? ID
        {
            get { return _id; }
            set { _id = value; RaisePropertyChanged("ID"); }
        }

        /// <summary>
        /// Key of the inbound whose expected quantities are matched to the accepted items.
        /// </summary>
        private int? _orderId;

        public int? OrderId
        {
            get { return _orderId; }
            set { _orderId = value; RaisePropertyChanged("OrderId"); }
        }

        private DataRowView _row;

        public DataRowView Row
        {
            get { return _row; }
            set { _row = value; RaisePropertyChanged("Row"); }
        }
        private string _innerNumber;

        public string InnerNumber
        {
            get { return _innerNumber; }
            set { _innerNumber = value; RaisePropertyChanged("InnerNumber"); }
        }

        public InboundAcceptDetailViewModel()
        {
            this.QueryCommand = new DelegateCommand(this.Query);
        }

        public void Query()
        {
            // Both keys are written into quoted literals by string.Format. Grouping by storage
            // item gives one row per item; for example, two accept lines of 3 and 4 for the same
            // item yield QUANTITY 7. Items with no matching inbound line get PRE_QUANTITY 0
            // through nvl.
            this.BaseSql = string.Format(@"
                                            select t.*, nvl(ti.quantity,0) pre_quantity, sit.code,sit.name,sit.alias
                                              from ( select ite.storage_item_id,
                                                            sum(ite.quantity) quantity,
                                                            a.inner_number
                                                       from t_inbound_accept_item ite
                                                       left join t_inbound_accept a
                                                         on ite.inbound_accept_id = a.id
                                                      where ite.inbound_accept_id = '{0}'
                                                      group by ite.storage_item_id, a.inner_number) t
                                              left join (select t.inbound_id, t.storage_item_id, t.quantity
                                                           from t_inbound_item t
                                                          where t.inbound_id = '{1}') ti
                                                on t.storage_item_id = ti.storage_item_id
                                              left join (select te.code, sk.name, sk.alias, sk.storage_item_id
                                                           from t_storage_item te
                                                           left join t_sku sk
                                                             on te.id = sk.storage_item_id) sit
                                                on t.storage_item_id = sit.storage_item_id", ID,OrderId);

            try
            {
                // The built SQL runs only when ID has a value; otherwise DataList and InnerNumber
                // keep their previous contents.
                if (ID != null)
                {
                    this.DataList = Core.Proxy.DataRequest.Query(BaseSql, Utils.DataColumnUtils.IsSelectedDefaultFalse, true);
                    if (this.DataList.Rows.Count>0)
                    {
                        // Every row comes from the same accept record, so the first row's inner
                        // number applies to all of them; with no rows, InnerNumber keeps its old
                        // value.
                        this.InnerNumber = this.DataList.Rows[0]["INNER_NUMBER"].ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                // Query errors are shown in a text dialog, and the current list is left as it was.
                var window = new Controls.TextWindow
                {
                    Text = ex.Message
                };
                window.ShowDialog();
            }
        }
    }
}
