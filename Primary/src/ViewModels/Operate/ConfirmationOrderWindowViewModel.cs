/*
 * Lets the user review one order box by box before confirming its clearance. Query loads the
 * order's boxes into BoxNumsList and shows the first box's cargo. ClickListCommand shows the cargo
 * of the selected box, fetched once and then served from SkuDictionary, which is keyed by box
 * number. Add refuses to confirm until some box's cargo has been loaded. It then asks for
 * confirmation with a summary of SKUs whose declared and actual totals differ, posts the
 * confirmation, and may add an INVENTORY tracking record before closing the dialog with true.
 * OrderId has to be set before Query runs.
 */
using Controls;
using Core.Proxy;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Newtonsoft.Json;
using Primary.Data;
using Primary.Models;
using Primary.Utils;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Speech.Synthesis;
using System.Windows;

namespace Primary.ViewModels.Operate
{
    /// <summary>
    /// 确认订单
    /// </summary>
    class ConfirmationOrderWindowViewModel : NotificationObject
    {
        public DelegateCommand QueryCommand { get; private set; }
        public DelegateCommand<Window> CheckConfirmCommand { get; private set; }
        public DelegateCommand<System.Windows.Window> CloseCommand { get; private set; }
        public DelegateCommand ClickListCommand { get; private set; }

        private string _typeMode;
        public string TypeMode
        {
            get
            {
                return this._typeMode;
            }
            set
            {
                this._typeMode = value;
                RaisePropertyChanged(() => TypeMode);
            }
        }

        private long? _orderId;
        public long? OrderId
        {
            get
            {
                return _orderId;
            }
            set
            {
                _orderId = value;
                RaisePropertyChanged(() => OrderId);
            }
        }

        /// <summary>
        /// One entry of the box list, holding the packing number, status and packing list id read
        /// from t_packing_list. Each setter raises change notification.
        /// </summary>
        public class BoxNumItem: Selectable
        {
            private string _boxNum;
            public string BoxNum
            {
                get
                {
                    return _boxNum;
                }
                set
                {
                    _boxNum = value;
                    RaisePropertyChanged(() => BoxNum);
                }
            }

            private int? _boxNumStatus;
            public int? BoxNumStatus
            {
                get
                {
                    return _boxNumStatus;
                }
                set
                {
                    _boxNumStatus = value;
                    RaisePropertyChanged(() => BoxNumStatus);
                }
            }

            private long? _boxNumId;
            public long? BoxNumId
            {
                get
                {
                    return _boxNumId;
                }
                set
                {
                    _boxNumId = value;
                    RaisePropertyChanged(() => BoxNumId);
                }
            }
            
        }

        private BoxNumItem _selectBoxItem;

        /// <summary>
        /// The box whose cargo ClickBoxNum loads. Query sets it to a new item for the first box,
        /// not to the matching instance in BoxNumsList.
        /// </summary>
        public BoxNumItem SelectBoxItem
        {
            get
            {
                return _selectBoxItem;
            }
            set
            {
                _selectBoxItem = value;
                RaisePropertyChanged(() => SelectBoxItem);
            }
        }

        
        private ObservableCollection<BoxNumItem> _boxNumsList;

        public ObservableCollection<BoxNumItem> BoxNumsList
        {
            get
            {
                return _boxNumsList;
            }
            set
            {
                _boxNumsList = value;
                RaisePropertyChanged(() => BoxNumsList);
            }
        }


        private DataTable _itemSKUData;
        /// <summary>
        /// Cargo rows shown for the selected box. It is the same DataTable instance stored in
        /// SkuDictionary for that box, so edits made in the grid are still there when the user
        /// returns to that box.
        /// </summary>
        public DataTable ItemSKUData
        {
            get
            {
                return _itemSKUData;
            }
            set
            {
                _itemSKUData = value;
                RaisePropertyChanged(() => ItemSKUData);
            }
        }


        /// <summary>
        ///以箱号为key，保存箱号物品详细
        /// </summary>
        private Dictionary<string, DataTable> _skuDictionary;

        /// <summary>
        /// Entries are only added or replaced here. Add uses the count to tell whether any box's
        /// cargo has been viewed.
        /// </summary>
        public Dictionary<string, DataTable> SkuDictionary
        {
            get
            {
                return _skuDictionary;
            }
            set
            {
                _skuDictionary = value;
                RaisePropertyChanged(() => SkuDictionary);
            }
        }

       

        /// <summary>
        /// initDataTable gives ItemSKUData its columns before any query, so the cargo grid has a
        /// shape while empty. SkuDictionary is still null at this point, so the check creates it.
        /// </summary>
        public ConfirmationOrderWindowViewModel()
        {
            initDataTable();
           
            if (SkuDictionary == null)
            {
                SkuDictionary = new Dictionary<string, DataTable>();
            }

            QueryCommand = new DelegateCommand(Query);
            CloseCommand = new DelegateCommand<Window>(CloseWindown);
            CheckConfirmCommand = new DelegateCommand<Window>(Add);
            ClickListCommand = new DelegateCommand(ClickBoxNum);
            BoxNumsList = new ObservableCollection<BoxNumItem>();
        }

        public void CloseWindown(Window win)
        {
            win.DialogResult = false;
        }

        /// <summary>
        /// An empty SkuDictionary means no box's cargo was loaded, so the user sees
        /// Lang.Msg.CheckOrderMsg6 and nothing is posted. Otherwise Info builds the prompt text,
        /// and the confirmation is posted only when the user answers Yes.
        /// </summary>
        public void Add(Window win)
        {
            try
            {

                if (SkuDictionary == null || SkuDictionary.Count == 0)
                {
                    MessageBox.Show(Language.Get("Lang.Msg.CheckOrderMsg6"));
                    return;
                }

                if (MessageBox.Show(Info(OrderId), Language.Get("Lang.Title.Hint") , MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                { 
                    // OrderId is sent as plain text. Only "success" continues; any other status
                    // shows Lang.SaveFailed with the server message and leaves the dialog open.
                    Result<int?> res = DataRequest.Post<int?>("/order/clearanceConfirmation", OrderId.ToString(), 300000, true);
                    if (res.Status == "success")
                    {
                        // When this window's TypeMode is set, a newly created CheckBoxsPage has
                        // its view model's TypeMode set to an empty string. The cast expects that
                        // page's DataContext to be a CheckBoxsPageViewModel.
                        CheckBoxsPage checkBoxsPage = new CheckBoxsPage();
                        if (TypeMode != null)
                        {
                            (checkBoxsPage.DataContext as CheckBoxsPageViewModel).TypeMode = "";
                        }

                        // The tracking record is optional and keyed on the INVENTORY action. A
                        // missing cache, a missing entry or an AutoAdd that is not true still
                        // reports success and closes with true.
                        List<OrderAutoTrack> OrderAutoTrackConfiguration = DataCache.OrderAutoTrack;
                        if (OrderAutoTrackConfiguration == null)
                        {
                            Toast.Show(Language.Get("Lang.SaveSuccess"));
                            win.DialogResult = true;
                            return;

                        }
                        OrderAutoTrack orderAutoTrack = OrderAutoTrackConfiguration.Find(o => "INVENTORY".Equals(o.Action));
                        if (orderAutoTrack == null)
                        {
                            Toast.Show(Language.Get("Lang.SaveSuccess"));
                            win.DialogResult = true;
                            return;
                        }
                        if (orderAutoTrack.AutoAdd == null || orderAutoTrack.AutoAdd == false)
                        {
                            Toast.Show(Language.Get("Lang.SaveSuccess"));
                            win.DialogResult = true;
                            return;
                        }
                        var api = new { orderId = OrderId, trackingAlias = orderAutoTrack.TrackingAlias, content = orderAutoTrack.TrackingName, result = 12 };
                        var track = JsonConvert.SerializeObject(api);
                        // Success is shown whatever trackResult holds.
                        Result<int?> trackResult = DataRequest.Post<int?>("/tracking/add", track, 300000, true);
                        Toast.Show(Language.Get("Lang.SaveSuccess"));
                        win.DialogResult = true;
                    }
                    else
                    {
                        MessageBox.Show(Language.Get("Lang.SaveFailed") + res.Message);
                    }
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Builds the Yes/No prompt. It adds one Lang.WeightingInformationTips.Msg1 line per SKU
        /// whose summed quantity differs from its summed actual quantity across the order's boxes,
        /// then ends with Msg2. When no SKU differs, the prompt is only Msg2.
        /// </summary>
        private string Info(long? orderId)
        {
            string info = "";
            // Quantities are summed per SKU with nulls counted as 0, and wm_concat joins the
            // packing numbers of the boxes that hold the SKU. For example, SKU A with quantity 5
            // in B1 and 3 in B2, and actual 5 and 2, sums to 8 against 7, so it is listed with B1
            // and B2. SKUs whose sums are equal are filtered out. This query has no status filter,
            // so boxes with status 0 count too.
            string sql = string.Format(@" select ccc.sku,
         ccc.sum_quantity,
         ccc.sum_actual_quantity,
         ccc.packing_no_list from (select cc.sku,
                                     sum(cc.quantity) as sum_quantity,
                                     sum(cc.actual_quantity) as sum_actual_quantity,
                                     wm_concat(cc.packing_no) as packing_no_list
                                from (select c.packing_list_id,
                                             c.sku,
                                             nvl(c.quantity, 0) as quantity,
                                             nvl(c.actual_quantity, 0) as actual_quantity,
                                             pl.packing_no
                                        from t_cargo c
                                        left join t_packing_list pl
                                          on pl.id = c.packing_list_id

                                       where pl.order_id = {0}

                                      ) cc
                               group by cc.sku)  ccc where ccc.sum_quantity <> ccc.sum_actual_quantity
                                                    ", orderId);
            DataTable dataTable = DataRequest.Query(sql);
            if (dataTable != null && dataTable.Rows.Count > 0)
            {
                for (int i = 0; i < dataTable.Rows.Count; i++)
                {
                    DataRow item = dataTable.Rows[i];
                    string sku = Converter.Convert<string>(item["SKU"]);
                    // The SQL already turns nulls into 0 before summing, so these columns hold
                    // numbers for each listed SKU.
                    string sumQuatity = Converter.Convert<string>(item["SUM_QUANTITY"] == null ? 0 : item["SUM_QUANTITY"]);
                    string sumActualQuatity = Converter.Convert<string>(item["SUM_ACTUAL_QUANTITY"] == null ? 0 : item["SUM_ACTUAL_QUANTITY"]);
                    string packingNoList = Converter.Convert<string>(item["PACKING_NO_LIST"]);
                    info += Language.Get("Lang.WeightingInformationTips.Msg1", sku, sumQuatity, sumActualQuatity, packingNoList);
                    info += "\n\r";
                }
            }
            info += Language.Get("Lang.WeightingInformationTips.Msg2");
            return info;
        }

        /// <summary>
        /// Shows the cargo of SelectBoxItem. It uses SkuDictionary when that box has a cached table
        /// with rows, and otherwise queries the database, which also caches the result. Nothing
        /// happens without a selection.
        /// </summary>
        public void ClickBoxNum()
        {
            try
            { 
                if(SelectBoxItem == null)
                {
                    return;
                }
                if(SkuDictionary == null || SkuDictionary.Count == 0)
                {
                    QuerySkuItemsByPackingId(SelectBoxItem.BoxNumId, SelectBoxItem.BoxNum);
                    return;
                }
                if (SkuDictionary.ContainsKey(SelectBoxItem.BoxNum))
                {
                    ItemSKUData = SkuDictionary[SelectBoxItem.BoxNum];
                    // A cached table with no rows is queried again, so a box without cargo goes to
                    // the database on every click.
                    if (ItemSKUData == null || ItemSKUData.Rows.Count == 0)
                    {
                        QuerySkuItemsByPackingId(SelectBoxItem.BoxNumId, SelectBoxItem.BoxNum);
                    }
                }
                else
                {
                    QuerySkuItemsByPackingId(SelectBoxItem.BoxNumId, SelectBoxItem.BoxNum);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Returns without change for a null or non-positive id, or when the order has no boxes
        /// outside status 0, so the previous list stays in place. Otherwise it rebuilds
        /// BoxNumsList, selects the box with the lowest id and loads that box's cargo.
        /// </summary>
        private void Query()
        {
            try
            {
                if (OrderId == null || OrderId<=0)
                    return;
                DataTable dataTable = DataRequest.Query(String.Format(@"select
                                                   pl.id,
                                                   pl.packing_no,
                                                   pl.status
                                                   from t_packing_list pl
                                                   where 1=1 and pl.status <> 0
                                                    and pl.order_id = {0}
                                                    order by pl.id
                                                    ", OrderId));
                if (dataTable == null || dataTable.Rows.Count == 0)
                    return;
                analyticData(dataTable);
                long? id = Converter.Convert<long?>(dataTable.Rows[0]["ID"]);
                string packingNo = Converter.Convert<string>(dataTable.Rows[0]["PACKING_NO"]);
                SelectBoxItem = new BoxNumItem();
                SelectBoxItem.BoxNum = packingNo;
                SelectBoxItem.BoxNumId = id;
                QuerySkuItemsByPackingId(id, packingNo);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Builds a new collection instead of clearing the old one, so the setter raises a single
        /// change notification for the whole list.
        /// </summary>
        private void analyticData(DataTable boxTable)
        {
            BoxNumsList = new ObservableCollection<BoxNumItem>();
            foreach (DataRow item in boxTable.Rows)
            {
                string packingNo = Converter.Convert<string>(item["PACKING_NO"]);
                long? id = Converter.Convert<long?>(item["ID"]);
                int? status = Converter.Convert<int?>(item["STATUS"]);
                BoxNumItem boxNumItem = new BoxNumItem();
                boxNumItem.BoxNum = packingNo;
                boxNumItem.BoxNumId = id;
                boxNumItem.BoxNumStatus = status;
                BoxNumsList.Add(boxNumItem);
            }
        }

        /// <summary>
        /// Loads the cargo rows of one box, matched both by packing list id and by packing number.
        /// Single quotes in the number are doubled so the SQL string literal stays intact.
        /// Quantities count nulls as 0. row_status is 2 when quantity differs from actual_quantity,
        /// with a null actual counted as 0, and 1 otherwise; for example, quantity 4 with a null
        /// actual gives 2.
        /// </summary>
        private void QuerySkuItemsByPackingId(long? packingId, string boxNum)
        {
            try
            {
                string sql = String.Format(@"select c.id,
                                               c.packing_list_id,
                                               c.sku,
                                               c.name,
                                               pl.packing_no as box_num,
                                               nvl(c.quantity,0) as quantity,
                                                 (case when c.quantity <> nvl(c.actual_quantity,0) then 2 else 1 end) as row_status,
                                               nvl(c.actual_quantity,0)as actual_quantity
                                               from t_cargo c
                                            left join t_packing_list pl on pl.id =  c.packing_list_id
                                         where c.packing_list_id =  {0} and  pl.packing_no ='{1}' ", packingId, (boxNum ?? "").Replace("'", "''"));
                // The result replaces ItemSKUData and is stored under boxNum, overwriting any
                // earlier table for that box. A null boxNum makes ContainsKey throw, and the catch
                // below shows that error as a message.
                ItemSKUData = DataRequest.Query(sql , DataColumnUtils.IsSelectedDefaultFalse);
                if (SkuDictionary.ContainsKey(boxNum))
                {
                    SkuDictionary.Remove(boxNum);
                    SkuDictionary.Add(boxNum, ItemSKUData);
                }
                else
                {
                    SkuDictionary.Add(boxNum, ItemSKUData);
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Column names are upper case, matching the names that the cargo query returns and that
        /// Query and Info read.
        /// </summary>
        private void initDataTable()
        {
            ItemSKUData = new System.Data.DataTable();
            ItemSKUData.Columns.AddRange(new System.Data.DataColumn[] {
                DataColumnUtils.IsSelectedDefaultFalse,
                                           DataColumnUtils.Create("PACKING_LIST_ID"),
                                           DataColumnUtils.Create("BOX_NUM", ""),
                                           DataColumnUtils.Create("ID"),
                                           DataColumnUtils.Create("SKU", ""),
                                           DataColumnUtils.Create("NAME", ""),
                                           DataColumnUtils.Create("QUANTITY"),
                                           DataColumnUtils.Create("ACTUAL_QUANTITY")});
        }
    }
}
