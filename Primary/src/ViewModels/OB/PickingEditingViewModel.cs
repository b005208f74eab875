/*
 * Lists picking-list items together with their picking list, outbound order, storage item code and
 * storage block name, and puts the result into Data for the view's grid. Both loading paths append
 * filter text to BaseSql and pass the values for its "?" placeholders as a parameter array in the
 * same order. The load path filters on the picking list Id, while Query filters only on GoodsCode
 * and therefore drops the Id filter. Query errors are shown in a text window instead of being
 * thrown.
 */
using Controls;
using Core.Proxy;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Primary.Utils;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;

namespace Primary.ViewModels.OB
{
    public class PickingEditingViewModel : NotificationObject
    {
        private int? _id;
        public DelegateCommand LoadCommand { get; set; }
        public DelegateCommand QueryCommand { get; set; }
        public DelegateCommand<Window> CloseCommand { get; private set; }
        private string _goodsCode;
        /// <summary>
        /// Ends in "where 1=1" so that each filter can be appended as an "and …" clause without
        /// checking whether it is the first.
        /// </summary>
        public string BaseSql { get; set; }
        public int? Id
        {
            get
            {
                return _id;
            }
            set
            {
                _id = value;
                this.RaisePropertyChanged("Id");
            }
        }
        public string GoodsCode
        {
            get { return _goodsCode; }
            set { _goodsCode = value; this.RaisePropertyChanged(nameof(GoodsCode)); }
        }
        private DataTable _data = null;

        public DataTable Data { get { return _data; } set { _data = value; this.RaisePropertyChanged(nameof(Data)); } }

        private DataRowView _row;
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
                // Also raises a change notification for "Editable" so that bindings depending on
                // the selected row are refreshed when the selection changes.
                this.RaisePropertyChanged("Editable");
            }
        }

        public PickingEditingViewModel()
        {
            LoadCommand = new DelegateCommand(load);
            QueryCommand = new DelegateCommand(Query);
            CloseCommand = new DelegateCommand<Window>(CloseWindown);
            // Left joins keep an item row even when it has no matching list, outbound link,
            // outbound, storage item or block; the missing columns come back empty. An item linked
            // to several outbounds appears once per outbound.
            BaseSql =
                            @"
                            select p.inner_number,
                                   s.code,
                                   t.quantity,
                                   sb.name            storage_Block_Name,
                                   p.status           picking_list_status,
                                   o.status           outbound_status,
                                   o.tracking_number,
                                   t.id,
                                   t.picking_list_id,
                                   i.outbound_id,
                                   t.storage_item_id,
                                   t.storage_block_id,
                                   t.create_user,
                                   t.create_date,
                                   t.memo,
                                   t.pick_quantity
                              from t_picking_list_item t
                              left join t_picking_list p
                                on t.picking_list_id = p.id
                              left join t_picking_list_outbound i
                                on t.picking_list_id = i.picking_list_id
                              left join t_outbound o
                                on i.outbound_id = o.id
                              left join t_storage_item s
                                on t.storage_item_id = s.id
                              left join t_storage_block sb
                                on t.storage_block_id = sb.id where 1=1"; 
        }
        /// <summary>
        /// Shows the items of a single picking list: the one whose id equals Id. Id is expected to
        /// be set before the load command runs.
        /// </summary>
        public void load()
        {
            try
            {
                string where = "";
                var list = new List<object>();
                where += string.Format("and p.id=? ");
                // Bound to the single "?" in "p.id=?"; placeholders and list entries must stay in
                // the same order.
                list.Add(Id);
                this.Data = DataRequest.Query(BaseSql+where, list.ToArray(), DataColumnUtils.IsSelectedDefaultFalse, true);
            }

            catch (Exception ex)
            {
                TextWindow textWindow = new TextWindow() { Text = ex.Message };
                textWindow.ShowDialog();
            }
        }
        /// <summary>
        /// Applies only the goods-code filter; with an empty or null GoodsCode it returns every
        /// item of every picking list.
        /// </summary>
        public void Query()
        {
            try
            {
                string where = "";
                var list = new List<object>();
                // The clause and its parameter are added together, so the count of "?" always
                // matches the count of values.
                if (!string.IsNullOrEmpty(GoodsCode))
                {
                    where += string.Format("and s.code=? ");
                    list.Add(GoodsCode);
                }
                // Replaces Data with a new table rather than changing the old one, so bound views
                // pick up the new table through the Data change notification.
                this.Data = DataRequest.Query(BaseSql + where, list.ToArray(), DataColumnUtils.IsSelectedDefaultFalse, true);
            }

            catch (Exception ex)
            {
                TextWindow textWindow = new TextWindow() { Text = ex.Message };
                textWindow.ShowDialog();
            }
        }
        public void CloseWindown(Window win)
        {
            win.Close();
        }
    }
}
