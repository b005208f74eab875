/*
 * Backs a dialog for entering or editing the boxes of an order and the SKU lines packed in each
 * box, with both grids held as DataTables bound to the view. Query picks add or modify mode from
 * whether OrderId is set, loads the order's boxes, and loads each box's SKUs into SkuMap keyed by
 * packing number. When the user moves between boxes, ClickBoxLine files the SKU table on screen
 * back into SkuMap before showing the next one. Add and Update flatten every box and its cached
 * SKUs into JSON through RealBoxItemData and post it to one server endpoint, setting DialogResult
 * true on success.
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
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Forms;
namespace Primary.ViewModels.service
{
    /// <summary>
    /// State is exposed as properties that raise change notifications, so the bound dialog
    /// refreshes on each assignment. AddRealBoxsLine and DeleteRealBoxsLine dereference
    /// ItemRealBoxsData, and Query is the only method here that sets it, so Query has to run before
    /// those commands are used.
    /// </summary>
    public class SupplierListAddWindowViewModel : NotificationObject
    {
        public DelegateCommand QueryCommand { private set; get; }
        public DelegateCommand ClientCommand { private set; get; }
        public DelegateCommand<Window> CloseCommand { private set; get; }
        public DelegateCommand AddRealBoxsLineCommand { private set; get; }
        public DelegateCommand DeleteRealBoxsLineCommand { private set; get; }
        public DelegateCommand AddSKULineCommand { private set; get; }
        public DelegateCommand DeleteSKULineCommand { private set; get; }
        public DelegateCommand<Window> UpdateCommand { private set; get; }
        public DelegateCommand<Window> AddCommand { private set; get; }
        public DelegateCommand SkuClickCommand { private set; get; }
        public DelegateCommand BoxClickCommand { private set; get; }

        /// <summary>
        /// Query sets this to 1 when it starts a new list (no OrderId) and to 2 when it opens an
        /// existing order's list.
        /// </summary>
        private int? _isUpdate;

        private int? _clientId;

        private string _clientName;

        private long? _orderId;

        private string _waybillNumber;

        private string _transportNumber;

        private string _waybillNumberOrTransportNumber;

        /// <summary>
        /// Box grid for the order. Query adds an IsSelected column to it, and the delete command
        /// reads that column.
        /// </summary>
        private DataTable _itemRealBoxsData;

        private DataRowView _realBoxRow;

        /// <summary>
        /// SKU grid for the box currently shown. Each row carries a BOX_NUM value, and
        /// saveOldSkuItems reads it from the first row to decide which SkuMap entry the table
        /// belongs to.
        /// </summary>
        private DataTable _itemSKUData;

        private DataRowView _skuRow;

        /// <summary>
        /// SKU tables keyed by packing number. RealBoxItemData takes each box's cargo lines from
        /// this map, so a box with no entry is posted with an empty cargo list.
        /// </summary>
        public Dictionary<string, DataTable> _skuMap;

        /// <summary>
        /// Packing number under which saveOldSkuItems last filed the SKU grid.
        /// </summary>
        private string _beforeBoxNum;

        public string _isExportCommand;

        /// <summary>
        /// Query shows the Add button or the Modify button, depending on mode and on the user's
        /// permission.
        /// </summary>
        private string _isShowAdd = VisibilityModel.COLLAPSED;

        private string _isShowModify = VisibilityModel.COLLAPSED;

        /// <summary>
        /// Kept as a string rather than a bool. Query sets it to "True" in add mode and "False" in
        /// modify mode.
        /// </summary>
        private string _isEnabled = "False";

        public int? IsUpdate
        {
            get
            {
                return this._isUpdate;
            }
            set
            {
                this._isUpdate = value;
                this.RaisePropertyChanged("IsUpdate");
            }
        }

        public int? ClientId
        {
            get
            {
                return this._clientId;
            }
            set
            {
                this._clientId = value;
                this.RaisePropertyChanged("ClientId");
            }
        }

        public string ClientName
        {
            get
            {
                return this._clientName;
            }
            set
            {
                this._clientName = value;
                this.RaisePropertyChanged("ClientName");
            }
        }

        public long? OrderId
        {
            get
            {
                return this._orderId;
            }
            set
            {
                this._orderId = value;
                this.RaisePropertyChanged("OrderId");
            }
        }

        public string WaybillNumber
        {
            get
            {
                return this._waybillNumber;
            }
            set
            {
                this._waybillNumber = value;
                this.RaisePropertyChanged("WaybillNumber");
            }
        }

        public string TransportNumber
        {
            get
            {
                return this._transportNumber;
            }
            set
            {
                this._transportNumber = value;
                this.RaisePropertyChanged("TransportNumber");
            }
        }

        public string WaybillNumberOrTransportNumber
        {
            get
            {
                return this._waybillNumberOrTransportNumber;
            }
            set
            {
                this._waybillNumberOrTransportNumber = value;
                this.RaisePropertyChanged("WaybillNumberOrTransportNumber");
            }
        }

        public DataTable ItemRealBoxsData
        {
            get
            {
                return this._itemRealBoxsData;
            }
            set
            {
                this._itemRealBoxsData = value;
                this.RaisePropertyChanged("ItemRealBoxsData");
            }
        }

        public DataRowView RealBoxRow
        {
            get
            {
                return this._realBoxRow;
            }
            set
            {
                this._realBoxRow = value;
                this.RaisePropertyChanged("RealBoxRow");
            }
        }

        public DataTable ItemSKUData
        {
            get
            {
                return this._itemSKUData;
            }
            set
            {
                this._itemSKUData = value;
                this.RaisePropertyChanged("ItemSKUData");
            }
        }

        public DataRowView SkuRow
        {
            get
            {
                return this._skuRow;
            }
            set
            {
                this._skuRow = value;
                this.RaisePropertyChanged("SkuRow");
            }
        }

        public Dictionary<string, DataTable> SkuMap
        {
            get
            {
                return this._skuMap;
            }
            set
            {
                this._skuMap = value;
                this.RaisePropertyChanged("SkuMap");
            }
        }

        public string BeforeBoxNum
        {
            get
            {
                return this._beforeBoxNum;
            }
            set
            {
                this._beforeBoxNum = value;
                this.RaisePropertyChanged("BeforeBoxNum");
            }
        }

        public string IsShowAdd
        {
            get
            {
                return this._isShowAdd;
            }
            set
            {
                this._isShowAdd = value;
                this.RaisePropertyChanged("IsShowAdd");
            }
        }

        public string IsShowModify
        {
            get
            {
                return this._isShowModify;
            }
            set
            {
                this._isShowModify = value;
                this.RaisePropertyChanged("IsShowModify");
            }
        }

        public string IsExportCommand
        {
            get
            {
                return this._isExportCommand;
            }
            set
            {
                this._isExportCommand = value;
                this.RaisePropertyChanged("IsExportCommand");
            }
        }

        public string IsEnabled
        {
            get
            {
                return this._isEnabled;
            }
            set
            {
                this._isEnabled = value;
                this.RaisePropertyChanged("IsEnabled");
            }
        }

        /// <summary>
        /// SkuMap is created here so that the other methods can index it without null checks. Each
        /// command is bound to the private or public method that carries out its action.
        /// </summary>
        public SupplierListAddWindowViewModel()
        {
            if (this.SkuMap == null)
            {
                this.SkuMap = new Dictionary<string, DataTable>();
            }
            this.QueryCommand = new DelegateCommand(new Action(this.Query));
            this.AddCommand = new DelegateCommand<Window>(new Action<Window>(this.Add));
            this.UpdateCommand = new DelegateCommand<Window>(new Action<Window>(this.Update));
            this.CloseCommand = new DelegateCommand<Window>(new Action<Window>(this.CloseWindown));
            this.AddRealBoxsLineCommand = new DelegateCommand(new Action(this.AddRealBoxsLine));
            this.DeleteRealBoxsLineCommand = new DelegateCommand(new Action(this.DeleteRealBoxsLine));
            this.AddSKULineCommand = new DelegateCommand(new Action(this.AddSKULine));
            this.DeleteSKULineCommand = new DelegateCommand(new Action(this.DeleteSKULine));
            this.BoxClickCommand = new DelegateCommand(new Action(this.ClickBoxLine));
        }

        /// <summary>
        /// OrderId must be assigned or left null before this runs, because that choice decides the
        /// mode. A null OrderId opens a blank list to add. A set OrderId loads that order's boxes
        /// for modification.
        /// </summary>
        private void Query()
        {
            try
            {
                this.IsShowAdd = VisibilityModel.COLLAPSED;
                this.IsShowModify = VisibilityModel.COLLAPSED;
                this.IsExportCommand = VisibilityModel.COLLAPSED;
                // In add mode OrderId is set to 0. That way the formatted SQL below gets a number
                // instead of the empty text a null would produce. Add later replaces it with the
                // order found from the typed number.
                if (!this.OrderId.HasValue)
                {
                    // The Add and export controls are shown only when the user holds the add
                    // permission. The modify branch checks the update permission in the same way.
                    if (UserPermition.HasPermition(Language.TryGet("Lang.RolePermissionsSetting.AddSupplierList")))
                    {
                        this.IsShowAdd = VisibilityModel.VISIBLE;
                        this.IsExportCommand = VisibilityModel.VISIBLE;
                    }
                    this.IsEnabled = "True";
                    this.IsUpdate = new int?(1);
                    this.OrderId = new long?(0L);
                }
                else
                {
                    if (UserPermition.HasPermition(Language.TryGet("Lang.RolePermissionsSetting.UpdateSupplierList")))
                    {
                        this.IsShowModify = VisibilityModel.VISIBLE;
                        this.IsExportCommand = VisibilityModel.VISIBLE;
                    }
                    this.IsEnabled = "False";
                    this.IsUpdate = new int?(2);
                }
                // Reads the order's boxes with the order's waybill and tracking numbers joined in.
                // The Oracle nvl function defaults a missing status to 1. Rows are ordered by id,
                // so row 0 is the box with the lowest id.
                string query = string.Format("select   pl.id,\r\n                                                       pl.order_id,\r\n                                                       pl.packing_no,\r\n                                                       pl.weight,\r\n                                                       pl.length,\r\n                                                       pl.width,\r\n                                                       pl.height,\r\n                                                       o.waybill_num,\r\n                                                       o.tracking_num,\r\n                                                       nvl(pl.status,1) as status\r\n                                                  from t_real_packing_list pl\r\n                                                    left join t_order o on o.id=pl.order_id\r\n                                                 where 1=1\r\n                                                   and pl.order_id = {0} order by pl.id ", this.OrderId);
                // Appends an IsSelected column, which the delete commands test, to the queried
                // columns.
                this.ItemRealBoxsData = DataRequest.Query(query, new DataColumn[]
                {
                    DataColumnUtils.IsSelectedDefaultFalse
                });
                if (this.ItemRealBoxsData != null && this.ItemRealBoxsData.Rows.Count > 0)
                {
                    // Every row comes from the same order join, so the order's numbers are read
                    // from the first row only.
                    DataRow dr = this.ItemRealBoxsData.Rows[0];
                    this.OrderId = Converter.Convert<long?>(dr["ORDER_ID"]);
                    this.WaybillNumber = Converter.Convert<string>(dr["WAYBILL_NUM"]);
                    this.TransportNumber = Converter.Convert<string>(dr["TRACKING_NUM"]);
                    // Walks the boxes backwards so that the last querySkuByBoxId call is for row
                    // 0. With boxes A, B, C this queries C, then B, then A. Each table is cached
                    // in SkuMap, and the grid ends up showing A's SKUs, which matches row 0 being
                    // marked selected.
                    for (int i = this.ItemRealBoxsData.Rows.Count - 1; i >= 0; i--)
                    {
                        DataRow row = this.ItemRealBoxsData.Rows[i];
                        if (i == 0)
                        {
                            row["IsSelected"] = true;
                        }
                        // A row without an ID gets no SKU query, so no SkuMap entry is made for it
                        // here.
                        int? id = Converter.Convert<int?>((row["ID"] == null) ? null : row["ID"]);
                        if (id.HasValue)
                        {
                            string boxNum = Converter.Convert<string>((row["PACKING_NO"] == null) ? null : row["PACKING_NO"]);
                            this.querySkuByBoxId(id, boxNum);
                        }
                    }
                }
                else
                {
                    // When the order has no boxes, the SKUs of box id 0 are loaded so that the SKU
                    // grid still has its columns. An empty box number keeps that table out of
                    // SkuMap.
                    this.querySkuByBoxId(new int?(0), "");
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Loads the cargo rows of one box into ItemSKUData. A BOX_NUM column built from boxNum is
        /// added, along with IsSelected. The table is then cached under boxNum, replacing any
        /// earlier entry. When boxNum is null or empty the table is shown but not cached. Failures
        /// are shown in a message box, and ItemSKUData keeps its previous value.
        /// </summary>
        private void querySkuByBoxId(int? boxId, string boxNum)
        {
            try
            {
                string queryRealSkus = string.Format("\r\n                        SELECT\r\n                            ID,\r\n                            PACKING_LIST_ID,\r\n                            SKU,\r\n                            ACTUAL_QUANTITY\r\n                            FROM T_CARGO\r\n                            WHERE PACKING_LIST_ID = '{0}'\r\n                        ", boxId);
                this.ItemSKUData = DataRequest.Query(queryRealSkus, new DataColumn[]
                {
                    DataColumnUtils.Create("BOX_NUM", boxNum),
                    DataColumnUtils.IsSelectedDefaultFalse
                });
                if (!string.IsNullOrEmpty(boxNum))
                {
                    this.SkuMap[boxNum] = this.ItemSKUData;
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// A false DialogResult tells the caller that nothing was saved.
        /// </summary>
        public void CloseWindown(Window win)
        {
            win.DialogResult = new bool?(false);
        }
        /// <summary>
        /// Posts every box with its cached SKUs for the order already loaded. It does not call
        /// saveOldSkuItems first. It relies on SkuMap holding the same DataTable objects the grid
        /// edits, which querySkuByBoxId and ClickBoxLine arrange by storing and reusing references.
        /// </summary>
        private void Update(Window win)
        {
            try
            {
                string itemRealBoxsJson = JsonConvert.SerializeObject(this.RealBoxItemData());
                Result<int?> result = DataRequest.Post<int?>("/order/supplierList/update", itemRealBoxsJson, 300000, true);
                // Only the status text "success" counts as saved. Any other status shows the
                // server message and leaves the window open.
                if (result.Status == "success")
                {
                    System.Windows.MessageBox.Show(Language.Get("Lang.UpdateSuccess"));
                    win.DialogResult = new bool?(true);
                }
                else
                {
                    System.Windows.MessageBox.Show(Language.Get("Lang.UpdateFailed") + " " + result.Message);
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Resolves the typed number to an order id. The input is trimmed, upper-cased and has its
        /// single quotes doubled, then it is matched against either the waybill number or the
        /// tracking number. On empty input, no match or an id that cannot be converted, it shows a
        /// message and returns null.
        /// </summary>
        private long? queryOrderId()
        {
            if (string.IsNullOrEmpty(this.WaybillNumberOrTransportNumber))
            {
                System.Windows.MessageBox.Show(Language.Get("Lang.SupplierList.Msg1"));
                return null;
            }
            string waybillNumberOrTransportNumber = this.WaybillNumberOrTransportNumber.Trim().ToUpper().Replace("'", "''");
            Dictionary<string, object> dic = DataRequest.QueryDictionary(string.Format("select o.id as order_id from t_order o where o.waybill_num = '{0}' or o.tracking_num = '{1}'", waybillNumberOrTransportNumber, waybillNumberOrTransportNumber));
            if (dic == null || dic.Count == 0)
            {
                System.Windows.MessageBox.Show(Language.Get("Lang.SupplierList.Msg2", this.WaybillNumberOrTransportNumber));
                return null;
            }
            long? orderId = Converter.Convert<long?>(dic["ORDER_ID"]);
            if (!orderId.HasValue)
            {
                System.Windows.MessageBox.Show(Language.Get("Lang.SupplierList.Msg2", this.WaybillNumberOrTransportNumber));
                return null;
            }
            return orderId;
        }

        /// <summary>
        /// Add mode differs from Update in three steps. It first finds the order from the typed
        /// number, replacing the placeholder 0 set by Query. It then files the SKU grid on screen
        /// into SkuMap. Only then does it post to the same endpoint that Update uses.
        /// </summary>
        public void Add(Window win)
        {
            try
            {
                var orderId = this.queryOrderId();
                if (!orderId.HasValue)
                {
                    // The lookup has already told the user why it failed, so this returns quietly.
                    return;
                }
                this.OrderId = orderId;
                this.saveOldSkuItems();
                string itemRealBoxsJson = JsonConvert.SerializeObject(this.RealBoxItemData());
                Result<int?> result = DataRequest.Post<int?>("/order/supplierList/update", itemRealBoxsJson, 300000, true);
                if (result.Status == "success")
                {
                    System.Windows.MessageBox.Show(Language.Get("Lang.SaveSuccess"));
                    win.DialogResult = new bool?(true);
                }
                else
                {
                    System.Windows.MessageBox.Show(Language.Get("Lang.SaveFailed") + result.Message);
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Appends an empty box row. Its SKUs can be entered once it is selected and has a packing
        /// number.
        /// </summary>
        public void AddRealBoxsLine()
        {
            DataRow row = this.ItemRealBoxsData.NewRow();
            this.ItemRealBoxsData.Rows.Add(row);
        }

        /// <summary>
        /// Walks backwards so that RemoveAt does not shift the indexes of rows not yet visited.
        /// </summary>
        public void DeleteRealBoxsLine()
        {
            for (int i = this.ItemRealBoxsData.Rows.Count - 1; i >= 0; i--)
            {
                DataRow row = this.ItemRealBoxsData.Rows[i];
                // A row is deleted only when its IsSelected value equals the string "True".
                if (row["IsSelected"].Equals("True"))
                {
                    string boxNum = Converter.Convert<string>(row["PACKING_NO"]);
                    if (!string.IsNullOrEmpty(boxNum))
                    {
                        // Drops the box's cached SKUs so that they are not posted. It also clears
                        // the SKU grid if that grid is showing this box, which it recognises by
                        // the BOX_NUM of the grid's first row.
                        this.SkuMap.Remove(boxNum);
                        if (this.ItemSKUData != null && this.ItemSKUData.Rows.Count > 0)
                        {
                            string ss = Converter.Convert<string>(this.ItemSKUData.Rows[0]["BOX_NUM"]);
                            if (boxNum.Equals(ss))
                            {
                                this.ItemSKUData = null;
                            }
                        }
                    }
                    // If the deleted box is the selected one, the selection is cleared. Otherwise
                    // AddSKULine could still attach lines to the removed box.
                    if (this.RealBoxRow != null && !string.IsNullOrWhiteSpace(boxNum) && boxNum.Equals(Converter.Convert<string>(this.RealBoxRow["PACKING_NO"])))
                    {
                        this.RealBoxRow = null;
                    }
                    this.ItemRealBoxsData.Rows.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Needs both a SKU table and a selected box. The new row is stamped with the selected
        /// box's packing number, so saveOldSkuItems files the table under that box.
        /// </summary>
        public void AddSKULine()
        {
            if (this.ItemSKUData == null || this.RealBoxRow == null)
            {
                System.Windows.MessageBox.Show(Language.Get("Lang.Msg.packageMsg11"));
                return;
            }
            string boxNum = Converter.Convert<string>(this.RealBoxRow["PACKING_NO"]);
            DataRow row = this.ItemSKUData.NewRow();
            row["BOX_NUM"] = boxNum;
            this.ItemSKUData.Rows.Add(row);
        }

        /// <summary>
        /// Selected rows are gathered first and removed afterwards, because removing rows from Rows
        /// inside its own foreach would break the enumeration.
        /// </summary>
        public void DeleteSKULine()
        {
            List<DataRow> list = new List<DataRow>();
            foreach (DataRow row in this.ItemSKUData.Rows)
            {
                if (row["IsSelected"].Equals("True"))
                {
                    list.Add(row);
                }
            }
            foreach (DataRow row in list)
            {
                this.ItemSKUData.Rows.Remove(row);
            }
        }

        /// <summary>
        /// Files the SKU grid under the BOX_NUM of its first row, replacing any earlier entry for
        /// that box. An empty or null table is not filed.
        /// </summary>
        private void saveOldSkuItems()
        {
            if (this.ItemSKUData != null && this.ItemSKUData.Rows.Count > 0)
            {
                this.BeforeBoxNum = this.ItemSKUData.Rows[0]["BOX_NUM"].ToString();
                this.SkuMap.Remove(this.BeforeBoxNum);
                this.SkuMap.Add(this.BeforeBoxNum, this.ItemSKUData);
            }
        }

        /// <summary>
        /// Before switching boxes, the SKU grid on screen is filed into SkuMap so its unsaved edits
        /// are kept. A missing ID is treated as 0.
        /// </summary>
        public void ClickBoxLine()
        {
            try
            {
                if (this.RealBoxRow == null)
                {
                    return;
                }
                this.saveOldSkuItems();
                string boxNum = Converter.Convert<string>(this.RealBoxRow.Row["PACKING_NO"]);
                int? boxId = Converter.Convert<int?>((this.RealBoxRow.Row["ID"] != null) ? this.RealBoxRow.Row["ID"] : 0);
                // A box without a packing number cannot be cached. Its SKUs are loaded for box id
                // 0 and shown without a SkuMap entry.
                if (string.IsNullOrEmpty(boxNum))
                {
                    this.querySkuByBoxId(new int?(0), boxNum);
                }
                else
                {
                    // A cached table is shown again with its edits. It is re-queried from the
                    // database when there is no entry or the cached table is empty. Box "B1"
                    // cached with 2 rows is shown from cache. Cached with 0 rows, it is reloaded
                    // by box id and re-cached.
                    if (this.SkuMap.ContainsKey(boxNum))
                    {
                        this.ItemSKUData = this.SkuMap[boxNum];
                    }
                    if (!this.SkuMap.ContainsKey(boxNum) || this.ItemSKUData == null || this.ItemSKUData.Rows.Count == 0)
                    {
                        this.querySkuByBoxId(boxId, boxNum);
                    }
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Builds the payload that JsonConvert turns into one object per box. Each box carries id,
        /// order_id, packing_no, weight, length, width, height and cargoInfo, the box's cached SKU
        /// lines. Every box gets this.OrderId as its order_id, whatever value its row holds.
        /// </summary>
        private List<object> RealBoxItemData()
        {
            List<object> itemRealBoxsList = new List<object>();
            foreach (DataRow row in this.ItemRealBoxsData.Rows)
            {
                List<object> skus = new List<object>();
                if (this.SkuMap.ContainsKey(row["PACKING_NO"].ToString()))
                {
                    DataTable skuDt = this.SkuMap[row["PACKING_NO"].ToString()];
                    if (skuDt != null && skuDt.Rows.Count > 0)
                    {
                        foreach (DataRow skuRow in skuDt.Rows)
                        {
                            // SKU text is upper-cased before sending. A null quantity becomes "0".
                            var skuText = new
                            {
                                id = skuRow["ID"] == null ? null : skuRow["ID"],
                                packing_list_id = skuRow["PACKING_LIST_ID"] == null ? null : skuRow["PACKING_LIST_ID"],
                                sku = skuRow["SKU"] == null ? null : skuRow["SKU"].ToString().ToUpper(),
                                actual_quantity = skuRow["ACTUAL_QUANTITY"] == null ? "0" : skuRow["ACTUAL_QUANTITY"]
                            };
                            // SKU lines with a blank SKU are left out of the payload, for example
                            // a line added with AddSKULine and never filled in.
                            if (!string.IsNullOrEmpty(skuText.sku))
                            {
                                skus.Add(skuText);
                            }
                        }
                    }
                }
                var boxText = new
                {
                    id = row["ID"] == null ? null : row["ID"],
                    order_id = this.OrderId,
                    packing_no = row["PACKING_NO"] == null ? "" : row["PACKING_NO"].ToString(),
                    weight = row["WEIGHT"] == null ? "0" : row["WEIGHT"],
                    length = row["LENGTH"] == null ? "0" : row["LENGTH"],
                    width = row["WIDTH"] == null ? "0" : row["WIDTH"],
                    height = row["HEIGHT"] == null ? "0" : row["HEIGHT"],
                    cargoInfo = skus
                };
                itemRealBoxsList.Add(boxText);
            }
            return itemRealBoxsList;
        }

        /// <summary>
        /// Asks the server for the order's workbook, which comes back as a Base64 string in Data.
        /// It lets the user choose a file, writes the decoded bytes to it, and offers to open the
        /// saved file with the shell.
        /// </summary>
        private void Export()
        {
            try
            {
                Result<object> res = DataRequest.Post<object>("/order/downloadExecl/" + this.OrderId, "", 300000, true);
                if (res.Status == "success")
                {
                    SaveFileDialog sfd = new SaveFileDialog();
                    sfd.Filter = Language.Get("Lang.characters.3");
                    sfd.RestoreDirectory = true;
                    sfd.FileName = "OrderSupplierListData.xlsx";
                    if (sfd.ShowDialog() == DialogResult.OK)
                    {
                        // The Base64 text is decoded only after the user confirms a path, so a
                        // cancelled dialog writes nothing.
                        byte[] bytes = System.Convert.FromBase64String((string)res.Data);
                        if (File.Exists(sfd.FileName))
                        {
                            File.Delete(sfd.FileName);
                        }
                        File.WriteAllBytes(sfd.FileName, bytes);
                        MessageBoxResult msgResult = System.Windows.MessageBox.Show(Language.Get("Lang.DownloadCompletedOpenNow"), Language.Get("Lang.Title.Hint"), MessageBoxButton.YesNo);
                        if (msgResult == MessageBoxResult.Yes)
                        {
                            Process.Start(sfd.FileName);
                        }
                    }
                }
                else
                {
                    System.Windows.MessageBox.Show(Language.Get("Lang.SaveFailed") + res.Message);
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }
    }
}
