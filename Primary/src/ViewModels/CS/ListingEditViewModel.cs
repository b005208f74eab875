/*
 * Runs a scanning screen that fills DataList with item codes and quantities and posts them as one
 * inbound list. NOInput handles every scan and branches on the state kept in WayBillNumOrBatch and
 * Type. A number containing "-" opens a batch and loads its picking items into PickingListItem.
 * Any other number opens a return list from that tracking number's out-order items, or adds to the
 * batch when one is open. Loaded refills the header and items of a stored list when ID is set.
 * Save serializes the header with all rows and calls ClearData only on success, which NOInput
 * checks through the row count.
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
using System.Linq;
using System.Windows;

namespace Primary.ViewModels.CS
{
    /// <summary>
    /// Builds an inbound list either from a scanned return tracking number or by scanning items
    /// against picking lists; Types "Details" makes the screen read-only.
    /// </summary>
    public class ListingEditViewModel : NotificationObject
    {
        /// <summary>
        /// The constructor assigns all three commands once; the private setters mean the bound
        /// instances never change afterwards.
        /// </summary>
        public DelegateCommand LoadedCommand { get; private set; }
        public DelegateCommand NOInputCommand { get; private set; }
        public DelegateCommand SaveCommand { get; private set; }
        /// <summary>
        /// Within this class the table is created once and then only cleared, never replaced, so a
        /// binding keeps pointing at the same instance.
        /// </summary>
        private DataTable _dataList;
        public DataTable DataList
        {
            get { return _dataList; }
            set
            {
                _dataList = value;
                RaisePropertyChanged("DataList");
            }
        }
        /// <summary>
        /// Only the batch branch of NOInput assigns this, and ClearData leaves it alone; its single
        /// column is read by the name PACKAGENUMBERORSKU when items are scanned in cancel mode.
        /// </summary>
        private DataTable _pickingListItem;
        public DataTable PickingListItem
        {
            get { return _pickingListItem; }
            set
            {
                _pickingListItem = value;
                RaisePropertyChanged("PickingListItem");
            }
        }
        private DataTable _details;
        public DataTable Details
        {
            get { return _details; }
            set
            {
                _details = value;
                RaisePropertyChanged("Details");
            }
        }

        /// <summary>
        /// When ID has a value as Loaded runs, it selects the stored list whose header and items
        /// are read back.
        /// </summary>
        private int? _id;
        public int? ID
        {
            get { return _id; }
            set
            {
                _id = value;
                RaisePropertyChanged("ID");
            }
        }
        private Dictionary<string, object> _result;
        public Dictionary<string, object> Result
        {
            get { return _result; }
            set
            {
                _result = value;
                RaisePropertyChanged("Result");
            }
        }
        /// <summary>
        /// Compared only with "Details", which makes Save and NOInput return before doing anything.
        /// </summary>
        private string _types;
        public string Types
        {
            get { return _types; }
            set
            {
                _types = value;
                RaisePropertyChanged("Types");
            }
        }
        /// <summary>
        /// ClearData sets this to false; no other code here writes it.
        /// </summary>
        private bool _isEnabled;
        public bool IsEnabled
        {
            get { return _isEnabled; }
            set
            {
                _isEnabled = value;
                RaisePropertyChanged("IsEnabled");
            }
        }

        #region 属性
        private DataTable _data;
        public DataTable Data
        {
            get { return _data; }
            set { _data = value; RaisePropertyChanged("Data"); }
        }
        private DataRowView _row;
        public DataRowView Row
        {
            get { return _row; }
            set { _row = value; RaisePropertyChanged("Row"); }
        }
        /// <summary>
        /// Null means no list is open, and only then does NOInput treat a non-batch scan as a new
        /// return number; Save sends this value as inboundNumber.
        /// </summary>
        private string _wayBillNumOrBatch;
        public string WayBillNumOrBatch
        {
            get { return _wayBillNumOrBatch; }
            set { _wayBillNumOrBatch = value; RaisePropertyChanged("WayBillNumOrBatch"); }
        }
        /// <summary>
        /// Set to "cancel" or "return" when a list is opened, to the stored value by Loaded, and to
        /// null by ClearData; NOInput branches on it and Save sends it as type.
        /// </summary>
        private string _type;
        public string Type
        {
            get { return _type; }
            set { _type = value; RaisePropertyChanged("Type"); }
        }
        private string _des;
        public string Des
        {
            get { return _des; }
            set { _des = value; RaisePropertyChanged("Des"); }
        }

        /// <summary>
        /// The scan input; NOInput reads it and usually resets it to "" after handling, or to null
        /// when the save prompt is declined.
        /// </summary>
        private string _no;
        public string NO
        {
            get { return _no; }
            set { _no = value; RaisePropertyChanged("NO"); }
        }
        private string _waybillNum;
        public string WaybillNum
        {
            get { return _waybillNum; }
            set { _waybillNum = value; RaisePropertyChanged("WaybillNum"); }
        }
        private string _memo;
        public string Memo
        {
            get { return _memo; }
            set { _memo = value; RaisePropertyChanged("Memo"); }
        }

        private string _pictureBase64;
        public string PictureBase64
        {
            get { return _pictureBase64; }
            set { _pictureBase64 = value; RaisePropertyChanged("PictureBase64"); }
        }

        private string _message;
        public string Message
        {
            get { return _message; }
            set { _message = value; RaisePropertyChanged("Message"); }
        }

        /// <summary>
        /// Null until the first outcome; every reported outcome sets IsSuccess and Message together
        /// and speaks the Message.
        /// </summary>
        private bool? _isSuccess;
        public bool? IsSuccess
        {
            get { return _isSuccess; }
            set { _isSuccess = value; RaisePropertyChanged("IsSuccess"); }
        }

        /// <summary>
        /// 体积方式
        /// </summary>
        public int? VolumetricMethod { get; set; }
        /// <summary>
        /// 比例重量
        /// </summary>
        public decimal? VolumetricRate { get; set; }
        /// <summary>
        /// 单位
        /// </summary>
        public int VolumetricType { get; set; }
        #endregion

        private Logger _logger = LogManager.GetCurrentClassLogger();
        #region 构造函数
        public ListingEditViewModel()
        {
            NOInputCommand = new DelegateCommand(NOInput);
            LoadedCommand = new DelegateCommand(Loaded);
            SaveCommand = new DelegateCommand(Save);
            DataList = new DataTable();
            // The columns are created here because Loaded, NOInput and Save all read and write
            // them by name.
            DataList.Columns.Add("PACKAGENUMBERORSKU");
            DataList.Columns.Add("QUANTITY");
            // Only IsSelected is typed; the other two columns are string columns, so an int such
            // as 1 written to QUANTITY is stored as the text "1".
            DataList.Columns.Add("IsSelected", typeof(bool));
        }
        #endregion

        #region 方法

        /// <summary>
        /// 加载数据
        /// </summary>
        public void Loaded()
        {
            // A failure in either query shows the exception text, and any rows already added stay
            // in DataList.
            try
            {
                if (ID.HasValue)
                {
                    // ID is formatted straight into the text; it is an int?, so only digits
                    // appear.
                    DataTable data_ = DataRequest.Query(string.Format(@"SELECT t.id, t.inbound_number, t.type, t.status, t.memo
                          FROM t_inbound_list t where t.id={0}", ID));
                    // When several rows match, the last row's values are the ones kept.
                    foreach (DataRow dr_ in data_.Rows)
                    {
                        WayBillNumOrBatch = dr_["INBOUND_NUMBER"].ToString();
                        Type = dr_["TYPE"].ToString();
                        Memo = dr_["MEMO"].ToString();
                    }
                    DataTable data2_ = DataRequest.Query(string.Format(@"SELECT i.sku, i.quantity
                                                  FROM t_inbound_list_item i
                                                 where i.inbound_list_id = {0}
                                                ", ID), DataColumnUtils.IsSelectedDefaultFalse);
                    // Rows are appended to whatever DataList already holds, because Loaded does
                    // not clear it first.
                    foreach (DataRow dr2_ in data2_.Rows)
                    {
                        DataRow model_ = DataList.NewRow();
                        model_["PACKAGENUMBERORSKU"] = dr2_["SKU"].ToString();
                        // The quantity is stored as text, which is the form the increment in
                        // NOInput parses.
                        model_["QUANTITY"] = dr2_["quantity"].ToString();
                        DataList.Rows.Add(model_);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// 保存
        /// </summary>
        public void Save()
        {
            try
            {
                if (Types == "Details")
                    return;
                List<object> list_Item_ = new List<object>();
                // An empty list sends nothing and sets no message.
                if (DataList.Rows.Count > 0)
                {
                    // Each row becomes a sku/quantity pair; IsSelected is not sent.
                    foreach (DataRow dr in DataList.Rows)
                    {
                        Dictionary<string, object> item = new Dictionary<string, object>();
                        item.Add("sku", dr["PACKAGENUMBERORSKU"]);
                        item.Add("quantity", dr["QUANTITY"]);
                        list_Item_.Add(item);
                    }
                    // Status 1 is fixed for every new list; inboundNumber is the first scanned
                    // number.
                    string data_ = JsonConvert.SerializeObject(new { inboundNumber = WayBillNumOrBatch, type = Type, status = 1, memo = Memo, items = list_Item_ });
                    // Only a Status of exactly "success" counts as saved; any other status adds
                    // result.Message to the failure text.
                    var result = DataRequest.Post<int?>("/inbound/add", data_);
                    if (result.Status == "success")
                    {
                        IsSuccess = true;
                        Message = Language.Get("Lang.SaveSuccess");
                        Speech.SpeakAsync(Message);
                        // ClearData runs only on success, and the emptied DataList is how NOInput
                        // tells a successful save from a failed one.
                        ClearData();
                    }
                    else
                    {
                        IsSuccess = false;
                        Message = Language.Get("Lang.SaveFailed") + result.Message;
                        Speech.SpeakAsync(Message);
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception is reported the same way as a failed response, and DataList keeps
                // its rows.
                IsSuccess = false;
                Message = Language.Get("Lang.SaveFailed") + ex.Message;
                Speech.SpeakAsync(Message);
            }
        }

        /// <summary>
        /// 单号输入
        /// </summary>
        public void NOInput()
        {
            try
            {
                if (Types == "Details")
                    return;
                // An empty scan only gives a spoken prompt and changes no state.
                if (string.IsNullOrEmpty(NO))
                {
                    IsSuccess = false;
                    Message = Language.Get("Lang.ScanWaybillNumber");
                    Speech.SpeakAsync(Message);
                    return;
                }
                // A number containing "-" is handled as a batch and starts picking mode; any other
                // number is a tracking number or an item code.
                if (NO.Contains("-"))
                {
                    // A new batch while a picking or return list holds rows asks to save it; Yes
                    // saves the list (a failed save keeps it and stops), then handles the same NO
                    // again from the empty state.
                    if (DataList.Rows.Count > 0)
                    {
                        if (MessageBox.Show(Language.Get("Lang.Alert.ConfirmSave"), Language.Get("Lang.Title.Alert"), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                        {
                            // NO is kept in a local first, because a successful Save runs
                            // ClearData, which sets NO to null.
                            var no = NO;
                            Save();
                            if (DataList.Rows.Count > 0)
                                return;
                            NO = no;
                            Type = null;
                            Memo = null;
                            WayBillNumOrBatch = null;
                            DataList.Clear();
                            // The recursive call now finds DataList empty, so it goes straight to
                            // the new-batch path and cannot prompt again.
                            NOInput();
                        }
                        else
                        {
                            // Declining throws away the scan and leaves the open list unchanged.
                            NO = null;
                        }
                        return;
                    }
                    // Runs before WayBillNumOrBatch is set, so a rejected batch leaves the list as
                    // it was.
                    if (IsExist(NO))
                    {
                        IsSuccess = false;
                        Message = Language.Get("Lang.NumberExistsNotAdd");
                        Speech.SpeakAsync(Message);
                        NO = "";
                        return;
                    }
                    // The batch becomes the list number even though DataList stays empty until
                    // items are scanned.
                    WayBillNumOrBatch = NO;
                    string picking_sql_ = @"select nvl(t.package_number, t.sku) PackageNumberOrsku
                                  from t_picking_list_item t
                                  left join t_out_order o
                                    on t.out_order_id = o.id
                                 where 1 = 1
                                   and t.picking_list_id in (select p.id from t_picking_list p where p.batch = ?)
                                 order by t.create_date ";
                    // Loads the picking items of the scanned batch so later item scans can be checked
                    // against it.
                    PickingListItem = DataRequest.Query(picking_sql_, new object[] { NO });
                    // From here on, non-batch scans take the picking-item checks further down
                    // instead of opening a return list.
                    Type = "cancel";
                    IsSuccess = true;
                    Message = Language.Get("Lang.ScanSuccess");
                    Speech.SpeakAsync(Message);
                    NO = "";
                }
                else
                {
                    // With no list open, any non-batch scan is handled as a return tracking number
                    // and its out-order items are copied in.
                    if (WayBillNumOrBatch == null)
                    {//退回入库生成物流单号
                        if (IsExist(NO))
                        {
                            IsSuccess = false;
                            Message = Language.Get("Lang.NumberExistsNotAdd");
                            Speech.SpeakAsync(Message);
                            NO = "";
                            return;
                        }
                        // The inner select compares with =, so more than one out order with this
                        // tracking number raises a database error that ends in the catch below.
                        DataTable data_ = DataRequest.Query(@"SELECT decode(i.package_number, null, i.sku, i.package_number) PackageNumberOrsku,i.quantity
                                  FROM t_out_order_item i
                                 where i.out_order_id =
                                  (SELECT o.id FROM t_out_order o where o.tracking_number = ?)", new object[] { NO }, DataColumnUtils.IsSelectedDefaultFalse);
                        foreach (DataRow dr in data_.Rows)
                        {
                            DataRow model = DataList.NewRow();
                            model["PACKAGENUMBERORSKU"] = dr["PACKAGENUMBERORSKU"];
                            model["QUANTITY"] = dr["QUANTITY"];
                            model["IsSelected"] = dr["IsSelected"];
                            DataList.Rows.Add(model);
                        }
                        // The list opens even when no items were found; DataList then stays empty
                        // and Save posts nothing for it.
                        WayBillNumOrBatch = NO;
                        Type = "return";
                        NO = "";
                        IsSuccess = true;
                        Message = Language.Get("Lang.ScanSuccess");
                        Speech.SpeakAsync(Message);
                        return;
                    }
                    // With a list open, Type picks the branch; a value other than "cancel" or
                    // "return" falls through and does nothing, with no message.
                    if (Type == "cancel")
                    {//拣货出库生成批次号
                        // Scanning an item already listed increases its quantity by 1, so QUANTITY
                        // must hold integer text or int.Parse throws.
                        if (DataList.AsEnumerable().Where(i => i["PACKAGENUMBERORSKU"].ToString() == NO).ToList().Count > 0)
                        {
                            foreach (DataRow dr in DataList.Rows)
                            {
                                if (dr["PACKAGENUMBERORSKU"].ToString() == NO)
                                {
                                    // Example: a second scan of the same code turns "1" into "2",
                                    // and the return stops at the first matching row.
                                    dr["QUANTITY"] = (int.Parse(dr["QUANTITY"].ToString()) + 1).ToString();
                                    NO = "";
                                    IsSuccess = true;
                                    Message = Language.Get("Lang.ScanSuccess");
                                    Speech.SpeakAsync(Message);
                                    return;
                                }
                            }
                        }
                        // PickingListItem is non-null here, since Type is "cancel" only after the
                        // batch branch has loaded it.
                        if (PickingListItem.AsEnumerable().Where(i => i["PACKAGENUMBERORSKU"].ToString() == NO).ToList().Count > 0)
                        {
                            DataRow model = DataList.NewRow();
                            model["PACKAGENUMBERORSKU"] = NO;
                            // The new row starts at quantity 1, stored as "1" in the string
                            // column.
                            model["QUANTITY"] = 1;
                            model["IsSelected"] = false;
                            DataList.Rows.Add(model);
                            NO = "";
                            IsSuccess = true;
                            Message = Language.Get("Lang.ScanSuccess");
                            Speech.SpeakAsync(Message);
                        }
                        else
                        {
                            // A code missing from the picking list is rejected; only NO is reset.
                            IsSuccess = false;
                            Message = Language.Get("Lang.ScanFailed") + Language.Get("Lang.NotaInPickingList");
                            Speech.SpeakAsync(Message);
                            NO = "";
                        }
                        return;
                    }
                    if (Type == "return")
                    {
                        // In return mode a new tracking number asks, saves and restarts exactly like
                        // the batch case.
                        if (MessageBox.Show(Language.Get("Lang.Alert.ConfirmSave"), Language.Get("Lang.Title.Alert"), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                        {
                            var no = NO;
                            Save();
                            if (DataList.Rows.Count > 0)
                                return;
                            NO = no;
                            Type = null;
                            Memo = null;
                            WayBillNumOrBatch = null;
                            DataList.Clear();
                            // The recursive call finds WayBillNumOrBatch null and opens the new
                            // tracking number as a fresh return list.
                            NOInput();
                        }
                        else
                        {
                            NO = null;
                        }
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions show only their text and set neither IsSuccess nor Message.
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// 判断单号或批次是否已经生成
        /// </summary>
        /// <param name="waybillNumOrBatch">单号或批次</param>
        /// <returns></returns>
        public bool IsExist(string waybillNumOrBatch)
        {
            // Batches and tracking numbers are both saved as inbound_number, so this one exact
            // match covers both kinds of number.
            DataTable dt = DataRequest.Query(@"select count(1) from t_inbound_list t where t.inbound_number=?", new object[] { waybillNumOrBatch }, DataColumnUtils.IsSelectedDefaultFalse);
            // count(1) always returns one row; the Rows.Count check only guards against an empty
            // result.
            if (dt.Rows.Count > 0 && Convert.ToInt32(dt.Rows[0][0]) > 0)
            {
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// 清空数据
        /// </summary>
        public void ClearData()
        {
            // Resets the header and items but not PickingListItem, ID or Types; the next batch
            // scan reloads PickingListItem itself.
            NO = null;
            WaybillNum = null;
            WayBillNumOrBatch = null;
            Type = null;
            // Clear keeps the columns, so the table stays ready for the next scan.
            DataList.Clear();
            Memo = null;
            IsEnabled = false;
        }


        #endregion
    }
}
