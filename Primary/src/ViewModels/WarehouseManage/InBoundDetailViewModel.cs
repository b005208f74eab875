/*
 * Backs a detail window for one inbound order and lets the user edit its memos and two flags. The
 * order is identified by the ID column of Row, which is set from outside. Loaded reads the order
 * and its client name into Data, unpacks the TRANSPORT_PARAM JSON into Insuraned and RefundTax,
 * and loads the first tab. Choosing a tab calls LoadData with the tab index, and LoadData queries
 * each tab's tables only while they are still null. SelectionChanged fills PreInfoData with the
 * goods of the box in SelectRow, and save posts the edited values and closes the dialog if the
 * server reports success.
 */
using Core.Proxy;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Newtonsoft.Json;
using Primary.Models;
using Primary.Utils;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Primary.ViewModels.WarehouseManage
{
    /// <summary>
    /// Every property setter raises a change notification through NotificationObject, so a replaced
    /// table or dictionary is pushed to anything bound to it.
    /// </summary>
    public class InBoundDetailViewModel : NotificationObject
    {
        /// <summary>
        /// Bound to Loaded, which does nothing until Row has been set.
        /// </summary>
        public DelegateCommand LoadedCommand { get; private set; }
        /// <summary>
        /// Runs SelectionChanged, which reads the ID of SelectRow.
        /// </summary>
        public DelegateCommand SelectionChangedCommand { get; private set; }
        /// <summary>
        /// Receives the window so save can set its DialogResult on success.
        /// </summary>
        public DelegateCommand<Window> SaveCommand { get; private set; }
        public DelegateCommand<Window> CloseCommand { get; private set; }
        /// <summary>
        /// Receives the TabControl so its SelectedIndex can be passed to LoadData.
        /// </summary>
        public DelegateCommand<TabControl> SelectedCommand { get; private set; }

        private List<StringEntry> _skuList = new List<StringEntry>();
        public List<StringEntry> SKUList
        {
            get
            {
                return _skuList;
            }
            set
            {
                _skuList = value;
                RaisePropertyChanged("SKUList");
            }
        }
        #region 页面上的数据模型
        //外部的数据
        private DataRowView _row;
        /// <summary>
        /// Its ID column is converted to an int and built into every order query in Loaded and
        /// LoadData.
        /// </summary>
        public DataRowView Row
        {
            get { return _row; }
            set
            {
                _row = value;
                this.RaisePropertyChanged("Row");
            }
        }
        /// <summary>
        /// Its ID is matched against sendin_packing_id, which is the box id that the PreData query
        /// returns as p.id.
        /// </summary>
        private DataRowView _selectRow;
        public DataRowView SelectRow
        {
            get { return _selectRow; }
            set
            {
                _selectRow = value;
                this.RaisePropertyChanged("SelectRow");
            }
        }
        /// <summary>
        /// Holds the order's columns under their database column names plus the client name; save
        /// reads ID and MEMO1 to MEMO5, and Loaded reads TRANSPORT_PARAM.
        /// </summary>
        private Dictionary<string, object> _data;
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

        private DataTable _operLogData;
        public DataTable OperLogData
        {
            get
            {
                return _operLogData;
            }
            set
            {
                _operLogData = value;
                this.RaisePropertyChanged("OperLogData");
            }
        }
        private DataTable _trackData;
        public DataTable TrackData
        {
            get
            {
                return _trackData;
            }
            set
            {
                _trackData = value;
                this.RaisePropertyChanged("TrackData");
            }
        }
        /// <summary>
        /// Each tab has a goods-level table and a box-level table, and a null field means that
        /// tab's table has not been queried yet.
        /// </summary>
        private DataTable _SummaryData;//货
        private DataTable _SummaryInfoData;

        private DataTable _PreData;//货
        private DataTable _PreInfoData;//箱
        //复核
        private DataTable _ReceiveData;//货
        private DataTable _ReceiveInfoData;//箱

        private DataTable _DiffData;//货
        private DataTable _DiffInfoData;//箱
        //交接
        private DataTable _TransferData;//货
        private DataTable _TransferInfoData;//箱
        private DataTable _ShiftData;//货
        private DataTable _ShiftInfoData;//箱


        /// <summary>
        /// Setting one of these tables back to null makes LoadData query it again the next time its
        /// tab is selected.
        /// </summary>
        public DataTable SummaryData { get { return _SummaryData; } set { _SummaryData = value; RaisePropertyChanged("SummaryData"); } }
        public DataTable SummaryInfoData { get { return _SummaryInfoData; } set { _SummaryInfoData = value; RaisePropertyChanged("SummaryInfoData"); } }
        public DataTable PreData { get { return _PreData; } set { _PreData = value; RaisePropertyChanged("PreData"); } }
        public DataTable PreInfoData { get { return _PreInfoData; } set { _PreInfoData = value; RaisePropertyChanged("PreInfoData"); } }
        public DataTable ReceiveData { get { return _ReceiveData; } set { _ReceiveData = value; RaisePropertyChanged("ReceiveData"); } }
        public DataTable ReceiveInfoData { get { return _ReceiveInfoData; } set { _ReceiveInfoData = value; RaisePropertyChanged("ReceiveInfoData"); } }
        public DataTable DiffData { get { return _DiffData; } set { _DiffData = value; RaisePropertyChanged("DiffData"); } }
        public DataTable DiffInfoData { get { return _DiffInfoData; } set { _DiffInfoData = value; RaisePropertyChanged("DiffInfoData"); } }
        public DataTable TransferData { get { return _TransferData; } set { _TransferData = value; RaisePropertyChanged("TransferData"); } }
        public DataTable TransferInfoData { get { return _TransferInfoData; } set { _TransferInfoData = value; RaisePropertyChanged("TransferInfoData"); } }
        public DataTable ShiftData { get { return _ShiftData; } set { _ShiftData = value; RaisePropertyChanged("ShiftData"); } }
        public DataTable ShiftInfoData { get { return _ShiftInfoData; } set { _ShiftInfoData = value; RaisePropertyChanged("ShiftInfoData"); } }


        /// <summary>
        /// Nullable flag; save sends 1 only when it is exactly true, so both false and null are
        /// sent as 0.
        /// </summary>
        public bool? Insuraned
        {
            get
            {
                return _insuraned;
            }
            set
            {
                _insuraned = value;
                RaisePropertyChanged("Insuraned");
            }
        }
        /// <summary>
        /// Starts false and keeps that value unless Loaded finds transport parameters for the
        /// order.
        /// </summary>
        private bool? _insuraned = false;
        public bool? RefundTax
        {
            get
            {
                return _refundTax;
            }
            set
            {
                _refundTax = value;
                RaisePropertyChanged("RefundTax");
            }
        }
        private bool? _refundTax = false;

        #endregion
        /// <summary>
        /// Data is first an empty dictionary and then the result of a query whose 1=2 condition
        /// matches no row, so no order is read before Loaded runs. Any query exception is logged
        /// and rethrown, so a failing query stops construction.
        /// </summary>
        public InBoundDetailViewModel()
        {
            this.LoadedCommand = new DelegateCommand(Loaded);
            this.SelectionChangedCommand = new DelegateCommand(SelectionChanged);
            this.SaveCommand = new DelegateCommand<Window>(save);
            this.CloseCommand = new DelegateCommand<Window>(this.CloseWindown);
            this.SelectedCommand = new DelegateCommand<TabControl>(this.Selecte);
            Data = new Dictionary<string, object>();
            try
            {
                Data = DataRequest.QueryDictionary(string.Format(@"select s.*,c.name from T_SENDIN_ORDER s,t_client c where  1=2"));
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                throw;
            }
        }
        /// <summary>
        /// Joins the selected box's packing detail to the goods table to list the SKU, quantity and
        /// Chinese name of each item. A null SelectRow or a failing query is only logged, and
        /// PreInfoData keeps its previous value.
        /// </summary>
        private void SelectionChanged()
        {
            try
            {
                PreInfoData = DataRequest.Query(string.Format(@"select g.sku,d.quantity,g.goods_cn_name from T_SENDIN_PACKING_DETAIL d,t_goods g  where d.goods_id = g.id and  d.sendin_packing_id = {0}",
                   Converter.Convert<int>(SelectRow["ID"])), DataColumnUtils.IsSelectedDefaultFalse, true);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
        }
        private void Selecte(TabControl tc)
        {
            // The tab position is used directly as the LoadData index, so this relies on the tab
            // order matching the indexes 0 to 5.
            LoadData(tc.SelectedIndex);
        }
        /// <summary>
        /// Indexes 0 to 5 each load their own tables, and any other index loads nothing. A table
        /// that is already filled is reused instead of queried again. Errors are logged and then
        /// rethrown to the caller.
        /// </summary>
        public void LoadData(int index)
        {

            // Row may be null here because of the null-conditional access; the result goes through
            // Converter before it is built into the queries below.
            int id = Converter.Convert<int>(Row?["ID"]);

            // Sums the declared quantity per SKU from the packing details and full-joins it with
            // the sent and received quantities from the package details. A SKU found on only one
            // side still appears, and nvl takes its sku from whichever side has it. ZT is '0' only
            // when send_qty equals pre_qty: for example, pre 10 and sent 8 give -2, so ZT is '1'.
            // When one side is missing, the difference is null, and decode also gives '1'.
            // goods_cn_name comes only from the declared side.
            string sqlSummary = $@"
                               SELECT nvl(pre.sku,pack.sku) sku,
                                    pre.pre_qty,
                                    pack.send_qty,
                                    pack.receive_qty,
                                    pre.goods_cn_name,
                                    decode(pack.send_qty - pre.pre_qty,
                                           0,
                                           '0',
                                           '1') ZT
                               FROM (SELECT g.sku,
                                            g.goods_cn_name,nvl(sum(dd.quantity), 0) pre_qty
                                       FROM t_sendin_packing_detail dd,
                                            t_sendin_packing_list   ii,
                                            t_goods                 g
                                      where dd.sendin_packing_id = ii.id(+)
                                        and dd.goods_id = g.id
                                        and ii.sendin_order_id = {id}
                                      group by g.sku,g.goods_cn_name) pre
                               full join (select ii.sku,
                                                 nvl(sum(ii.send_qty), 0) send_qty,
                                                 nvl(sum(ii.receive_qty), 0) receive_qty
                                            from t_package_detail ii,
                                                 t_package        pp
                                           where ii.package_id = pp.id(+)
                                             and pp.sendin_order_id = {id}
                                           group by ii.sku) pack
                                 on pre.sku = pack.sku order by pre.sku
                           ";
            // Processing records of the order, newest first; they fill SummaryInfoData.
            string sqlSummls = $"SELECT * FROM t_sendin_processing t where sendin_order_id = {id} order by create_date desc";

            // One row per declared box, ordered by box number. goodsize joins the dimensions with
            // '*' and uses 0 for a missing one, so length 40, no width and height 20 give 40*0*20.
            // info lists sku=quantity pairs separated by commas, in SKU order.
            string sqlPreInfo = $@" SELECT p.id, p.box_no,
         p.weight,
         nvl(p.length, 0) || '*' || nvl(p.width, 0) || '*' ||
         nvl(p.height, 0) goodsize,
         (SELECT listagg(g.sku||'='||d.quantity, ',')  within group(order by g.sku)
            FROM T_SENDIN_PACKING_DETAIL d
            left join t_goods g
              on d.goods_id = g.id
           where d.sendin_packing_id = p.id) info
    FROM T_SENDIN_PACKING_LIST p   where p.sendin_order_id = {id} order by  p.box_no ";


            // One row per scanned box of the order, with that box's scanned sku=quantity pairs
            // joined by wm_concat and a missing quantity shown as 0.
            string sqlReceive = $@"select t.box_no,
                                                   (select wmsys.wm_concat(g.sku || '=' || nvl(s.quantity, 0))
                                                      from t_sendin_scan_detail s, t_goods g
                                                     where s.sendin_scan_id = t.id
                                                       and g.id = s.goods_id) wp
                                              from t_sendin_scan_list t
                                             where t.sendin_order_id = {id}  order by  box_no ";
            string sql = "select ''sku,0 qty from dual";
            string sqlDiff = "select ''sku,0 qty from dual";
            string sqlDiffInfo = "select ''sku,0 qty from dual";


            string sqlSend = "select ''sku,0 qty from dual";
            string sqlSendInfo = "select ''sku,0 qty from dual";
            string sqlShift = "select ''sku,0 qty from dual";
            string sqlShiftInfo = "select ''sku,0 qty from dual";
            try
            {
                // These are separate ifs rather than else-if, but an index can match only one of
                // them.
                if (index == 0)
                {
                    if (SummaryData == null)
                    {
                        SummaryData = DataRequest.Query(sqlSummary, DataColumnUtils.IsSelectedDefaultFalse, true);
                    }
                    if (SummaryInfoData == null)
                    {
                        SummaryInfoData = DataRequest.Query(sqlSummls, DataColumnUtils.IsSelectedDefaultFalse, true);
                    }
                }
                if (index == 1)
                {
                    if (PreData == null)
                    {
                        PreData = DataRequest.Query(sqlPreInfo, DataColumnUtils.IsSelectedDefaultFalse, true);
                    }
                }


                if (index == 2)
                {
                    if (ReceiveData == null)
                    {
                        ReceiveData = DataRequest.Query(sqlReceive, DataColumnUtils.IsSelectedDefaultFalse, true);
                    }
                }
                if (index == 3)
                {
                    if (DiffData == null)
                    {
                        DiffData = DataRequest.Query(sql, DataColumnUtils.IsSelectedDefaultFalse, true);
                    }
                    if (DiffInfoData == null)
                    {
                        DiffInfoData = DataRequest.Query(sqlDiff, DataColumnUtils.IsSelectedDefaultFalse, true);
                    }
                }
                if (index == 4)
                {
                    if (TransferData == null)
                    {
                        TransferData = DataRequest.Query(sqlSend, DataColumnUtils.IsSelectedDefaultFalse, true);
                    }
                    if (TransferInfoData == null)
                    {
                        TransferInfoData = DataRequest.Query(sqlSendInfo, DataColumnUtils.IsSelectedDefaultFalse, true);
                    }
                }
                if (index == 5)
                {
                    if (ShiftData == null)
                    {
                        ShiftData = DataRequest.Query(sqlShift, DataColumnUtils.IsSelectedDefaultFalse, true);
                    }
                    if (ShiftInfoData == null)
                    {
                        ShiftInfoData = DataRequest.Query(sqlShiftInfo, DataColumnUtils.IsSelectedDefaultFalse, true);
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                throw;
            }




        }
        public void Loaded()
        {
            if (Row != null)
            {
                try
                {
                    // The order is inner-joined to its client, so an order whose client_id matches
                    // no client returns no row.
                    Data = DataRequest.QueryDictionary(string.Format(@"select s.*,c.name from T_SENDIN_ORDER s,t_client c where s.client_id = c.id and  s.id = " + Converter.Convert<int>(Row["ID"])), true);
                    // TRANSPORT_PARAM is JSON text with numeric insuraned and refundTax fields. If
                    // the text deserializes to null, the flags are left unchanged.
                    TransportParam data = JsonConvert.DeserializeObject<TransportParam>(Data["TRANSPORT_PARAM"].ToString());
                    if (data != null)
                    {
                        // The numeric flags go through Converter to become the nullable booleans
                        // bound to the window.
                        Insuraned = Converter.Convert<bool?>(data.insuraned);
                        RefundTax = Converter.Convert<bool?>(data.refundTax);
                    }
                    // Only the first tab is loaded here; the other tabs wait until SelectedCommand
                    // is fired for them.
                    LoadData(0);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                    throw;
                }
            }


        }
        /// <summary>
        /// Returns at once when Data is null. A missing key such as MEMO3 makes the dictionary
        /// indexer throw, and that exception is shown in a message box like any other failure,
        /// leaving the window open.
        /// </summary>
        public void save(Window win)
        {
            if (this.Data == null) { return; }
            try
            {
                var id = Converter.Convert<int?>(Data["ID"]);
                var memo1 = Converter.Convert<string>(Data["MEMO1"]);
                var memo2 = Converter.Convert<string>(Data["MEMO2"]);
                var memo3 = Converter.Convert<string>(Data["MEMO3"]);
                var memo4 = Converter.Convert<string>(Data["MEMO4"]);
                var memo5 = Converter.Convert<string>(Data["MEMO5"]);
                // The flags are serialized separately by ObjectToJson and embedded as a string
                // value, so transportParam is JSON text inside the outer JSON. For example,
                // Insuraned true and RefundTax null become insuraned 1 and refundTax 0 inside that
                // inner text.
                var transportParam = JsonConvert.SerializeObject(new { id, memo1, memo2, memo3, memo4, memo5, transportParam = ObjectToJson.ToJson(new { insuraned = Insuraned == true ? 1 : 0, refundTax = RefundTax == true ? 1 : 0 }).ToString() });

                var result = DataRequest.Post<int?>($"/wlms/sendin/edit", transportParam);

                // Any status other than the exact text "success" counts as failure, and the
                // server's Message is shown next to the localized failure text.
                if (result.Status == "success")
                {
                    Toast.Show(Language.Get("Lang.UpdateSuccess"));
                    // For a window opened with ShowDialog, this closes it and makes ShowDialog
                    // return true to the caller.
                    win.DialogResult = true;
                }
                else
                {
                    MessageBox.Show(Language.Get("Lang.UpdateFailed") + ":" + result.Message);
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }
        /// <summary>
        /// Closes without setting DialogResult, so a caller using ShowDialog gets false and can
        /// tell this apart from a successful save.
        /// </summary>
        public void CloseWindown(Window win)
        {
            win.Close();
        }
    }

    /// <summary>
    /// Target type for the TRANSPORT_PARAM JSON; its property names are the keys that save writes
    /// into the inner transport parameter text.
    /// </summary>
    class TransportParam
    {
        public int? insuraned {get; set;}
        public int? refundTax {get; set;}
    }
}
